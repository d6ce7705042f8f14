/*
 * Drives the deck editor: Load rebuilds a card scroll with one entry per unlocked card, sorted by
 * name, and a deck scroll seeded from the deck being edited. Tapping a card scroll entry shows it
 * full size in the card container, and AddToDeck or a drop adds copies. The two lists are kept in
 * step by matching entries on their card data, and each entry keeps its own counter. isDirty
 * records user edits so Back can ask before leaving. VerifyDeck checks size and name uniqueness
 * before CreateDeck expands the counters into a card list, saves it and tries an upload.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using MivoNor.Utils;
using TMPro;
using MivoNor.UI;
using System;
using MagneticScrollView;
using BralaLor.Serverless;
using Firebase.Analytics;
using DG.Tweening;

public class DeckBuildingScreen : UIScreen
{

    #region Inspector Exposed Vars

    [Header("Settings")]

    [SerializeField] private string defaultDeckName = "Custom Deck #{0}";

    /// <summary>
    /// Lowest number of distinct deck entries VerifyDeck accepts; several copies of one card count
    /// once.
    /// </summary>
    [SerializeField] private int minCardCount = 1;

    [Header("References")]

    [SerializeField] private CardContainer cardContainer;
    [SerializeField] private CardUI card;
    [SerializeField] private Transform tempCardContainer;

    [Space]

    [SerializeField] private GameObject miniCardUIPrefab = null;

    [Space]
    [SerializeField] private ScrollRect deckScroll;
    [SerializeField] private ScrollToItem deckScrollToItem;

    [SerializeField] private MagneticScrollRect cardScroll;

    [SerializeField] private TMP_InputField deckNameInput;

    [SerializeField] private TextMeshProUGUI cardCountLabel;

    [SerializeField] private GameObject exitBuildingContainer;
    [SerializeField] private MessageController messageController;

    [Header("Tween Rects")]

    [SerializeField] private RectTransform footerRect;
    [SerializeField] private RectTransform backButtonRect;
    [SerializeField] private RectTransform tickButtonRect;
    [SerializeField] private RectTransform closeButtonRect;

    #endregion

    #region Public Read variables

    public Transform TempCardContainer => tempCardContainer;
    public GameObject MiniCardUIPrefab => miniCardUIPrefab;
    public MagneticScrollRect CardScroll => cardScroll;

    #endregion

    #region Private variables

    /// <summary>
    /// One entry per unlocked card, in the same name order as the scroll; each counter shows how
    /// many copies are in the deck.
    /// </summary>
    private List<DeckBuildingCard> cardScrollCards = new List<DeckBuildingCard>();
    /// <summary>
    /// One entry per distinct card in the deck, in the order first added; each entry's Count holds
    /// its copies.
    /// </summary>
    private List<DeckBuildingCard> deckScrollCards = new List<DeckBuildingCard>();
    /// <summary>
    /// Buttons of the card scroll entries, switched together by ToggleCardButtonEnabled.
    /// </summary>
    private List<Button> buttonsToToggle = new List<Button>();

    /// <summary>
    /// Null while a new deck is built; otherwise the deck being edited, which VerifyDeck exempts
    /// from the name check and CreateDeck passes to AddCustomDeck.
    /// </summary>
    private Deck currentDeck = null;
    /// <summary>
    /// Last accepted name, restored when the field is left blank.
    /// </summary>
    private string prevDeckName = "";

    /// <summary>
    /// Set only by user edits, so a freshly loaded deck can be left without the exit prompt.
    /// </summary>
    private bool isDirty = false;

    #endregion

    #region Unity Functions

    private void OnApplicationFocus(bool focus) 
    {
        // Losing app focus while this screen is active closes the full-size card.
        if (gameObject.activeSelf && !focus)
        {
            HideCard();
        }
    }

    #endregion

    #region Public Functions

    public void Load(Deck deckToEdit = null)
    {
        currentDeck = deckToEdit;

        cardContainer.gameObject.SetActive(false);

        ToggleExitBuildingContainer(false);
        ToggleCardContainerButtons(false);

        // Cleared before the deck is seeded; the forced adds below pass no drop zone and so leave
        // it false.
        isDirty = false;

        deckScrollCards = new List<DeckBuildingCard>();
        cardScrollCards = new List<DeckBuildingCard>();
        buttonsToToggle = new List<Button>();

        // Clean up.
        foreach (Transform child in deckScroll.content)
        {
            // Destroy is deferred to the end of the frame, so the loop over children is not
            // disturbed.
            Destroy(child.gameObject);
        }
        foreach (Transform child in tempCardContainer)
        {
            Destroy(child.gameObject);
        }
        foreach (Transform child in cardScroll.viewport)
        {
            Destroy(child.gameObject);
        }

        // Same ordering that ShowCard passes to the card container.
        List<Card> cards = CardManager.Instance.GetAllUnlockedCards().OrderBy(c => c.Name).ToList();

        for (int i = 0; i < cards.Count; i++)
        {
            DeckBuildingCard card = Instantiate(miniCardUIPrefab, cardScroll.viewport, false).GetComponent<DeckBuildingCard>();
            cardScrollCards.Add(card);

            card.IsInDeck = false;

            // Tapping the entry opens that card full size.
            card.CardUI.Populate(cards[i], x => DisplayFullscreen(x));
            
            // The screen is still closed (inactive) here, so inactive objects are searched too.
            buttonsToToggle.Add(card.GetComponentInChildren<Button>(true));
        }

        cardScroll.gameObject.SetActive(true);
        // Called after every entry exists so the magnetic scroll works with the full set.
        cardScroll.RecalculateElements();

        if (deckToEdit != null)
        {
            deckNameInput.text = deckToEdit.Name;

            for (int i = 0; i < deckToEdit.Cards.Count; i++)
            {
                // Each list element is one copy, so a card held twice is added twice and its entry
                // counter reaches 2; once 100 copies are in, further adds are refused with the
                // deck-full message.
                AddCardToDeck(deckToEdit.Cards[i]);
            }
        }
        else
        {
            // A new deck starts numbering at one past the current custom deck count; with 2 decks
            // and the default format, the first try is "Custom Deck #3".
            deckNameInput.text = GetNewDeckName(CardManager.Instance.CustomDecks.Count + 1);
        }

        prevDeckName = deckNameInput.text;

        UpdateCardCount();

        // Stops the scroll-to-end tween started by the seeding adds, then shows the start of the
        // deck.
        deckScroll.DOKill();
        deckScroll.horizontalNormalizedPosition = 0;

        OpenSelf();
    }

    public void AddToDeck()
    {
        // Ignores the tap while the card container is still busy.
        if (cardContainer.IsInteracting())
        {
            return;
        }

        AudioController.Instance.ButtonTap();

        AddCardToDeck();

        // Centres the card scroll on the added card; it reads CardToAdd, so it runs before
        // HideCard.
        SnapToCurrentCard();

        AudioController.Instance.CardDismiss();
        HideCard();
    }

    /// <summary>
    /// With no card given, the card shown in the card container is added and the deck counts as
    /// edited; a forced card is used when loading and by a drop (which passes its drop zone and
    /// also counts as an edit), and does not centre on the item or close the card.
    /// </summary>
    public void AddCardToDeck(Card forceAddCard = null, Transform parentToReturnTo = null)
    {
        // The limit counts copies: at 100 the add is refused, so the total never goes past 100.
        if(GetCardCount() >= 100)
        {
            messageController.ShowMessage(Constants.DECK_FULL, MessageController.MessageType.Error);
            return;
        }

        Card cardToAdd = forceAddCard;
        // A drop counts as an edit even though its card is forced.
        isDirty |= parentToReturnTo != null;

        if (cardToAdd == null)
        {
            isDirty = true;
            cardToAdd = cardContainer.CardToAdd;
        }

        deckScroll.DOKill();

        bool found = false;
        for (int i = 0; i < deckScrollCards.Count; i++)
        {
            // Cards are matched with ==; only the first matching deck entry gets the copy.
            if (deckScrollCards[i].CardUI.CardInfo == cardToAdd)
            {
                found = true;
                deckScrollCards[i].IncreaseCounter();

                if (forceAddCard == null)
                {
                    deckScrollToItem.CentreOnItem(deckScrollCards[i].transform as RectTransform);
                }

                break;
            }
        }

        // Every card scroll entry for this card is bumped, with no early exit.
        for (int i = 0; i < cardScrollCards.Count; i++)
        {
            if (cardScrollCards[i].CardUI.CardInfo == cardToAdd)
            {
                cardScrollCards[i].IncreaseCounter();
            }
        }

        if (!found)
        {
            DeckBuildingCard card = Instantiate(miniCardUIPrefab, deckScroll.content, false).GetComponent<DeckBuildingCard>();

            card.IsInDeck = true;
            card.IncreaseCounter();
            card.CardUI.Populate(cardToAdd);
            deckScrollCards.Add(card);

            // New entries go at the end of the content, so the deck scroll is tweened to its right
            // edge.
            deckScroll.DOHorizontalNormalizedPos(1f, 0.1f);

            if(parentToReturnTo != null)
            {
                Draggable draggable = card.GetComponent<Draggable>();

                if(draggable != null)
                {
                    // The new entry's Draggable is handed the drop zone given by the caller.
                    draggable.ParentToReturnTo = parentToReturnTo;
                }
            }
        }

        UpdateCardCount();

        if (forceAddCard == null)
        {
            HideCard();
        }
    }

    public void DecreaseCardScrollCounter(DeckBuildingCard cardToDecrease)
    {
        // Reached for every copy taken out of the deck, the last one too (through RemoveCard).
        isDirty = true;

        for (int i = 0; i < cardScrollCards.Count; i++)
        {
            // Matched on card data, not on the entry object, because the deck entry and the card
            // scroll entry are separate objects.
            if (cardScrollCards[i].CardUI.CardInfo == cardToDecrease.CardUI.CardInfo)
            {
                cardScrollCards[i].DecreaseCounter();
            }
        }
    }

    /// <summary>
    /// Takes an entry out of the deck scroll; its card scroll counter is lowered even when the
    /// entry is not in the list.
    /// </summary>
    public void RemoveCard(DeckBuildingCard cardToRemove)
    {
        isDirty = true;

        if (deckScrollCards.Contains(cardToRemove))
        {
            AudioController.Instance.CardDismiss();

            deckScrollCards.Remove(cardToRemove);
            cardToRemove.Destroy();
        }

        DecreaseCardScrollCounter(cardToRemove);
    }

    private void DisplayFullscreen(Card cardData)
    {
        ShowCard(cardData);
    }

    private void ShowCard(Card cardData)
    {
        AudioController.Instance.CardReveal();
        // The container gets the full unlocked list, sorted as in Load, together with cardData.
        cardContainer.PopulateList(CardManager.Instance.GetAllUnlockedCards().OrderBy(c => c.Name).ToList(), cardData);
        // OnFlickBegin unsubscribes itself, so it fires only for the first flick after each
        // ShowCard.
        cardContainer.OnFlickSubscribe(true, OnFlickBegin);

        cardContainer.SetCardActive(true);
        ToggleCardContainerButtons(true);
    }

    public void OnCloseClicked()
    {
        // Same busy guard as AddToDeck.
        if(cardContainer.IsInteracting())
        {
            return;
        }

        AudioController.Instance.CardDismiss();
        HideCard();
    }

    private void HideCard()
    {
        cardContainer.SetCardActive(false);
        ToggleCardContainerButtons(false);
        // Also removes OnFlickBegin for the case where no flick happened.
        cardContainer.OnFlickSubscribe(false, OnFlickBegin);
    }

    public GameObject CreateDraggableCard(Card info)
    {
        AudioController.Instance.CardReveal();
        // The draggable copy lives under tempCardContainer, which Load clears.
        CardUI card = Instantiate(miniCardUIPrefab, tempCardContainer, false).GetComponent<CardUI>();
        card.Populate(info);
        return card.gameObject;
    }

    public void ToggleCardContainerButtons(bool show)
    {
        // Running tweens are killed first so a quick show and hide do not fight over the same
        // positions.
        footerRect.DOKill();
        backButtonRect.DOKill();
        tickButtonRect.DOKill();
        closeButtonRect.DOKill();

        // In both branches the rects moving toward 175 (or the footer toward -175) start at once,
        // and the others follow 0.1 s later, so the two sets swap in turn.
        if (show)
        {
            tickButtonRect.DOAnchorPosY(175, cardContainer.TweenTime);
            backButtonRect.DOAnchorPosY(175, cardContainer.TweenTime);

            closeButtonRect.DOAnchorPosY(40, cardContainer.TweenTime).SetDelay(0.1f);
            footerRect.DOAnchorPosY(0, cardContainer.TweenTime).SetDelay(0.1f);
        }
        else
        {
            tickButtonRect.DOAnchorPosY(40, cardContainer.TweenTime).SetDelay(0.1f);
            backButtonRect.DOAnchorPosY(40, cardContainer.TweenTime).SetDelay(0.1f);

            closeButtonRect.DOAnchorPosY(175, cardContainer.TweenTime);
            footerRect.DOAnchorPosY(-175, cardContainer.TweenTime);
        }
    }

    private void OnFlickBegin()
    {
        ToggleCardContainerButtons(false);
        cardContainer.OnFlickSubscribe(false, OnFlickBegin);
    }
    
    public void SnapToCurrentCard()
    {
        // Card scroll entry holding the card shown in the container; SnapTo takes its list index,
        // which matches its place in the scroll.
        DeckBuildingCard snapToItem = cardScrollCards.Find(x => x.CardUI.CardInfo == cardContainer.CardToAdd);
        if (snapToItem != null)
        {
            cardScroll.SnapTo(cardScrollCards.IndexOf(snapToItem));
        }
    }

    public void HandleScrollSelectionChanged(GameObject go)
    {
        if (go != null)
        {
            Debug.Log(go.name);
        }
    }

    #endregion

    #region CRUD

    public void VerifyDeck(bool shareDeck = false)
    {
        // Restores a blank name first, so the name checked and saved is never empty.
        OnDeckNameChangeComplete();

        // Counts distinct entries, not copies.
        if (deckScrollCards.Count < minCardCount)
        {
            messageController.ShowMessage(Constants.DECK_EMPTY, MessageController.MessageType.Error);
            return;
        }

        string deckName = deckNameInput.text;

        if (currentDeck != null)
        {
            // When editing, only another deck with the same name blocks the save; keeping the
            // deck's own name passes.
            for (int i = 0; i < CardManager.Instance.CustomDecks.Count; i++)
            {
                if (deckName == CardManager.Instance.CustomDecks[i].Name && currentDeck != CardManager.Instance.CustomDecks[i])
                {
                    messageController.ShowMessage(string.Format(Constants.DUPLICATE_DECK_NAMES, deckName),
                                                  MessageController.MessageType.Error);
                    return;
                }
            }
        }
        else
        {
            // A new deck must match no existing name.
            for (int i = 0; i < CardManager.Instance.CustomDecks.Count; i++)
            {
                if (deckName == CardManager.Instance.CustomDecks[i].Name)
                {
                    messageController.ShowMessage(string.Format(Constants.DUPLICATE_DECK_NAMES, deckName),
                                                  MessageController.MessageType.Error);
                    return;
                }
            }
        }
               
        CreateDeck(deckName, shareDeck);
    }

    private void CreateDeck(string deckName, bool shareDeck)
    {
        // Expands counters into one list item per copy: entries A×2 and B×1 give A, A, B.
        List<Card> customDeck = new List<Card>();

        for (int i = 0; i < deckScrollCards.Count; i++)
        {
            for (int j = 0; j < deckScrollCards[i].Count; j++)
            {
                customDeck.Add(deckScrollCards[i].CardUI.CardInfo);
            }
        }

        Deck createdDeck = CardManager.Instance.AddCustomDeck(deckName, customDeck, currentDeck);

        string editString = currentDeck == null ? Constants.NEW_DECK : Constants.EDITED_DECK;

        // The screen changes before the upload below finishes.
        UIManager.Instance.MyDecksScreen.OpenToCustom(createdDeck, editString, shareDeck);

        // The upload runs only while the reachability check reports verified; a failure is logged
        // and leaves ShareId untouched by this call.
        if (InternetReachabilityVerifier.Instance.status == InternetReachabilityVerifier.Status.NetVerified)
        {
            SharingManager.Instance.FunctionSet.UploadDeck(createdDeck).Then(deck =>
            {
                // ShareId arrives asynchronously, after the decks screen is already open.
                createdDeck.ShareId = deck.ShareId;
            }).Catch(ex =>
            {
                DebugUtils.LogWarning($"Failed to upload deck: {ex.Message}");
            });
        }
    }

    #endregion

    #region Button Callbacks

    public void BackButtonClicked()
    {
        // Unsaved edits show the exit confirmation instead of leaving.
        if (isDirty)
        {
            ToggleExitBuildingContainer(true);
        }
        else
        {
            ReturnToPrevious();
        }
    }

    public void ToggleExitBuildingContainer(bool on)
    {
        AudioController.Instance.ButtonTap();
        exitBuildingContainer.SetActive(on);
    }

    public void ReturnToPrevious()
    {
        AudioController.Instance.ButtonTap();
        
        // New decks go back to the new-deck modal, and edits go back to the decks screen.
        if (currentDeck == null)
        {
            UIManager.Instance.NewDeckModal.OpenSelf(true);
        }
        else
        {
            UIManager.Instance.MyDecksScreen.OpenToCustom();
        }

        // Load turns the card scroll back on.
        cardScroll.gameObject.SetActive(false);
    }

    public void ShareDeck()
    {
        // Same checks and save as a normal save, with sharing requested.
        VerifyDeck(true);
    }

    #endregion

    #region Helper Functions

    /// <summary>
    /// Total copies: entries with counts 3 and 2 give 5.
    /// </summary>
    private int GetCardCount()
    {
        int cardCount = 0;
        for (int i = 0; i < deckScrollCards.Count; i++)
        {
            cardCount += deckScrollCards[i].Count;
        }

        return cardCount;
    }

    public void UpdateCardCount()
    {
        cardCountLabel.text = GetCardCount().ToString();
    }

    public void ToggleCardButtonEnabled(bool enabled)
    {
        // Only the card scroll entry buttons collected in Load are affected.
        for (int i = 0; i < buttonsToToggle.Count; i++)
        {
            buttonsToToggle[i].enabled = enabled;
        }
    }

    public void OnDeckNameChangeComplete()
    {
        // Blank or whitespace-only input falls back to the last accepted name.
        if (string.IsNullOrWhiteSpace(deckNameInput.text))
        {
            deckNameInput.text = prevDeckName;
        }

        prevDeckName = deckNameInput.text;
    }

    /// <summary>
    /// Tries deckCount, then counts upward until the formatted name matches no custom deck; if #3
    /// and #4 exist, 3 yields #5, and each retry rescans the whole list.
    /// </summary>
    public string GetNewDeckName(int deckCount)
    {
        string deckName = string.Format(defaultDeckName, deckCount);

        for (int i = 0; i < CardManager.Instance.CustomDecks.Count; i++)
        {
            if (deckName == CardManager.Instance.CustomDecks[i].Name)
            {
                return GetNewDeckName(deckCount + 1);
            }
        }

        return deckName;
    }

    #endregion
}
