/*
 * Runs one round of the card game. Load resets the counters and history, builds a deck from the
 * current rules and hands it to the card spawner. ShowCard fills the shared card view and
 * subscribes to the container's show and hide events. Pressing the card hides the container, whose
 * hide-complete event runs OnCardHidden; that calls HideCard to count kings and advance the turn,
 * then adds the card to history or plays the kings-left animation. IsShowingCard blocks new cards
 * until that chain finishes. The player list lives in GameManager.Instance.CurrentRules and is
 * tracked by _playerIndex.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MivoNor.UI;
using MivoNor.Utils;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class InGameScreen : UIScreen
{
    private AndroidBackButtonHelper _backButtonHelper;

    [SerializeField] private AnimationCurve curve;

    [Header("References")]
    [SerializeField] private Animator cupAnimator;
    [SerializeField] private TextMeshProUGUI playerTurnLabel;
    [SerializeField] private TextMeshProUGUI cardsRemainingLabel;

    [SerializeField] private RectTransform historyContainer;
    [SerializeField] private ScrollRect historyScrollRect;
    [SerializeField] private RectTransform historyScrollRectTransform;
    [SerializeField] private CanvasGroup historyScrollCanvasGroup;
    [SerializeField] private Transform historyItemContainer;
    [SerializeField] private TextMeshProUGUI historyKingsRemainingLabel;
    [SerializeField] private RectTransform historyKingsRemainingRect;
    [SerializeField] private LayoutElement historyLayoutElement;
    [SerializeField] private GameObject historyItemPrefab;

    [SerializeField] private CardUI card;
    [SerializeField] private CardContainer cardContainer;

    [Header("Settings")]
    [SerializeField] private string firstPlayerString = "{0} to start!";
    [SerializeField] private string playerTurnString = "It's {0}'s turn!";
    [SerializeField] private float cupFillDuration = 1f;

    private int _cardsRemaining;
    private int _kingsShown;
    private int _playerIndex;

    private bool _isHistoryCardShowing;
    private bool _shouldAnimateCards = true;

    public bool IsShowingCard { get; private set; }

    private RectTransform _historyRect;

    protected override void Awake()
    {
        base.Awake();

        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -200f);

        _historyRect = historyLayoutElement.GetComponent<RectTransform>();
        _backButtonHelper = GetComponent<AndroidBackButtonHelper>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        _backButtonHelper.enabled = true;

        GameManager.Instance.IsInGame = true;

        // Sizes the history content to at least the current viewport width each time the screen is
        // enabled.
        historyLayoutElement.minWidth = ((RectTransform)historyScrollRect.transform).rect.width;
    }

    protected void OnDisable()
    {
        GameManager.Instance.IsInGame = false;
    }

    private void OnApplicationFocus(bool focus)
    {
        // OnCardHidden stays subscribed until the shown card has been handled; a king's kings-left
        // animation keeps IsShowingCard true after that, with no card left to hide.
        if (gameObject.activeSelf && !focus && IsShowingCard && cardContainer.OnHideComplete != null)
        {
            // Hides the card without waiting for the dismiss animation and runs the hide handler
            // directly, so the turn still advances as if the card had been dismissed.
            cardContainer.SetCardActive(false);
            OnCardHidden();
        }
    }

    public void Load()
    {
        IsShowingCard = true;
        // Every rule card and every king counts toward the total, so 48 rules and 4 kings give 52.
        _cardsRemaining = GameManager.Instance.CurrentRules.RuleCount + GameManager.Instance.CurrentRules.KingCount;
        UpdateCardsRemaining();
        GameManager.Instance.IsFirstTurn = true;

        if (GameManager.Instance.CurrentRules.IsUsingPlayers)
        {
            // Random.Range with ints excludes the upper bound, so the index falls in [0, Count).
            _playerIndex = Random.Range(0, GameManager.Instance.CurrentRules.PlayerList.Count);
            playerTurnLabel.text = string.Format(firstPlayerString, GameManager.Instance.CurrentRules.PlayerList[_playerIndex]);
        }
        else playerTurnLabel.text = "";

        _kingsShown = 0;

        _shouldAnimateCards = true;

        foreach (Transform item in historyItemContainer)
            Destroy(item.gameObject);

        OpenSelf();

        AudioController.Instance.VesselSlide();
        // Forces the history strip into its hidden position at the start of a round.
        ToggleHistory(true);

        SpawnCards();
    }

	public void ContinueGame()
	{
		OpenSelf();

		SelectNextPlayer();
		IsShowingCard = false;
	}

	public void OpenGameSettings()
    {
		if(GameManager.Instance.CurrentRules.IsUsingPlayers && GameManager.Instance.CurrentRules.PlayerList.Count > 0)
		{
			// Passes the live round state to the modal; the turn label is sent only when players
			// are in use.
			UIManager.Instance.GameSettingsModal.Load(_cardsRemaining, _kingsShown,
			_playerIndex, playerTurnLabel.text);
		}
		else UIManager.Instance.GameSettingsModal.Load(_cardsRemaining, _kingsShown,
			_playerIndex, "");

		_backButtonHelper.enabled = false;

		// OnGameSettingsClosed removes this handler, so each opening adds exactly one
		// subscription.
		UIManager.Instance.GameSettingsModal.OnHide += OnGameSettingsClosed;
    }

    private void OnGameSettingsClosed()
    {
        _backButtonHelper.enabled = true;

        UIManager.Instance.GameSettingsModal.OnHide -= OnGameSettingsClosed;
    }
    
    public void ReloadPlayers(List<string> newPlayerList)
    {
        // Keeps the current player's name so the turn stays with them if they survive the edit. If
        // they were removed, the index is kept; it wraps to 0 only when it falls off the end. For
        // example, index 4 with a new list of 3 gives 0.
        var prevCurPlayerName = GameManager.Instance.CurrentRules.PlayerList[_playerIndex];

        GameManager.Instance.CurrentRules.PlayerList = newPlayerList;

        if (GameManager.Instance.CurrentRules.PlayerList.Contains(prevCurPlayerName))
            _playerIndex = GameManager.Instance.CurrentRules.PlayerList.IndexOf(prevCurPlayerName);
        else if (GameManager.Instance.CurrentRules.PlayerList.Count <= _playerIndex)
            _playerIndex = 0;

        playerTurnLabel.text = string.Format(playerTurnString, GameManager.Instance.CurrentRules.PlayerList[_playerIndex]);
    }

    private void SpawnCards()
    {
        var ruleDeck = GameManager.Instance.CurrentRules.Deck.Cards;
        var fullDeck = new List<Card>();

        var timesDeckLooped = 0;

        // Integer division counts the whole copies of the rule deck that fit. With RuleCount 30
        // and 12 deck cards, two copies (24 cards) are added here and 6 more are picked below.
        for (var i = 0; i < (GameManager.Instance.CurrentRules.RuleCount / ruleDeck.Count); i++)
        {
            fullDeck.AddRange(GameManager.Instance.CurrentRules.Deck.Cards);
            timesDeckLooped++;
        }

        // With fewer rules than deck cards, the deck is shuffled and cut to RuleCount, so no card
        // repeats.
        if (timesDeckLooped == 0)
        {
            fullDeck.AddRange(GameManager.Instance.CurrentRules.Deck.Cards);
            fullDeck.Shuffle();
            fullDeck = fullDeck.Take(GameManager.Instance.CurrentRules.RuleCount).ToList();
        }
        else
        {
            // The remainder is drawn at random with replacement, so these extra cards can repeat.
            for (var i = 0; i < (GameManager.Instance.CurrentRules.RuleCount - (ruleDeck.Count * timesDeckLooped)); i++)
            {
                fullDeck.Add(ruleDeck[Random.Range(0, ruleDeck.Count)]);
            }
        }

        // An orthographic camera's size is half its view height, so this passes the full visible
        // height in world units.
        CardSpawner.Instance.SpawnCards(fullDeck, GameManager.Instance.CurrentRules.KingCount, Camera.main.orthographicSize * 2f);

        IsShowingCard = false;
        _isHistoryCardShowing = false;
    }

    private void AnimateInCards()
    {
        // Cards animate in only once per Load; Load sets the flag again.
        if (_shouldAnimateCards)
        {
            CardSpawner.Instance.AnimateInCards();
            _shouldAnimateCards = false;
        }
    }

    public void ShowCard(Card cardToShow, bool isHistory = false)
    {
        AudioController.Instance.CardReveal();

        // Any show request made while a card or its follow-up animation is active is dropped.
        if (!IsShowingCard)
        {
            IsShowingCard = true;
            card.Populate(cardToShow, OnCardPressed);
            cardContainer.SetCardActive(true);
            // Both handlers remove themselves when they run, so each shown card adds one of each.
            cardContainer.OnShowComplete += OnCardShown;
            cardContainer.OnHideComplete += OnCardHidden;
            _isHistoryCardShowing = isHistory;
            // A reverse card flips turn order when it is first drawn, not when it is viewed again
            // from history.
            if (card.CardInfo == CardManager.Instance.ReverseCard && !isHistory &&
                GameManager.Instance.CurrentRules.IsUsingPlayers) ReversePlayerList();

            // The back button stays off while a card is up; HideCard turns it back on.
            _backButtonHelper.enabled = false;
        }
    }

    private void OnCardShown()
    {
        cardContainer.OnShowComplete -= OnCardShown;
        if (card.CardInfo == CardManager.Instance.KingCard)
            HapticManager.Instance.Trigger(HapticType.ImpactHeavy);
    }

    private void OnCardPressed(Card card) => OnCardContainerPressed();

    public void OnCardContainerPressed()
    {
        AudioController.Instance.CardDismiss();
        cardContainer.SetCardActive(false);
    }

    private void OnCardHidden()
    {
        HideCard();
        // HideCard reads card.CardInfo and _isHistoryCardShowing, so it must run before the
        // branches below.
        cardContainer.OnHideComplete -= OnCardHidden;

        if (!_isHistoryCardShowing)
        {
            // For a king, IsShowingCard stays true until ShowKingsRemaining finishes its
            // animation. Other cards go straight into history and release the gate.
            if (card.CardInfo == CardManager.Instance.KingCard)
                ShowKingsRemaining();
            else
            {
                ShowInHistory();
                IsShowingCard = false;
            }
        }
        else IsShowingCard = false;
    }

    public void HideCard()
    {
        _backButtonHelper.enabled = true;

        // A card viewed again from history does not count as a draw: no king is added and the turn
        // does not change.
        if (!_isHistoryCardShowing)
        {
            if (card.CardInfo == CardManager.Instance.KingCard)
            {
                // The counter goes up before the coroutine starts, because CR_FillCup computes its
                // range from the new value.
                _kingsShown++;
                StartCoroutine(CR_FillCup());
            }

            NextTurn();
        }
    }

    private IEnumerator CR_FillCup()
    {
        // With KingCount 4 and the second king found, the fill goes from 0.25 to 0.5.
        var startValue = (float)(_kingsShown - 1) / GameManager.Instance.CurrentRules.KingCount;
        var endValue = (float)_kingsShown / GameManager.Instance.CurrentRules.KingCount;

        cupAnimator.SetTrigger("TrigKingFound");

        AudioController.Instance.CupFill();

        // The curve is sampled at elapsed seconds, so its time axis is read in seconds up to
        // cupFillDuration.
        for (var t = 0f; t < cupFillDuration; t += Time.deltaTime)
        {
            cupAnimator.SetFloat("FloatCompletionLevel", Mathf.Lerp(startValue, endValue, curve.Evaluate(t)));

            yield return new WaitForEndOfFrame();
        }
    }

    private void NextTurn()
    {
        // Decremented once for every card drawn from the deck.
        _cardsRemaining--;
        UpdateCardsRemaining();

        if (GameManager.Instance.IsFirstTurn)
            GameManager.Instance.IsFirstTurn = false;

        // On the last king this path adds the card to history itself. ShowKingsRemaining, with
        // zero kings left, only releases IsShowingCard and does not add it. It returns before
        // advancing the player; ContinueGame does that step.
        if (_kingsShown == GameManager.Instance.CurrentRules.KingCount && !GameManager.Instance.AllKingsShown)
        {
            ShowInHistory();

            if (GameManager.Instance.CurrentRules.IsUsingPlayers)
                UIManager.Instance.FinalKingScreen.Load(_cardsRemaining, GameManager.Instance.CurrentRules.PlayerList[_playerIndex]);
            else
                UIManager.Instance.FinalKingScreen.Load(_cardsRemaining, "");

            return;
        }

        // When the deck is empty, the final screen opens and the turn is not advanced.
        if (_cardsRemaining == 0)
        {
            UIManager.Instance.FinalCardScreen.OpenSelf();
            return;
        }

        SelectNextPlayer();
    }

    private void SelectNextPlayer()
    {
        if (GameManager.Instance.CurrentRules.IsUsingPlayers)
        {
            // Wraps after the last player: with 4 players, index 3 becomes 0.
            _playerIndex = _playerIndex + 1 < GameManager.Instance.CurrentRules.PlayerList.Count ? _playerIndex + 1 : 0;

            playerTurnLabel.text = string.Format(playerTurnString, GameManager.Instance.CurrentRules.PlayerList[_playerIndex]);
        }
    }

    private void ReversePlayerList()
    {
        var length = GameManager.Instance.CurrentRules.PlayerList.Count;
        var list = new List<string>(GameManager.Instance.CurrentRules.PlayerList);

        for (var i = 0; i < length; i++)
        {
            // Element i moves to length - 1 - i, so [A,B,C,D] becomes [D,C,B,A].
            list[length - 1 - i] = GameManager.Instance.CurrentRules.PlayerList[i];
        }

        // The current player keeps the turn at their new position; B at index 1 moves to index 2.
        // With duplicate names, IndexOf picks the first match.
        if (list.Contains(GameManager.Instance.CurrentRules.PlayerList[_playerIndex]))
            _playerIndex = list.IndexOf(GameManager.Instance.CurrentRules.PlayerList[_playerIndex]);

        GameManager.Instance.CurrentRules.PlayerList = list;
    }

    public void UpdateCardsRemaining() => cardsRemainingLabel.text = _cardsRemaining.ToString();

    public void ToggleHistory(bool forceClose = false)
    {
        // The strip opens only when history has items and closing is not forced. A position of 75
        // shows it and -75 hides it, following the ShowHistory setting. A normalized position of 1
        // scrolls to the newest, right-hand end.
        if (historyScrollRect.content.childCount > 0 && !forceClose)
        {
            historyContainer.DOAnchorPosY(GameManager.Instance.ShowHistory ? 75f : -75f, .2f);
            historyScrollRect.horizontalNormalizedPosition = 1f;
        }
        else historyContainer.DOAnchorPosY(-75f, .2f);
    }

    public void ShowKingsRemaining()
    {
        var kingsRemaining = GameManager.Instance.CurrentRules.KingCount - _kingsShown;

        // Stops any sequence still running from an earlier king, so a new one restarts cleanly
        // instead of stacking with it.
        historyKingsRemainingRect.DOKill();
        historyKingsRemainingLabel.DOKill();
        historyScrollRectTransform.DOKill();
        historyScrollCanvasGroup.DOKill();

        historyContainer.DOAnchorPosY(GameManager.Instance.ShowHistory ? 75f : -75f, .2f);

        if (kingsRemaining > 0)
        {
            historyKingsRemainingLabel.text = kingsRemaining == 1 ? "1 king left" : $"{kingsRemaining} kings left";

            // The label fades in over 0.5s, holds for 1s, then fades out. The kings-left rect
            // rises to 0 and drops back to -150 after the same hold. The history strip fades and
            // slides out while this happens.
            historyKingsRemainingLabel.DOFade(1f, .5f).OnComplete(() => historyKingsRemainingLabel.DOFade(0f, .2f).SetDelay(1f));
            historyKingsRemainingRect.DOAnchorPosY(0f, .5f).OnComplete(() => historyKingsRemainingRect.DOAnchorPosY(-150f, .5f).SetDelay(1f));
            historyScrollCanvasGroup.DOFade(0f, .2f).OnComplete(() => historyScrollCanvasGroup.DOFade(1f, .5f).SetDelay(1f));
            historyScrollRectTransform.DOAnchorPosY(-150f, .5f).OnComplete(() =>
            {
                // The king is added to history while the strip is out of view. The gate is
                // released only when the strip returns, about 2s after the start (0.5 + 1 + 0.5).
                ShowInHistory();
                historyScrollRectTransform.DOAnchorPosY(0f, .5f).SetDelay(1f).OnComplete(() => IsShowingCard = false);
            });
        }
        else IsShowingCard = false;
    }

    public void ShowInHistory()
    {
        var newHistoryItem = Instantiate(historyItemPrefab, historyItemContainer).GetComponent<HistoryListItem>();

        newHistoryItem.Load(card.CardInfo);

        // Rebuilds the history layout every frame until the item reports it has loaded, so the
        // scroll content width keeps up with its size.
        StartCoroutine(CR_SetLayoutDirty(newHistoryItem));

        if (GameManager.Instance.ShowHistory)
        {
            ToggleHistory();

            // Scrolls to the right end, where the new item was added.
            historyScrollRect.DOHorizontalNormalizedPos(1, 0.1f);
        }
    }

    private IEnumerator CR_SetLayoutDirty(HistoryListItem historyListItem)
    {
        while (!historyListItem.IsLoaded)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_historyRect);
            yield return null;
        }
    }
}
