/*
 * Drives the settings modal shown during a game. Load refreshes it from GameManager state (kings
 * drawn, cards left, game duration, saved toggles), rebuilds the king row and the editable player
 * list, then opens the modal silently. The player list lives in playerItems, which AddPlayer,
 * RemovePlayer and ToggleShowPlayers keep in step with the items on screen. ToggleShowPlayers
 * sizes the collapsible container from that count and uses isPlayerContainerTweening to refuse
 * toggles while the dropdown arrow rotates. Editing a player item calls SlideForKeyboard, which
 * pads the layout by the keyboard height and scrolls until the item clears it, and ReturnToGame
 * validates the names, pushes them to the in-game screen and sets IsInGame back to true after Load
 * cleared it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MivoNor.UI;
using MivoNor.Utils;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening.Plugins.Options;
using TMPro;

public class GameSettingsModal : UIModal
{
	[Header("Settings")]
	[SerializeField] private Color usedKing;
    /// <summary>
    /// {0} is filled with one player name picked in LoadPlayerInfo.
    /// </summary>
    [SerializeField] string lastKingString = "It's looking a lot like {0} will draw the last king.";

    [Space]
    [SerializeField] float playerContainerMinHeight = 40f;

	[Header("References")]
	[SerializeField] ScrollRect contentScroll;
	[SerializeField] RectTransform keyboardRectTransform;
	[SerializeField] LayoutElement keyboardLayoutElement;

	[Space]
	[SerializeField] TextMeshProUGUI cardsRemainingLabel;
	[SerializeField] TextMeshProUGUI playerTurnLabel;

	[Space]
	[SerializeField] GameObject kingPrefab;
	[SerializeField] ScrollRect kingScroll;

	[Space]
	[SerializeField] TextMeshProUGUI gameDurationLabel;
	[SerializeField] TextMeshProUGUI cardsRemainingSettingsLabel;
	[SerializeField] TextMeshProUGUI lastKingLabel;
	[SerializeField] CustomSlider showHistorySlider;
	[SerializeField] CustomSlider sfxSlider;

	[SerializeField] RectTransform playerContainer;
	[SerializeField] RectTransform playerDropdownButton;
	[SerializeField] RectTransform playerItemContainer;
	[SerializeField] GameObject playerItemPrefab;
	[SerializeField] CanvasGroup addPlayerButton;

	[Space]
	[SerializeField] GameObject exitGameContainer;

	[SerializeField] MessageController messageController;

	/// <summary>
	/// Tracks the player items built by this modal, in display order; ReturnToGame and
	/// ArePlayersValid read names only from this list, so an item that is removed must leave it.
	/// </summary>
	private List<PlayerListItem> playerItems = new List<PlayerListItem>();

	/// <summary>
	/// Row height read once from the prefab's sizeDelta on the first Load.
	/// </summary>
	public float PlayerItemHeight { get; private set; }

	private bool isPlayerContainerTweening = false;
	/// <summary>
	/// True while the list is expanded; decides whether a plain toggle opens or closes it.
	/// </summary>
	private bool isShowingPlayers = false;

	private int currentPlayerIndex;
	private int cardsRemaining;

	private bool isFirstLoad = true;

	protected override void Awake()
	{
		base.Awake();
        // Set the z so that it doesn't jump down behind
        transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, -200);
	}

	/// <summary>
	/// playerIndex and cardsLeft are cached before LoadPlayerInfo runs because its last-king guess
	/// reads them.
	/// </summary>
	public void Load(int cardsLeft, int kingsShown, int playerIndex, string currentPlayerString = "")
	{
        // Should only happen once
        if (isFirstLoad)
        {
            isFirstLoad = false;
            GetItemHeights();
        }

        contentScroll.verticalNormalizedPosition = 1f; // Reset scroll position in case it closed while scrolling
        keyboardLayoutElement.preferredHeight = 0f; // Reset keyboard adjustment if it was left open

        currentPlayerIndex = playerIndex;
        cardsRemaining = cardsLeft;
        isPlayerContainerTweening = false; // HACK: In case tween closed while animating -- don't want to reset moved pos if this wasn't moved
        ToggleExitGameContainer(false);

        LoadKings(GameManager.Instance.CurrentRules.KingCount, kingsShown);
		LoadPlayerInfo();

		playerDropdownButton.rotation = Quaternion.identity;

		playerTurnLabel.text = currentPlayerString;
		SetPlayerLabelAlpha(1f);

		cardsRemainingLabel.text = cardsLeft.ToString();
		cardsRemainingSettingsLabel.text = cardsLeft.ToString();

		// Marks the game as paused while the modal is up; ReturnToGame sets it back to true.
		GameManager.Instance.IsInGame = false;

		var ts = System.TimeSpan.FromSeconds(GameManager.Instance.GameDuration);
		// Shows hours only when there are any: 3900 seconds gives "1h 5m", 300 seconds gives "5m".
		gameDurationLabel.text = ts.Hours > 0 ? ts.ToString(@"%h'h '" + @"%m'm'") : ts.ToString(@"%m'm'");

		// Sliders are set after opening without notifying listeners, so they move to the saved
		// values without firing their toggle handlers.
		OpenSelf(isSilent: true);

		showHistorySlider.SetState(GameManager.Instance.ShowHistory, notifyListeners: false);
		sfxSlider.SetState(GameManager.Instance.PlaySFX, notifyListeners: false);
	}

    private void GetItemHeights()
    {
        PlayerItemHeight = (playerItemPrefab.transform as RectTransform).sizeDelta.y;
    }

    private void LoadKings(int totalKings, int kingsShown)
	{
		foreach (Transform child in kingScroll.content)
		{
			Destroy(child.gameObject);
		}

		// Counts down so the tinted kings come last: with 4 kings and 1 shown, i runs 4, 3, 2, 1
		// and only the fourth king instantiated gets usedKing.
		for (var i = totalKings; i > 0; i--)
		{
			var king = Instantiate(kingPrefab, kingScroll.content, worldPositionStays: false);

			if (i <= kingsShown)
            {
				king.GetComponent<Image>().color = usedKing;
			}
        }

		// Scrolling is enabled only when more than four kings are listed.
		kingScroll.enabled = totalKings > 4;
		kingScroll.horizontalNormalizedPosition = 0;

		// The last-king hint shows only in player games, after the first turn and while some king
		// is still undrawn; LoadPlayerInfo fills its text under the same conditions.
		lastKingLabel.gameObject.SetActive(!GameManager.Instance.AllKingsShown && GameManager.Instance.CurrentRules.IsUsingPlayers && !GameManager.Instance.IsFirstTurn);
	}

	private void LoadPlayerInfo()
	{
		// The list is emptied together with the child objects, then rebuilt from rules.PlayerList.
		playerItems.Clear();

		foreach (Transform child in playerItemContainer)
        {
			Destroy(child.gameObject);
        }

		var rules = GameManager.Instance.CurrentRules;

		playerTurnLabel.gameObject.SetActive(rules.IsUsingPlayers);
		playerContainer.gameObject.SetActive(rules.IsUsingPlayers);
		if (rules.IsUsingPlayers)
        {
            for (var i = 0; i < rules.PlayerList.Count; i++)
			{
				AddPlayer(rules.PlayerList[i], expand: false);
            }
            // Rows are built with expand false, then the list collapses once; forceClose skips the
            // arrow rotation, so isPlayerContainerTweening stays false and the arrow reset later
            // in Load holds.
            ToggleShowPlayers(forceClose: true, noSound: true); // noSound because of showing the first loading container
            
			if (!GameManager.Instance.AllKingsShown && !GameManager.Instance.IsFirstTurn)
            {
                if (cardsRemaining >= rules.PlayerList.Count) // Every player may still draw, so pick from all of them
                {
					lastKingLabel.text = string.Format(lastKingString, rules.PlayerList[Random.Range(0, rules.PlayerList.Count)]);
				}
                else
				{
					// Only the next cardsRemaining players can still draw, starting at the current
					// one; Random.Range excludes its upper bound and the index wraps once. With 4
					// players, currentPlayerIndex 3 and 2 cards left, the range is 3 to 4 and 4
					// wraps to 0.
					var nextIndex = Random.Range(currentPlayerIndex, currentPlayerIndex + cardsRemaining);
					if (nextIndex > rules.PlayerList.Count - 1)
                    {
						nextIndex -= rules.PlayerList.Count;
                    }
					lastKingLabel.text = string.Format(lastKingString, rules.PlayerList[nextIndex]);
                }
            }
        }
        else
        {
            contentScroll.verticalNormalizedPosition = 1f; // Reset position in case it was scrolled prior
            contentScroll.enabled = false;
		}
	}

    /// <summary>
    /// Both labels fade over 0.1 s; adding or removing a player hides them, and Load shows them
    /// again.
    /// </summary>
    private void SetPlayerLabelAlpha(float alpha)
    {
        lastKingLabel.DOFade(alpha, 0.1f);
        playerTurnLabel.DOFade(alpha, 0.1f);
    }

	/// <summary>
	/// A blank name means a new empty row, and Load receives playerItems before this item is added
	/// to it; a given name is written directly.
	/// </summary>
	private void AddPlayer(string name = "", bool expand = true)
	{
		AudioController.Instance.ButtonTap();

        var player = Instantiate(playerItemPrefab, playerItemContainer, worldPositionStays: false).GetComponent<PlayerListItem>();
		if (string.IsNullOrWhiteSpace(name))
		{
			player.Load(playerItems);
		}
		else
        {
			player.PlayerName = name;
        }

		// Each new row starts invisible and fades in after a 0.1 s delay.
		player.CanvasGroup.alpha = 0f;

		playerItems.Add(player);

		player.CanvasGroup.DOFade(1f, 0.2f).SetDelay(0.1f);

		// Forces the container open so it grows to fit the new row; Load passes false and
		// collapses the list once after all rows are built.
		if (expand)
        {
			ToggleShowPlayers(forceClose: false, forceOpen: true, noSound: true);
		}

		messageController.Dismiss();
	}

    /// <summary>
    /// Only drops the item from playerItems; reopening with forceOpen recomputes the container
    /// height from the smaller count.
    /// </summary>
    public void RemovePlayer(PlayerListItem player)
    {
        AudioController.Instance.ButtonTap();
        playerItems.Remove(player);
        ToggleShowPlayers(forceClose: false, forceOpen: true, noSound: true);

        SetPlayerLabelAlpha(0f);
	}

    private void ToggleShowPlayers(bool forceClose = false, bool forceOpen = false, bool noSound = false)
	{
		// Ignores toggles while the arrow rotation runs; the flag is set where that tween starts
		// and cleared in its OnComplete.
		if (isPlayerContainerTweening)
        {
			return;
		}

		// Kills any running size tween without completing it, so the new tween starts from the
		// current size.
		playerContainer.DOKill(complete: false);

		// forceOpen wins over both forceClose and the current state; otherwise a forced close or
		// an already open list closes.
		if ((forceClose || isShowingPlayers) && !forceOpen)
		{
			// Animate shut
			if (!noSound)
            {
				AudioController.Instance.ContainerCollapse();
            }

			playerContainer.DOSizeDelta(new Vector2(playerContainer.sizeDelta.x, playerContainerMinHeight), 0.3f);

			for (var i = 0; i < playerItems.Count; i++)
			{
				playerItems[i].FadeOut();
			}

            // A forced close leaves the arrow alone; a user close rotates it back 180 degrees only
            // when it is not already at identity.
            if (!forceClose)
            {
				playerDropdownButton.DOKill(complete: false);
				if (playerDropdownButton.rotation != Quaternion.identity)
				{
					playerDropdownButton.DOLocalRotate(new Vector3(0, 0, 180), 0.3f, RotateMode.LocalAxisAdd).OnComplete(() =>
					{
						isPlayerContainerTweening = false;
					});
					isPlayerContainerTweening = true;
				}
            }

			addPlayerButton.DOKill(complete: false);
			addPlayerButton.DOFade(0f, 0.1f);

			isShowingPlayers = false;
		}
		else
		{
            // Animate open
            if (!noSound)
            {
				AudioController.Instance.ContainerExpand();
            }

			// Below 20 players one extra row is reserved for the add button, which is hidden at 20
			// or more. With 60-unit rows, a 40 minimum and 3 players: 40 + 60 × 4 = 280; with 20
			// players: 40 + 60 × 20 = 1240.
			var playerListHeight = playerItems.Count >= 20 ? (PlayerItemHeight * playerItems.Count) : (PlayerItemHeight * (playerItems.Count + 1));
			var desiredHeight = playerContainerMinHeight + playerListHeight;

			playerContainer.DOSizeDelta(new Vector2(playerContainer.sizeDelta.x, desiredHeight), 0.3f);

			for (var i = 0; i < playerItems.Count; i++)
			{
				playerItems[i].FadeIn();
			}

			// A forceOpen expansion (from add or remove) neither turns the arrow nor locks further
			// toggles.
			if (!forceOpen)
			{
				playerDropdownButton.DOKill(complete: false);
				playerDropdownButton.DOLocalRotate(new Vector3(0, 0, -180), 0.3f, RotateMode.LocalAxisAdd).OnComplete(() =>
				{
					isPlayerContainerTweening = false;
				});
				isPlayerContainerTweening = true;
			}

			addPlayerButton.DOKill(complete: false);
			if (playerItems.Count >= 20)
			{
				// At 20 or more players the add button fades out and is then deactivated.
				addPlayerButton.DOFade(0, 0.1f).onStepComplete += () =>
				{
					addPlayerButton.gameObject.SetActive(false);
				};
			}
			else
			{
				addPlayerButton.gameObject.SetActive(true);
				addPlayerButton.DOFade(1f, 0.2f).SetDelay(0.1f);
			}

			isShowingPlayers = true;
		}

        // HACK: Need to manually set to top position
        if (!isShowingPlayers)
        {
			contentScroll.verticalNormalizedPosition = 1f;
        }

		// The content scrolls only while the list is expanded.
		contentScroll.enabled = isShowingPlayers;
	}

    /// <summary>
    /// Checks run in order and stop at the first failure, each showing its own error for 5 seconds.
    /// Distinct uses ordinal string equality, so "Sam" and "sam" both pass, while two blank names
    /// fail as duplicates before the blank-name check is reached.
    /// </summary>
    private bool ArePlayersValid()
    {
        var playerNames = playerItems.Select(i => i.PlayerName).ToList();

        if (playerNames.Count != playerNames.Distinct().Count())
        {
            messageController.ShowMessage(Constants.DUPLICATE_PLAYERS, MessageController.MessageType.Error, 5);
            return false;
        }

        // Fewer than two players is rejected even when the names are unique.
        if (playerItems.Count < 2)
        {
            messageController.ShowMessage(Constants.ENTER_MORE_PLAYERS, MessageController.MessageType.Error, 5);
            return false;
        }

        for (var i = 0; i < playerItems.Count; i++)
        {
            if (string.IsNullOrWhiteSpace(playerItems[i].PlayerName))
            {
                messageController.ShowMessage(Constants.INVALID_PLAYERS, MessageController.MessageType.Error, 5);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Opening the keyboard starts the coroutine that pads and scrolls; closing it zeroes both the
    /// layout padding and the keyboard rect height.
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
			keyboardRectTransform.sizeDelta = new Vector2(keyboardRectTransform.sizeDelta.x, 0);
        }
    }

    private IEnumerator CR_MoveScrollRect(RectTransform playerItem)
    {
		yield return new WaitForSeconds(0.33f); // Delay to let shrinking keyboard animation happen first
		yield return StartCoroutine(CR_WaitForConstantKeyboardHeight()); // wait for keyboard to stop moving

        // The measured value is scaled by the canvas reference height plus padding: 0.4 with a
        // reference height of 1920 gives 768 + 90 = 858 on the first branch.
        var keyboardHeight = Utils.GetKeyboardHeight(); // skip keyboard animation by getting the actual height
        // This branch is taken when width divided by height is below 0.5625; for example, 1080 by
        // 2340 gives about 0.46.
        if ((float)Screen.width / Screen.height < 0.5625f /*16:9 aspect*/)
        {
            // 4:3 or other non-standard ratio
            keyboardHeight = (keyboardHeight * UIManager.Instance.CanvasScaler.referenceResolution.y) + 90f; // 90 adds a bit more extra space to accommodate the fact auto completes moves it up by 28
        }
        else
        {
            // 16:9
            keyboardHeight = (keyboardHeight * UIManager.Instance.CanvasScaler.referenceResolution.y) + 50f; // 50 adds a bit more extra space to accommodate the fact auto completes moves it up by 28
        }

		keyboardLayoutElement.preferredHeight = keyboardHeight;

        // Waits a frame so the layout applies the new preferred height before overlap is tested.
        yield return new WaitForEndOfFrame();

		var isOverlapping = false;

		// Steps the scroll down by 0.05 per frame until the item rect no longer overlaps the
		// keyboard rect; the extra 0.1 tween afterwards leaves a margin.
		while (Utils.RectOverlaps(playerItem, keyboardRectTransform))
        {
            isOverlapping = true;
			contentScroll.verticalNormalizedPosition -= 0.05f;

			yield return new WaitForEndOfFrame();
        }

        if (isOverlapping)
        {
			contentScroll.DOVerticalNormalizedPos(contentScroll.verticalNormalizedPosition - 0.1f, 0.05f);
        }
    }

	/// <summary>
	/// Samples the keyboard height every 0.1 s and ends once two readings in a row match.
	/// </summary>
	private IEnumerator CR_WaitForConstantKeyboardHeight()
	{
		var prevKeyboardHeight = Utils.GetKeyboardHeight();
		yield return new WaitForSeconds(0.1f);

		while (prevKeyboardHeight != Utils.GetKeyboardHeight())
		{
			prevKeyboardHeight = Utils.GetKeyboardHeight();
			yield return new WaitForSeconds(0.1f);
		}
	}

	/// <summary>
	/// Handler for the history slider: the stored setting follows the slider's new state before the
	/// in-game screen is toggled.
	/// </summary>
	public void ToggleHistory()
	{
		AudioController.Instance.ButtonToggle(showHistorySlider.IsOn);

		GameManager.Instance.ShowHistory = showHistorySlider.IsOn;
		UIManager.Instance.InGameScreen.ToggleHistory(forceClose: false);
	}

	public void ToggleSFX()
	{
		GameManager.Instance.PlaySFX = sfxSlider.IsOn;
		AudioController.Instance.ButtonToggle(sfxSlider.IsOn);
	}

	/// <summary>
	/// In player games the modal closes only when the names pass ArePlayersValid, and on failure it
	/// stays open with the error showing. Games without players close straight away.
	/// </summary>
	public void ReturnToGame()
	{
        messageController.Dismiss();

        if (GameManager.Instance.CurrentRules.IsUsingPlayers)
        {
            if (ArePlayersValid())
            {
				AudioController.Instance.ButtonTap();

				// Names are sent in list order, so the in-game screen receives the edited roster.
				var playerNames = playerItems.Select(i => i.PlayerName).ToList();
				UIManager.Instance.InGameScreen.ReloadPlayers(playerNames);

				GameManager.Instance.IsInGame = true;

				CloseSelf();
			}
        }
        else
        {
			AudioController.Instance.ButtonTap();
			GameManager.Instance.IsInGame = true;
			CloseSelf();
        }
	}

	public void ToggleExitGameContainer(bool on)
	{
		AudioController.Instance.ButtonTap();
		exitGameContainer.SetActive(on);
	}

	public void ExitGame()
	{
		AudioController.Instance.ButtonTap();
		UIManager.Instance.MenuScreen.OpenSelf();
		CardSpawner.Instance.ClearCards();
	}

	/// <summary>
	/// UI entry point: adds an empty row, expands the list and hides the turn and last-king labels.
	/// </summary>
	public void AddPlayer()
	{
		AddPlayer(expand: true);
		SetPlayerLabelAlpha(0f);
	}

	/// <summary>
	/// UI entry point for the dropdown button; with no force flags it flips the current state and
	/// plays sounds.
	/// </summary>
	public void ToggleShowPlayers()
	{
		ToggleShowPlayers(forceClose: false, forceOpen: false);
    }
}
