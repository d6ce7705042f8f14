using MivoNor.Utils;
using TMPro;
using UnityEngine;

public class CustomDeckListItem : MonoBehaviour
{
  /// <summary>
  /// Instance of a deck
  /// </summary>
  public Deck Deck { get; private set; }

  [SerializeField]
  private TextMeshProUGUI nameLabel;

  /// <summary>
  /// The label shows the name at population time only.
  /// </summary>
  public void Populate(Deck customDeck)
  {
    Deck = customDeck;
    nameLabel.text = Deck.Name;
  }

  public void Edit()
  {
    MonoSingleton<AudioController>.Instance.ButtonTap();
    MonoSingleton<UIManager>.Instance.DeckBuildingScreen.Load(Deck);
  }

  public void Delete()
  {
    // Asks the screen to confirm deletion rather than deleting here.
    MonoSingleton<UIManager>.Instance.MyDecksScreen.ToggleDeleteDeckContainer(true, this);
  }

  public void Share()
  {
    MonoSingleton<UIManager>.Instance.MyDecksScreen.ShareCustomDeck(Deck);
  }
}
