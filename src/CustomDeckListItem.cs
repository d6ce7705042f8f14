/*
 * UI row for one deck. Populate stores the deck and shows its name. The buttons pass that deck, or
 * this row when deleting, to the UIManager screens.
 */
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

  public void Populate(Deck customDeck)
  {
    Deck = customDeck;
    nameLabel.text = Deck.Name;
  }

  public void Edit()
  {
    AudioController.Instance.ButtonTap();
    UIManager.Instance.DeckBuildingScreen.Load(Deck);
  }

  public void Delete()
  {
    UIManager.Instance.MyDecksScreen.ToggleDeleteDeckContainer(true, this);
  }

  public void Share()
  {
    UIManager.Instance.MyDecksScreen.ShareCustomDeck(Deck);
  }
}
