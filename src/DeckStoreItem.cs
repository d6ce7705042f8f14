/*
 * Shows one deck in the store screen: title, description and cover are set once on Start, while
 * ownership, price and preview cards are reloaded on every enable. A purchase runs as
 * HandleInitiatePurchase, which locks the MyDecksScreen canvas, followed by HandlePurchaseComplete
 * or HandlePurchaseFailed, which unlock it again. A validated purchase unlocks the deck through
 * CardManager and swaps the purchase button for the play button one frame later. Each enable also
 * starts two coroutines: one keeps the purchase button disabled until MyDecksScreen has finished
 * opening, and the other rebuilds the layout across two frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

public class DeckStoreItem : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] Deck deck;
    [SerializeField] string title;
    [SerializeField, TextArea(2, 4)] string description;

    [Header("References")]
    [SerializeField] Image deckCoverImage;
    [SerializeField] GameObject deckLock;
    [SerializeField] List<CardUI> cards;
    [SerializeField] TextMeshProUGUI titleLabel;
    [SerializeField] TextMeshProUGUI descriptionLabel;
    [SerializeField] Button purchaseButton;
    [SerializeField] Button playButton;
    [SerializeField] TextMeshProUGUI costLabel;

    /// <summary>
    /// This runs each time the item is shown, so ownership and price are read again from the store
    /// listener on every show, not only once.
    /// </summary>
    protected void OnEnable()
    {
        LoadProductDetails();
        LoadPreviewCards();

        StartCoroutine(CR_WaitForOpen());
        StartCoroutine(CR_RecalculateLayout());
    }

    /// <summary>
    /// Start runs once, after the first OnEnable, so the static text and cover are never set again
    /// on later shows.
    /// </summary>
    protected void Start()
    {
        titleLabel.text = title;
        descriptionLabel.text = description;
        deckCoverImage.sprite = deck.CoverImage;
    }

    public void PlayDeck()
    {
        UIManager.Instance.CreateGameScreen.Load(deck);
    }

    public void ButtonTap()
    {
        AudioController.Instance.ButtonTap();
    }

    public void HandleInitiatePurchase()
    {
        //.::Prevent any more selections::.
        purchaseButton.interactable = false;

        //.::Lock down the interface and offer feedback::.
        UIManager.Instance.MyDecksScreen.Messenger.ShowMessage(Constants.PURCHASING);
        UIManager.Instance.MyDecksScreen.SetCanvasInteractable(false);
    }

    /// <summary>
    /// A receipt that fails validation leaves the deck locked and shows no message, but the screen
    /// canvas is re-enabled either way.
    /// </summary>
    public void HandlePurchaseComplete(Product product)
    {
        //.::Validate the product purchase and enable the buttons again.::.
        if (CodelessIAPHelper.Instance.ValidateReceipt(product))
        {
            CardManager.Instance.UnlockDeck(deck);
            // The button and lock swap waits one frame in CR_DelayUnlock, while the preview cards
            // are repopulated straight away.
            StartCoroutine(CR_DelayUnlock());
            LoadPreviewCards();

            UIManager.Instance.MyDecksScreen.Messenger.ShowMessage(Constants.PURCHASE_SUCCESS, MessageController.MessageType.Notification, 3f);
            AudioController.Instance.DeckSuccess();
        }

        //.::Free to use again::.
        UIManager.Instance.MyDecksScreen.SetCanvasInteractable(true);
    }

    public void HandlePurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        // A DuplicateTransaction is handled as a completed purchase, so its receipt is validated
        // and the deck is unlocked just as on success.
        if (failureReason == PurchaseFailureReason.DuplicateTransaction)
        {
            HandlePurchaseComplete(product);
        }
        else
        {
            UIManager.Instance.MyDecksScreen.Messenger.ShowMessage(Constants.PURCHASE_FAILED, MessageController.MessageType.Error, 3f);
        }

        //.::Free to use again::.
        UIManager.Instance.MyDecksScreen.SetCanvasInteractable(true);
        purchaseButton.interactable = true;
    }

    /// <summary>
    /// If the deck is purchasable but the listener has no product for its iapID, the buttons and
    /// lock keep whatever state they already had.
    /// </summary>
    private void LoadProductDetails()
    {
        if (deck.CanPurchase)
        {
            Product product = CodelessIAPStoreListener.Instance.GetProduct(deck.iapID);
            if (product != null)
            {
                // The deck counts as owned only when the product has a receipt and that receipt
                // validates; an invalid receipt shows the purchase button instead.
                bool isOwned = product.hasReceipt && CodelessIAPHelper.Instance.ValidateReceipt(product);

                playButton.gameObject.SetActive(isOwned);
                purchaseButton.gameObject.SetActive(!isOwned);
                deckLock.SetActive(!isOwned);

                // The label is built from the store's localized price string, and it is set
                // whether or not the deck is owned.
                costLabel.text = $"Buy {product.metadata.localizedPriceString} {Constants.FONT_ICON_FORWARD_ARROW}";

                //.::Purchased but still locked locally, so unlock it::.
                if (isOwned && !deck.IsUnlocked) CardManager.Instance.UnlockDeck(deck);
            }
        }
        else
        {
            //.::Doesn't sell rather we have the exclusive phat beats called default or sample decks.::.
            playButton.gameObject.SetActive(true);
            purchaseButton.gameObject.SetActive(false);
            deckLock.SetActive(false);
        }
    }

    private void LoadPreviewCards()
    {
        //.::Ensure each preview deck has enough sample cards::.
        if (deck.PreviewCards.Count == cards.Count)
        {
            // Slot i gets preview card i, and DisplayFullscreen is passed as the callback for
            // showing that card.
            for (int i = 0; i < cards.Count; i++)
            {
                cards[i].Populate(deck.PreviewCards[i], DisplayFullscreen);
            }
        }
        else
        {
            // When the counts differ, no slot is populated at all; only this warning is logged.
            DebugUtils.LogWarning("[Deck Store Item]::Sample cards count != Card UI count. Please ensure enough sample cards are given for each Store item:.");
        }
    }

    private IEnumerator CR_DelayUnlock()
    {
        yield return null;
        playButton.gameObject.SetActive(true);
        purchaseButton.gameObject.SetActive(false);
        deckLock.SetActive(false);
    }

    /// <summary>
    /// Runs on every enable, and WaitUntil checks HasFinishedOpening once per frame.
    /// </summary>
    private IEnumerator CR_WaitForOpen()
    {
        //.::So we can't purchase while the screen is still opening.::.
        purchaseButton.interactable = false;
        yield return new WaitUntil(() => UIManager.Instance.MyDecksScreen.HasFinishedOpening);
        purchaseButton.interactable = true;
    }

    /// <summary>
    /// The first end-of-frame wait lets the new content settle before this item forces its own
    /// rebuild. The second wait lets MyDecksScreen recalculate with the item's new size.
    /// </summary>
    private IEnumerator CR_RecalculateLayout()
    {
        yield return new WaitForEndOfFrame();
        LayoutRebuilder.ForceRebuildLayoutImmediate(transform as RectTransform);
        yield return new WaitForEndOfFrame();
        UIManager.Instance.MyDecksScreen.RecalculateLayout();
    }

    private void DisplayFullscreen(Card card)
    {
        UIManager.Instance.MyDecksScreen.ShowCard(card);
    }
}
