/*
 * Runs the deck list screen. It rebuilds one list item per custom deck from CardManager on every
 * enable and keeps customDeckItems in step with both the scroll content and the deck list. It also
 * handles the delete confirmation, the share-code panel (uploading a deck that has no ShareId
 * yet), a single-card preview, and a tab switch that slides the standard and custom panels. The
 * new-deck modal is opened from here, and the back-button helper is turned off until the modal
 * hides.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using MivoNor.Utils;
using MivoNor.UI;
using BralaLor.Serverless;

public class MyDecksScreen : UIScreen
{
	#region REFERENCES
	[Header("References")]
	[SerializeField] private Animator tabAnimator;

	[Space]
	[SerializeField] private ScrollRect standardScrollRect;
	[SerializeField] private ScrollRect customScrollRect;

	[SerializeField] private RectTransform standardContainer;
	[SerializeField] private RectTransform customContainer;

	[SerializeField] private CanvasGroup standardCanvasGroup;
	[SerializeField] private CanvasGroup customCanvasGroup;

	[SerializeField] private GameObject customDeckListItemPrefab;

	[Space]
	[SerializeField] private GameObject addCustomDeckLabel;

	[SerializeField] private GameObject deleteDeckContainer;
	[SerializeField] private TextMeshProUGUI deleteDeckLabel;
	[SerializeField] private Button confirmDeleteButton;

	[SerializeField] private MessageController messageController;
	public MessageController Messenger => messageController;

	[Header("Share Code Refs")]
	[SerializeField] private Animator shareCodeAnimator;
	[SerializeField] private TextMeshProUGUI deckTitleLabel;
	[SerializeField] private List<TextMeshProUGUI> shareCodeLabels;
	[SerializeField] private GameObject shareCodeContainer;
	[SerializeField] private TextMeshProUGUI shareCodeStatus;

	[Space]
	[SerializeField] private CardUI card;
	[SerializeField] private CardContainer cardContainer;

	[SerializeField] private Button restorePurchasesButton;
	#endregion

	// Instantiated at Awake
	private AndroidBackButtonHelper _backButtonHelper;

	/// <summary>
	/// Mirrors the scroll content children one-to-one, in deck order.
	/// </summary>
	private List<CustomDeckListItem> customDeckItems = new List<CustomDeckListItem>();

	protected override void Awake()
	{
		base.Awake();

		_backButtonHelper = GetComponent<AndroidBackButtonHelper>();
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		_backButtonHelper.enabled = true;

		deleteDeckContainer.SetActive(false);
		HideShareMessage();

		// The list is rebuilt on every enable, so decks added elsewhere show up.
		LoadCustom();

		restorePurchasesButton.gameObject.SetActive(false);
	}

	protected void OnApplicationFocus(bool focus)
	{
		// Hides the card preview when the app loses focus while this screen is active.
		if (gameObject.activeSelf && !focus)
		{
			HideCard();
		}
	}

	#region MYDECKS FUNCTIONS
	private void LoadCustom()
	{
		customDeckItems.Clear();

		// Destroy takes effect at the end of the frame, so it is safe to call while iterating the
		// children. The old items briefly coexist with the new ones.
		foreach (Transform child in customScrollRect.content)
		{
			Destroy(child.gameObject);
		}

		for (int i = 0; i < CardManager.Instance.CustomDecks.Count; i++)
		{
			CustomDeckListItem item = Instantiate(customDeckListItemPrefab, customScrollRect.content, false).GetComponent<CustomDeckListItem>();
			item.Populate(CardManager.Instance.CustomDecks[i]);
			customDeckItems.Add(item);
		}

		// The hint to add a deck shows only when the list is empty.
		addCustomDeckLabel.SetActive(customDeckItems.Count == 0);
	}
	#endregion

	#region EVENT HANDLERS
	public void RemoveCustomItem(CustomDeckListItem itemToRemove)
	{
		AudioController.Instance.ButtonTap();

		// Acts only when the item is still listed here and its deck is still in CardManager. The
		// confirmation panel is hidden and the hint refreshed either way.
		if (customDeckItems.Contains(itemToRemove) && CardManager.Instance.CustomDecks.Contains(itemToRemove.Deck))
		{
			messageController.ShowMessage($"{itemToRemove.Deck.Name} has been deleted");

			CardManager.Instance.CustomDecks.Remove(itemToRemove.Deck);

			GameObject toRemove = customDeckItems[customDeckItems.IndexOf(itemToRemove)].gameObject;
			customDeckItems.Remove(itemToRemove);
			Destroy(toRemove);
		}

		deleteDeckContainer.SetActive(false);
		addCustomDeckLabel.SetActive(customDeckItems.Count == 0);
	}

	public void ShareCustomDeck(Deck deck)
	{
		AudioController.Instance.ButtonTap();

		// A deck without a ShareId is uploaded first. One that already has a ShareId goes straight
		// to the filled panel.
		if (string.IsNullOrEmpty(deck.ShareId))
		{
			shareCodeContainer.SetActive(false);

			shareCodeStatus.text = "Uploading...";
			shareCodeStatus.gameObject.SetActive(true);
			shareCodeAnimator.SetBool(PARAM_NAME, true);

			deckTitleLabel.text = deck.Name;

			if (InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
			{
				// On success the returned deck supplies the code. On failure only the status text
				// changes, so the panel stays open showing the error.
				SharingManager.Instance.FunctionSet.UploadDeck(deck).Then(uploadedDeck =>
				{
					shareCodeContainer.SetActive(true);
					shareCodeStatus.gameObject.SetActive(false);
					FillShareModal(uploadedDeck);
				}).Catch(ex =>
				{
					DebugUtils.LogException(ex);
					shareCodeStatus.text = "Error. Try again.";
				});
			}
			else
			{
				shareCodeStatus.text = Constants.NO_INTERNET;
			}
		}
		else
		{
			shareCodeContainer.SetActive(true);
			shareCodeStatus.gameObject.SetActive(false);
			shareCodeAnimator.SetBool(PARAM_NAME, true);
			FillShareModal(deck);
		}
	}

	void FillShareModal(Deck deck)
	{
		AudioController.Instance.DeckSuccess();

		deckTitleLabel.text = deck.Name;

		// Fills one label per character of the code by position, so shareCodeLabels needs at least
		// as many entries as the code has characters.
		for (int i = 0; i < deck.ShareId.Length; i++)
		{
			shareCodeLabels[i].text = deck.ShareId[i].ToString();
		}

		// The code is also copied to the system clipboard.
		GUIUtility.systemCopyBuffer = deck.ShareId;
	}

	public void HideShareMessage()
	{
		shareCodeAnimator.SetBool(PARAM_NAME, false);
	}

	public void HideDeleteDeckContainer()
	{
		ToggleDeleteDeckContainer(false);
	}

	public void ToggleDeleteDeckContainer(bool on, CustomDeckListItem itemToRemove = null)
	{
		AudioController.Instance.ButtonTap();

		deleteDeckContainer.SetActive(on);

		if (on)
		{
			// itemToRemove is dereferenced here, so it is required whenever on is true.
			deleteDeckLabel.text = string.Format(Constants.DELETE_DECK, itemToRemove.Deck.Name);
			// Clearing old listeners binds the confirm button only to the item from the latest
			// request.
			confirmDeleteButton.onClick.RemoveAllListeners();
			confirmDeleteButton.onClick.AddListener(() => RemoveCustomItem(itemToRemove));
		}
	}

	public void ShowCard(Card cardToShow)
	{
		AudioController.Instance.CardReveal();

		card.Populate(cardToShow, OnCardTapped);
		cardContainer.SetCardActive(true);
	}

	void OnCardTapped(Card card)
	{
		AudioController.Instance.CardDismiss();

		HideCard();
	}

	public void HideCard()
	{
		cardContainer.SetCardActive(false);
	}

	public void OpenToStandard()
	{
		OpenSelf();
		ShowStandard();
	}

	/// <summary>
	/// message is a format string: {0} is replaced with the deck's name, as in "{0} saved" becoming
	/// "Alpha saved".
	/// </summary>
	public void OpenToCustom(Deck deck = default, string message = "", bool shareDeck = false)
	{
		LoadCustom();
		OpenSelf();
		ShowCustom();

		if (deck != default)
		{
			AudioController.Instance.DeckSuccess();

			if (shareDeck)
			{
				ShareCustomDeck(deck);
			}
			else
			{
				messageController.ShowMessage(string.Format(message, deck.Name));
			}
		}
	}

	public void ReturnToMainMenu()
	{
		AudioController.Instance.ButtonTap();
		UIManager.Instance.MenuScreen.OpenSelf();
	}

	public void CreateNewDeck()
	{
		AudioController.Instance.ButtonTap();
		UIManager.Instance.NewDeckModal.OpenSelf(isForCustomDeckBuilder: true);
		// Turned back on by OnNewDeckModalClosed, which also unsubscribes so the handler runs once
		// per opening.
		_backButtonHelper.enabled = false;
		UIManager.Instance.NewDeckModal.OnHide += OnNewDeckModalClosed;
	}

	void OnNewDeckModalClosed()
	{
		_backButtonHelper.enabled = true;
		UIManager.Instance.NewDeckModal.OnHide -= OnNewDeckModalClosed;
	}
	#endregion

	public void ShowStandard()
	{
		// Resets the scroll to the top (1 = top) and slides both panels over 0.2 s. The shown one
		// goes to x 0 and the other goes one panel-width to the right. Both keep the y offset of
		// -65.
		standardScrollRect.verticalNormalizedPosition = 1;

		standardContainer.DOAnchorPos(new Vector2(0, -65), 0.2f);
		customContainer.DOAnchorPos(new Vector2(customContainer.rect.width, -65), 0.2f);

		standardCanvasGroup.DOFade(1, 0.2f);
		customCanvasGroup.DOFade(0, 0.2f);

		tabAnimator.SetBool("isLeft", true);
	}

	public void ShowCustom()
	{
		customScrollRect.verticalNormalizedPosition = 1;

		customContainer.DOAnchorPos(new Vector2(0, -65), 0.2f);
		// Mirror of ShowStandard: the standard panel moves one width to the left.
		standardContainer.DOAnchorPos(new Vector2(-standardContainer.rect.width, -65), 0.2f);

		customCanvasGroup.DOFade(1, 0.2f);
		standardCanvasGroup.DOFade(0, 0.2f);

		tabAnimator.SetBool("isLeft", false);
	}

	public void SetCanvasInteractable(bool isActive)
	{
		standardCanvasGroup.interactable = isActive;
	}

	public void RecalculateLayout()
	{
		LayoutRebuilder.ForceRebuildLayoutImmediate(standardScrollRect.content);
	}

	IEnumerator CR_RecalculateLayout()
	{
		yield return new WaitForSeconds(0.1f);
		LayoutRebuilder.ForceRebuildLayoutImmediate(standardContainer);
	}

	public void RestorePurchases()
	{
		// A notification that is later replaced by the success or failure message, which each show
		// for 3 s.
		messageController.ShowMessage(Constants.RESTORE_PURCHASE_INITIATED, MessageController.MessageType.Notification, -1f);

		CodelessIAPHelper.Instance.RestorePurchases((bool wasSuccess) =>
		{
			if (wasSuccess)
			{
				messageController.ShowMessage(Constants.RESTORE_PURCHASE_SUCCESS, MessageController.MessageType.Notification, 3f);
			}
			else
			{
				messageController.ShowMessage(Constants.RESTORE_PURCHASE_FAILED, MessageController.MessageType.Error, 3f);
			}
		});
	}
}
