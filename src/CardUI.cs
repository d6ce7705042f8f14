/*
 * Fills one card view from a Card: colour, deck symbol and image, name and rule, or a separate
 * layout for the king card. Presses go to a callback unless the card is being dragged.
 */
using System;
using MivoNor.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CardUI : MonoBehaviour
{
	#region Variables

	[Header("References")]
	[SerializeField]
	private Image background;

	[SerializeField]
	private Image cardImage;

	[SerializeField]
	private TextMeshProUGUI nameLabel;

	[SerializeField]
	private TextMeshProUGUI ruleLabel;

	[SerializeField]
	private GameObject lockedIcon;

	[SerializeField]
	private Image deckSymbol;

	[Space]
	[SerializeField]
	private GameObject ruleContainer;

	[SerializeField]
	private GameObject kingContainer;

	private Action<Card> onPressed;

	private CardUIInteractable cardInteraction;

	#endregion

	#region Accessors
	public Card CardInfo { get; private set; }

	public CardUIInteractable CardInteraction => cardInteraction;

	public bool IsDraggingInDeckBuild { get; set; }

	#endregion

	public void Populate(Card card, Action<Card> onPressed = null)
	{
		CardInfo = card;
		background.color = CardInfo.CardColour;
		// The locked icon is always hidden here, whatever IsLocked says.
		lockedIcon.SetActive(false);

		// With no Deck, the symbol is left as it was, so a reused view keeps its previous card's
		// symbol.
		if (CardInfo.Deck != null)
		{
			deckSymbol.gameObject.SetActive(CardInfo.Deck.deckSymbol != null);
			deckSymbol.sprite = CardInfo.Deck.deckSymbol;
		}

		if (CardInfo == CardManager.Instance.KingCard)
		{
			// The king layout leaves the image, name and rule labels as they were.
			kingContainer.SetActive(true);
			ruleContainer.SetActive(false);
		}
		else
		{
			ruleContainer.SetActive(true);
			kingContainer.SetActive(false);

			cardImage.sprite = CardInfo.Image;
			nameLabel.text = CardInfo.Name;
			ruleLabel.text = CardInfo.Rule;
		}

		this.onPressed = onPressed;
		// Null on objects without a CardUIInteractable; Pressed then falls back to
		// IsDraggingInDeckBuild.
		cardInteraction = GetComponent<CardUIInteractable>();
	}

	public void Pressed()
	{
		bool isDragging = false;

		// Make sure people are actually dragging to get the right flag
		if (cardInteraction != null)
		{
			isDragging = cardInteraction.IsPanning;
		}
		else
		{
			isDragging = IsDraggingInDeckBuild;
		}

		if (!isDragging)
		{
			onPressed?.Invoke(CardInfo);
		}
	}

	public void OpenWebsite()
	{
		// Opens a fixed address through Unity's Application.OpenURL.
		Application.OpenURL("http://partycards.example");
	}
}
