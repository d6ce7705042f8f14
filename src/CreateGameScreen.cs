/*
 * Drives the new-game setup screen. Load resets it by rebuilding the player rows and one row per
 * CardManager deck, collapsing both panels and restoring the default rule and king counts. Taps
 * and native-picker callbacks keep the players, deck choice and counts in fields, and StartGame
 * validates the names before packing them into a RuleSet for GameManager. The panels open and
 * close by DOTween size animations whose heights come from item heights cached off the prefabs.
 * While a name is edited, coroutines size a spacer to the keyboard and scroll until the field
 * clears it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MivoNor.Utils;
using MivoNor.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CreateGameScreen : UIScreen
{
    #region Public Properties

    /// <summary>
    /// Read from the deck and player prefabs on the first Load; they set the expanded panel heights
    /// in ToggleDeck and TogglePlayers.
    /// </summary>
    public float DeckItemHeight { get; private set; }
    public float PlayerItemHeight { get; private set; }
    public MessageController Messenger { get { return messageController; } }

    #endregion Public Properties

    #region Serialized Fields

    [Header("References")]
    [SerializeField]
    private CanvasGroup canvasGroup = null;

    [SerializeField]
    private ScrollRect scrollRect = null;

    [SerializeField]
    private RectTransform keyboardRectTransform = null;

    [SerializeField]
    private LayoutElement keyboardLayoutElement = null;

    [Space]

    [SerializeField]
    private CustomSlider playerToggle = null;

    [SerializeField]
    private Image playerToggleBg = null;

    [SerializeField]
    private CanvasGroup addPlayerButton = null;

    [Space]

    [SerializeField]
    private TextMeshProUGUI deckLabel = null;

    [SerializeField]
    private TextMeshProUGUI rulesCountLabel = null;

    [SerializeField]
    private TextMeshProUGUI kingsCountLabel = null;

    [Space]
    [SerializeField]
    private MessageController messageController = null;

    [Space]
    [SerializeField]
    private GameObject deckChoicePrefab = null;

    [SerializeField]
    private GameObject playerPrefab = null;

    [SerializeField]
    private NativePicker nativePicker = null;

    [SerializeField]
    private RectTransform playerContainer = null;

    [SerializeField]
    private Transform playerItemContainer = null;

    [Header("Settings")]
    [SerializeField]
    private int initialPlayerCount = 3;

    [SerializeField]
    private float itemTimeToCollapse = 0.05f;

    [SerializeField]
    private float decksContainerMinHeight = 0;
    [SerializeField]
    private RectTransform decksContainer = null;
    [SerializeField]
    private Transform deckItemContainer = null;

    #endregion Serialized Fields

    #region Private Properties

    /// <summary>
    /// Tells ToggleDeck which way to animate; LoadDecks and every collapse set it back to false.
    /// </summary>
    bool isDecksExpanded = false;

    /// <summary>
    /// Collapsed height of the player panel, and also the base that the expanded height is built
    /// on.
    /// </summary>
    [Header("Tween Refs and Settings")]
    [SerializeField]
    private float playerContainerMinHeight = 60;
    /// <summary>
    /// Handed to each PlayerListItem through Load and kept in display order; validation and
    /// StartGame read names from it.
    /// </summary>
    List<PlayerListItem> playerItems = new List<PlayerListItem>();
    List<DeckListItem> deckItems = new List<DeckListItem>();

    /// <summary>
    /// Load restores these each time the screen opens; SelectDeck caps the rule count at the chosen
    /// deck's card count.
    /// </summary>
    const int DEFAULT_RULE_COUNT = 40;
    const int DEFAULT_KING_COUNT = 4;

    private int kingCount = 0;
    private int ruleCount = 0;

    /// <summary>
    /// Lets Load read the prefab heights only once.
    /// </summary>
    bool isFirstLoad = true;
    /// <summary>
    /// Kept across Loads, so reopening without a deck keeps the previous choice.
    /// </summary>
    Deck currentDeck;

    #endregion Private Properties

    #region Public Methods

    public void Load(Deck deck = null)
    {
        if (isFirstLoad)
        {
            isFirstLoad = false;
            GetItemHeights();
        }

        SetCanvasInteractable(true);

        //Setting UI
        scrollRect.verticalNormalizedPosition = 1;
        // Drops any keyboard spacer left over from an earlier edit.
        keyboardLayoutElement.preferredHeight = 0;

        LoadPlayers();
        // TogglePlayers reads the toggle state that LoadPlayers just set and lays out without
        // sound; the deck panel is then forced shut.
        TogglePlayers(true);

        LoadDecks(deck);
        ToggleDeck(true);

        // The rule count is reset inside LoadDecks and the king count here; both update methods
        // play a tap sound.
        UpdateKingCount(DEFAULT_KING_COUNT);

        OpenSelf();
    }

    #endregion Public Methods

    #region Deck/Player Items Methods

    private void GetItemHeights()
    {
        // sizeDelta.y equals the height only while the prefab root is not stretched vertically by
        // its anchors.
        DeckItemHeight = (deckChoicePrefab.transform as RectTransform).sizeDelta.y;
        PlayerItemHeight = (playerPrefab.transform as RectTransform).sizeDelta.y;
    }

    private void LoadPlayers()
    {
        playerItems.Clear();
        // Old rows are destroyed and the list is rebuilt on every Load, so no names carry over
        // between visits.
        foreach (Transform itemTransform in playerItemContainer)
        {
            Destroy(itemTransform.gameObject);
        }

        // With rows present the player toggle starts on; with none it starts off.
        if (initialPlayerCount > 0)
        {
            for (int i = 0; i < initialPlayerCount; i++)
            {
                // Each row gets the shared list and starts invisible, so that TogglePlayers can
                // fade it in.
                var newItem = Instantiate(playerPrefab, playerItemContainer, false).GetComponent<PlayerListItem>();
                newItem.Load(playerItems);
                newItem.CanvasGroup.alpha = 0;
                playerItems.Add(newItem);
            }
            playerToggle.SetState(true, true);
        }
        else
        {
            playerToggle.SetState(false, true);
        }

        // Starting from the collapsed height lets TogglePlayers animate the panel open from the
        // title row.
        playerContainer.sizeDelta =
            new Vector2(playerContainer.sizeDelta.x, playerContainerMinHeight);
    }

    private void LoadDecks(Deck deckToLoad)
    {
        deckItems.Clear();
        foreach (Transform itemTransform in deckItemContainer)
        {
            Destroy(itemTransform.gameObject);
        }

        // A passed deck wins; otherwise the previous choice stays. With neither, the first entry
        // of AllDecks is used, so that list must not be empty.
        if(deckToLoad != null)
        {
            currentDeck = deckToLoad;
        }
        else if(currentDeck == null)
        {
            currentDeck = CardManager.Instance.AllDecks[0];
        }

        //Set Label
        deckLabel.text = currentDeck.Name;

        for (int i = 0; i < CardManager.Instance.AllDecks.Count; i++)
        {
            Deck currentDeckItem = CardManager.Instance.AllDecks[i];
            DeckListItem newItem = Instantiate(deckChoicePrefab, deckItemContainer, false).GetComponent<DeckListItem>();

            // The second argument marks only the row whose deck is the current one, compared by
            // reference.
            newItem.Init(currentDeckItem, currentDeckItem == currentDeck);

            deckItems.Add(newItem);
            newItem.Button.interactable = false;
        }

        // Resets to 40 without capping at the chosen deck's card count, unlike SelectDeck.
        UpdateRuleCount(DEFAULT_RULE_COUNT);
        isDecksExpanded = false;
    }

    #endregion Deck/Player Items Methods

    #region Button Methods

    public void StartGame()
    {
        AudioController.Instance.ButtonTap();

        // When validation fails nothing starts, because ArePlayersValid has already shown the
        // error.
        if (ArePlayersValid()) {
            // PlayerList drops null or empty names, which matters when the toggle is off and rows
            // were left blank; with the toggle on, validation has already rejected blank names.
            RuleSet currentRules = new RuleSet() {
                IsUsingPlayers = playerToggle.IsOn,
                PlayerList = playerItems.Select(i => i.PlayerName).Where(i => !string.IsNullOrEmpty(i)).ToList(),

                Deck = currentDeck,
                KingCount = kingCount,
                RuleCount = ruleCount
            };

            GameManager.Instance.StartGame(currentRules);
        }
    }

    /// <summary>
    /// Checks run only with the player toggle on, in this order: duplicates, fewer than two rows,
    /// then any blank or whitespace name. The first failure shows its message and returns false.
    /// Two empty rows therefore report duplicates rather than invalid names, and Distinct compares
    /// case-sensitively, so Ann and ann both pass.
    /// </summary>
    private bool ArePlayersValid()
    {
        if (playerToggle.IsOn)
        {
            List<string> allPlayerNames = playerItems.Select(i => i.PlayerName).ToList();

            if(allPlayerNames.Count != allPlayerNames.Distinct().Count())
            {
                messageController.ShowMessage(Constants.DUPLICATE_PLAYERS, MessageController.MessageType.Error, 5);
                return false;
            }
            else if (playerItems.Count < 2)
            {
                messageController.ShowMessage(Constants.ENTER_MORE_PLAYERS, MessageController.MessageType.Error, 5);
                return false;
            }
            else
            {
                for (int i = 0; i < playerItems.Count; i++)
                {
                    if (string.IsNullOrWhiteSpace(playerItems[i].PlayerName))
                    {
                        messageController.ShowMessage(Constants.INVALID_PLAYERS, MessageController.MessageType.Error, 5);
                        return false;
                    }
                }
            }
        }
        return true;
    }

    public void ReturnToMainMenu()
    {
        AudioController.Instance.ButtonTap();
        UIManager.Instance.MenuScreen.OpenSelf();
    }

    #endregion Button Methods

    #region Deck Methods

    public void ToggleDeck(bool forceClose = false)
    {
        // Killing the running tweens first lets a new tap reverse an animation midway without two
        // tweens fighting over size or alpha.
        decksContainer.DOKill();
        deckLabel.DOKill();

        // forceClose always takes the collapse branch, even when the panel is already collapsed,
        // and it skips the sound.
        if(isDecksExpanded || forceClose)
        {
            if (forceClose == false)
            {
                AudioController.Instance.ContainerCollapse();
            }

            // Duration grows with the deck count: 10 decks at 0.05 seconds each collapse over 0.5
            // seconds, while 4 decks still take the 0.3 second floor.
            decksContainer.DOSizeDelta(new Vector2(decksContainer.sizeDelta.x, decksContainerMinHeight),
                                      Mathf.Max(0.3f, deckItems.Count * itemTimeToCollapse));

            deckLabel.DOFade(1, 0.3f);

            scrollRect.DOVerticalNormalizedPos(1, 0.3f);

            for(int i = 0; i < deckItems.Count; i++)
            {
                deckItems[i].FadeOut();
            }

            isDecksExpanded = false;
        }
        else
        {
            AudioController.Instance.ContainerExpand();

            //also considering the div that's always there
            var expandedHeight = decksContainerMinHeight + (DeckItemHeight * deckItems.Count) + 10;

            // For example, a minimum of 100, rows 80 tall and 5 decks give 100 + 400 + 10 = 510.
            decksContainer.DOSizeDelta(new Vector2(decksContainer.sizeDelta.x, expandedHeight), 0.3f);

            deckLabel.DOFade(0, 0.3f);

            for(int i = 0; i < deckItems.Count; i++)
            {
                deckItems[i].FadeIn();
            }

            isDecksExpanded = true;
        }
    }

    /// <summary>
    /// Entry point with no parameters that always toggles and never forces a close.
    /// </summary>
    public void ExpandDeck()
    {
        ToggleDeck();
    }

    public void SelectDeck(DeckListItem selectedDeckItem)
    {
        AudioController.Instance.ButtonTap();

        currentDeck = selectedDeckItem.Deck;
        deckLabel.text = currentDeck.Name;

        for (int i = 0; i < deckItems.Count; i++)
        {
            deckItems[i].Select(deckItems[i] == selectedDeckItem);
        }

        // The rule count becomes the deck's card count capped at 40: a 25-card deck gives 25 and a
        // 60-card deck gives 40.
        UpdateRuleCount(Mathf.Min(currentDeck.Cards.Count, DEFAULT_RULE_COUNT));

        // Setting the flag to true makes ToggleDeck take the collapse branch with sound, so the
        // panel closes after the choice.
        isDecksExpanded = true;
        ToggleDeck();
    }

    public void HandleLockedDeckSelected(Deck deck, UnityAction onTap)
    {
        // Formats the deck name into the message and passes onTap on to the messenger.
        messageController.ShowMessage(string.Format(Constants.DECK_NOT_PURCHASED, deck.Name), MessageController.MessageType.Error, 5, onTap);
    }

    #endregion Deck Methods

    #region Rules/Kings Methods

    /// <summary>
    /// Unsubscribes itself so that each picker opening delivers one answer; Convert.ToInt32 throws
    /// FormatException on a non-numeric response.
    /// </summary>
    void RulesPickerResponse(string response)
    {
        nativePicker.OnResponse -= RulesPickerResponse;
        UpdateRuleCount(System.Convert.ToInt32(response));
    }

    public void ChooseRules()
    {
        AudioController.Instance.ButtonTap();
        // Clearing OnResponse first drops any handler left behind by an unanswered kings picker,
        // so only this handler receives the answer.
        nativePicker.OnResponse = null;
        nativePicker.OnResponse += RulesPickerResponse;
        nativePicker.Show(5, 100, ruleCount);
    }

    private void UpdateRuleCount(int rules)
    {
        // Plays the tap sound on every update, including the resets during Load and LoadDecks.
        AudioController.Instance.ButtonTap();

        ruleCount = rules;
        rulesCountLabel.text = ruleCount.ToString();
    }

    void KingsPickerResponse(string response)
    {
        nativePicker.OnResponse -= KingsPickerResponse;
        UpdateKingCount(System.Convert.ToInt32(response));
    }

    public void ChooseKings()
    {
        AudioController.Instance.ButtonTap();
        // Same pattern as ChooseRules, with the king handler replacing whatever was subscribed
        // before.
        nativePicker.OnResponse = null;
        nativePicker.OnResponse += KingsPickerResponse;
        nativePicker.Show(1, 20, kingCount);
    }

    private void UpdateKingCount(int kings)
    {
        AudioController.Instance.ButtonTap();

        kingCount = kings;
        kingsCountLabel.text = kingCount.ToString();
    }

    #endregion Rules/Kings Methods

    #region Players Methods

    /// <param name="noSound">Set to true when you'd like to just set the toggle state but not have sound/animation.</param>
    public void TogglePlayers(bool noSound = false)
    {
        // Reads the toggle rather than a parameter, so the toggle must already hold the wanted
        // state.
        bool isActive = playerToggle.IsOn;

        playerContainer.DOKill();
        addPlayerButton.DOKill();

        if (isActive == false)
        {
            if(noSound == false)
            {
                AudioController.Instance.ContainerCollapse();
            }
            playerContainer.DOSizeDelta(new Vector2(playerContainer.sizeDelta.x, playerContainerMinHeight), 0.3f);
            for(int i = 0; i < playerItems.Count; i++)
            {
                // The lambda needs its own copy per iteration, because otherwise it would capture
                // the single loop variable and see its final value when the fade completes.
                int savedIndex = i;
                playerItems[i].CanvasGroup.DOKill();
                // Rows are deactivated only after they fade, but their input fields lock at once
                // so they cannot be edited mid-fade.
                playerItems[i].CanvasGroup.DOFade(0, 0.1f).OnComplete(() => playerItems[savedIndex].gameObject.SetActive(false));
                playerItems[i].InputField.interactable = false;
            }

            addPlayerButton.DOFade(0, 0.1f);
            addPlayerButton.interactable = false;
        }
        else
        {
            if(noSound == false)
            {
                AudioController.Instance.ContainerExpand();
            }
            
            //Hack to ensure the extra space is available if 20 players completed
            float totalHeight;
            // Below 20 rows, one extra row of height is reserved for the add button; at 20 or more
            // the button is hidden and that slot is dropped.
            if (playerItems.Count >= 20)
            {
                totalHeight = PlayerItemHeight * playerItems.Count;
            }
            else
            {
                totalHeight = PlayerItemHeight * (playerItems.Count + 1);
            }

            //Player container height is the height of items + title height + some buffer :)
            var expandedHeight = playerContainerMinHeight + totalHeight + 10f;
            // For example, a minimum of 60, rows 100 tall and 3 players give 60 + 400 + 10 = 470;
            // 20 players give 60 + 2000 + 10 = 2070.
            playerContainer.DOSizeDelta(new Vector2(playerContainer.sizeDelta.x, expandedHeight), 0.3f);

            for(int i = 0; i < playerItems.Count; i++)
            {
                playerItems[i].FadeIn();
            }

            // Hiding the add button at 20 rows is what caps the player count, since AddPlayer has
            // no limit of its own.
            if(playerItems.Count >= 20)
            {
                addPlayerButton.DOFade(0, 0.1f).OnComplete(() => addPlayerButton.gameObject.SetActive(false));
            }
            else
            {
                addPlayerButton.gameObject.SetActive(true);
                addPlayerButton.DOFade(1, 0.2f).SetDelay(0.1f);
                addPlayerButton.interactable = true;
            }
        }
    }

    public void AddPlayer()
    {
        AudioController.Instance.ButtonTap();

        // The new row fades in on its own tween, then TogglePlayers grows the panel without sound
        // for the new count.
        var newItem = Instantiate(playerPrefab, playerItemContainer, false).GetComponent<PlayerListItem>();
        newItem.Load(playerItems);
        newItem.CanvasGroup.alpha = 0;
        playerItems.Add(newItem);
        newItem.CanvasGroup.DOFade(1, 0.2f).SetDelay(0.1f);
        TogglePlayers(true);
    }
    public void RemovePlayer(PlayerListItem player)
    {
        AudioController.Instance.ButtonTap();

        // Removing the row from the shared list shrinks the expanded height on the silent relayout
        // that follows.
        playerItems.Remove(player);
        TogglePlayers(true);
    }

    #endregion Players Methods

    #region Keyboard Methods

    /// <summary>
    /// Called from each name field: opening starts the scroll coroutine, and closing just sets the
    /// spacer back to zero.
    /// </summary>
    public void SlideForKeyboard(RectTransform playerItem, bool isKeyboardOpen)
    {
        if (isKeyboardOpen)
        {
            StartCoroutine(CR_MoveScrollRect(playerItem));
        }
        else
        {
            keyboardLayoutElement.preferredHeight = 0;
        }
    }

    IEnumerator CR_MoveScrollRect(RectTransform playerItem)
    {
        // The fixed wait lets the keyboard start opening before its height is sampled.
        yield return new WaitForSeconds(0.33f);

        yield return StartCoroutine(CR_WaitForConstantKeyboardHeight());

        // A fraction of the screen height, scaled below into canvas units.
        float keyboardHeight = Utils.GetKeyboardHeight();

        //Hack to account for differences in screen resolutions.

        if(((float)Screen.width / Screen.height) < 0.5625f)
        {
            // The keyboard height is a fraction of the screen, so it is scaled to canvas units by
            // the reference height. For example, 0.4 × 1920 + 90 = 858.
            keyboardHeight = keyboardHeight * UIManager.Instance.CanvasScaler.referenceResolution.y + 90;
        }
        else
        {
            // The 50 margin applies at an aspect of 9:16 (0.5625) or wider; narrower screens such
            // as 1080 by 2340 (about 0.46) take the 90 branch.
            keyboardHeight = keyboardHeight * UIManager.Instance.CanvasScaler.referenceResolution.y + 50;
        }

        // The taller spacer lengthens the scroll content so the field can scroll above the
        // keyboard.
        keyboardLayoutElement.preferredHeight = keyboardHeight;

        //Wait for the layout element to adjust & the world corners to update
        yield return new WaitForEndOfFrame();

        bool isOverlapping = false;
        // Steps the scroll down by 0.05 each frame until the field's world rect clears the
        // keyboard rect; isOverlapping records whether any step happened.
        while (Utils.RectOverlaps(playerItem, keyboardRectTransform))
        {
            isOverlapping = true;
            scrollRect.verticalNormalizedPosition -= 0.05f;
            yield return new WaitForEndOfFrame();
        }

        if (isOverlapping)
        {
            // After any stepping, an extra 0.1 tween leaves a margin above the keyboard.
            scrollRect.DOVerticalNormalizedPos(scrollRect.verticalNormalizedPosition - 0.1f, 0.05f);
        }
    }

    //If this isn't done, keyboard will repeatedly update heights as it's opened.
    IEnumerator CR_WaitForConstantKeyboardHeight()
    {
        // Samples every 0.1 seconds and returns once two successive readings match exactly.
        float prevKeyboardHeight = Utils.GetKeyboardHeight();

        yield return new WaitForSeconds(0.1f);
        while (prevKeyboardHeight != Utils.GetKeyboardHeight())
        {
            prevKeyboardHeight = Utils.GetKeyboardHeight();
            yield return new WaitForSeconds(0.1f);
        }
    }

    #endregion Keyboard Methods

    #region Misc Methods

    public void SetCanvasInteractable(bool isActive)
    {
        // Only toggles interactivity; alpha and raycast blocking stay as they are.
        canvasGroup.interactable = isActive;
    }
    #endregion Misc Methods

}
