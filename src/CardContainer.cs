/*
 * Slides a card panel up from below the screen and back down, and can fade a background behind it.
 * The panel holds either one interactable card or a scrollable strip of cards. In strip mode a
 * fixed ring of CardUI views is reused: PopulateList fills them around the current card, and
 * Next/PrevCardClicked refill only the view furthest from the new position before scrolling, so
 * the strip never runs out. Two indices wrap independently: currentCardIndex into cardList and
 * currentUICardIndex into the ring. Hiding happens through a flick or SetCardActive(false), and
 * both end by raising OnHideComplete.
 */
using System;
using System.Collections.Generic;
using MivoNor.Utils;
using DG.Tweening;
using MagneticScrollView;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.UI;

public class CardContainer : MonoBehaviour
{
	#region Variables

	/// <summary>
	/// Anchored Y positions for the shown and hidden panel; the X always follows this object's own
	/// anchored X.
	/// </summary>
	[Header("Tween Settings")]
	[SerializeField]
	private float tweenOnPosition = 175.0f;

	[SerializeField]
	private float tweenOffPosition = -250.0f;

	[SerializeField]
	private float tweenTime = 0.25f;

	[SerializeField, Slider(0f, 1f), ShowIf("FadeBackground")]
	private float bgMaxAlpha = 0.66f;

	[SerializeField]
	private bool fadeBackground;

	[SerializeField]
	private bool scrollableList;

	[Header("References")]
	[SerializeField, HideIf("ScrollableList")]
	private CardUIInteractable cardUI;

	[SerializeField, ShowIf("ScrollableList")]
	private List<CardUI> cardUIList;

	[SerializeField, ShowIf("ScrollableList")]
	private List<ScrollOrFlick> cardScrollOrFlick;

	[SerializeField, ShowIf("ScrollableList")]
	private MagneticScrollRect magneticScrollRect;

	[SerializeField, ShowIf("FadeBackground")]
	private Image background;

	public Action OnShowComplete;
	public Action OnHideComplete;

	private RectTransform cardUIRect;

	private RectTransform rectTransform;

	private List<Card> cardList;

	/// <summary>
	/// currentCardIndex is the cardList index of the centred card; currentUICardIndex is the
	/// cardUIList view that shows it.
	/// </summary>
	private int currentCardIndex;
	private int currentUICardIndex;

	/// <summary>
	/// Number of ring views filled forward from the current card, rounded up; the rest are filled
	/// backwards.
	/// </summary>
	private int halfCards;

	private bool canInteract;

	#endregion

	#region Accessors

	public float TweenTime => tweenTime;

	public CardUIInteractable CardUIInteractable => cardUI;

	/// <summary>
	/// Only meaningful in strip mode after PopulateList has filled cardUIList.
	/// </summary>
	public Card CardToAdd { get { return cardUIList[currentUICardIndex].CardInfo; } }

	#endregion

	protected void Start()
	{
		if (!scrollableList)
		{
			cardUI.OnFlicked += OnCardFlicked;
		}
		else
		{
			for (int i = 0; i < cardScrollOrFlick.Count; i++)
			{
				cardScrollOrFlick[i].OnFlicked += OnCardFlicked;
			}
		}
	}

	/// <summary>
	/// Moves the flicked card straight to the hidden position without a tween and clears its
	/// rotation, so the next show starts upright from below.
	/// </summary>
	private void OnCardFlicked()
	{
		// Snap card back to default position
		if (!scrollableList)
		{
			cardUIRect.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, tweenOffPosition);
			cardUI.transform.eulerAngles = Vector3.zero;
		}
		else
		{
			UIManager.Instance.DeckBuildingScreen.SnapToCurrentCard();
			for (int i = 0; i < cardScrollOrFlick.Count; i++)
			{
				cardScrollOrFlick[i].transform.eulerAngles = Vector3.zero;
			}
		}

		FadeBg(false);

		OnHideComplete?.Invoke();
	}

	/// <summary>
	/// Caches the rects lazily. In strip mode the moving rect is the scroll rect itself, and every
	/// view's rotation is reset. The rect always ends at the hidden position, so the show tween
	/// starts from below.
	/// </summary>
	private void Setup()
	{
		if (rectTransform == null)
		{
			rectTransform = GetComponent<RectTransform>();
		}

		// Make sure we are setup
		if (scrollableList)
		{
			if (cardUIRect == null)
			{
				cardUIRect = magneticScrollRect.GetComponent<RectTransform>();
			}

			for (int i = 0; i < cardScrollOrFlick.Count; i++)
			{
				cardScrollOrFlick[i].transform.eulerAngles = Vector3.zero;
			}
		}
		else
		{
			if (cardUIRect == null)
			{
				cardUIRect = cardUI.GetComponent<RectTransform>();
			}

			cardUI.transform.eulerAngles = Vector3.zero;
		}

		// Setup position
		cardUIRect.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x, tweenOffPosition);
	}

	public void SetCardActive(bool isActive, Action onComplete = null)
	{
		// Stops any running show or hide tween, so its OnComplete cannot fire later and undo this
		// call.
		cardUIRect.DOKill();

		if (cardUI != null)
		{
			// Input stays off for the whole tween and is re-enabled only when the show tween
			// completes.
			cardUI.CanInteract = false;
		}

		if (isActive)
		{
			Setup();

			FadeBg(true);

			cardUIRect.DOAnchorPos(new Vector2(rectTransform.anchoredPosition.x, tweenOnPosition), tweenTime).OnComplete(() =>
			{
				if (cardUI != null)
				{
					cardUI.CanInteract = true;
				}
				ShowComplete();
			}).Play();
		}
		else
		{
			// Without a fade, the object stays active here and is deactivated by HideComplete once
			// the slide-down has finished.
			if (fadeBackground)
			{
				FadeBg(false);
			}

			// Make sure our list knows where we stopped
			if (scrollableList)
			{
				UIManager.Instance.DeckBuildingScreen.SnapToCurrentCard();
			}

			if (cardUIRect != null)
			{
				cardUIRect.DOAnchorPos(new Vector2(rectTransform.anchoredPosition.x, tweenOffPosition), tweenTime).OnComplete(HideComplete).Play();
			}
		}

		// Runs at once, not when the tween ends; use OnShowComplete or OnHideComplete to wait for
		// the tween.
		if (onComplete != null)
		{
			onComplete();
		}
	}

	/// <summary>
	/// Fade-in activates the object first so the fade can be seen; fade-out deactivates it only
	/// after the 0.2 s fade. Without fading, the object is simply switched on or off.
	/// </summary>
	public void FadeBg(bool fadeIn)
	{
		background.DOKill();

		if (fadeBackground)
		{
			if (fadeIn)
			{
				gameObject.SetActive(true);
				background.DOFade(bgMaxAlpha, 0.2f);
			}
			else
			{
				background.DOFade(0.0f, 0.2f).OnComplete(() =>
				{
					gameObject.SetActive(false);
				});
			}
		}
		else
		{
			gameObject.SetActive(fadeIn);
		}
	}

	private void ShowComplete()
	{
		if (!scrollableList)
		{
			cardUI.SetReady();
		}
		else
		{
			for (int i = 0; i < cardScrollOrFlick.Count; i++)
			{
				cardScrollOrFlick[i].SetReady();
			}
		}


		OnShowComplete?.Invoke();
	}

	private void HideComplete()
	{
		FadeBg(false);

		OnHideComplete?.Invoke();
	}

	// Populate our list of card
	public void PopulateList(List<Card> cards, Card currentCard)
	{
		// The ring index is reset to 0 to match the scroll being back at element 0.
		magneticScrollRect.ArrangeElements(true);

		// Make sure deck is set to positon 0
		if (magneticScrollRect.CurrentSelectedIndex != 0)
		{
			magneticScrollRect.ResetScroll();
		}

		currentUICardIndex = 0;

		// Get our cards and put the current card we are viewing in the middle
		cardList = cards;
		// If currentCard is not in cards, IndexOf gives -1 and view 0 shows the last card through
		// the wrapping in GetCardFromCurrent.
		currentCardIndex = cards.IndexOf(currentCard);

		// Example: 5 views and 10 cards with current index 0 give halfCards 3. Views 0, 1 and 2
		// get cards 0, 1 and 2, and views 4 and 3 get cards 9 and 8.
		halfCards = Mathf.CeilToInt(cardUIList.Count / 2f);
		int offSetNumber = 0;

		// We grab the first half of our cards forward from the current card and the rest backwards
		for (int i = 0; i < halfCards; i++)
		{
			cardUIList[i].Populate(GetCardFromCurrent(offSetNumber));
			offSetNumber++;
		}

		offSetNumber = -1;
		for (int i = cardUIList.Count - 1; i > halfCards - 1; i--)
		{
			cardUIList[i].Populate(GetCardFromCurrent(offSetNumber));
			offSetNumber--;
		}
	}

	/// <summary>
	/// Loops over cardUIList.Count but indexes cardScrollOrFlick, so the two lists need matching
	/// lengths.
	/// </summary>
	public void OnFlickSubscribe(bool isSubscribing, Action onFlick)
	{
		if (isSubscribing)
		{
			for (int i = 0; i < cardUIList.Count; i++)
			{
				cardScrollOrFlick[i].OnFlickBegin += onFlick;
			}
		}
		else
		{
			for (int i = 0; i < cardUIList.Count; i++)
			{
				cardScrollOrFlick[i].OnFlickBegin -= onFlick;
			}
		}
	}

	public bool IsInteracting()
	{
		for (int i = 0; i < cardScrollOrFlick.Count; i++)
		{
			if (cardScrollOrFlick[i].IsMoving)
			{
				return true;
			}
		}

		return false;
	}

	public void NextCardClicked()
	{
		// Ignored while the scroll or any card is still moving, which keeps both indices in step
		// with the visible position.
		if (magneticScrollRect.IsScrolling || IsInteracting()) { return; }

		// We simply swap the next card with the furthest card away from our index, which we change depending on direction
		int differenceFromFurthest = halfCards - 1;

		currentUICardIndex++;
		if (currentUICardIndex > cardUIList.Count - 1){ currentUICardIndex = 0; }

		// Set our old card that wont on screen to be the next card on screen
		int cardIndexToSwap = currentUICardIndex + differenceFromFurthest;
		if (cardIndexToSwap >= cardUIList.Count) { cardIndexToSwap -= cardUIList.Count; }

		// This runs before currentCardIndex moves, so offset halfCards is the new current plus
		// halfCards-1. With 5 views and 10 cards at card 0, the ring moves to view 1, view 3
		// (formerly card 8) gets card 3, and the current card becomes 1.
		cardUIList[cardIndexToSwap].Populate(GetCardFromCurrent(halfCards));

		// Finally, update our current card index
		currentCardIndex++;
		if (currentCardIndex >= cardList.Count) { currentCardIndex = 0; }

		magneticScrollRect.ScrollForward();
	}

	public void PrevCardClicked()
	{
		if (magneticScrollRect.IsScrolling || IsInteracting()) { return; }

		int differenceFromFurthest = halfCards - 1;

		currentUICardIndex--;
		if (currentUICardIndex < 0) { currentUICardIndex = cardUIList.Count - 1; }

		int cardIndexToSwap = currentUICardIndex - differenceFromFurthest;
		if (cardIndexToSwap < 0) { cardIndexToSwap += cardUIList.Count; }

		// Mirror of NextCardClicked. With 5 views at card 0, the ring moves to view 4, view 2 gets
		// card 7 (offset -3), and the current card becomes 9, so view 2 sits two behind it.
		cardUIList[cardIndexToSwap].Populate(GetCardFromCurrent(-halfCards));

		currentCardIndex--;
		if (currentCardIndex < 0) { currentCardIndex = cardList.Count - 1; }

		magneticScrollRect.ScrollBack();
	}

	/// <summary>
	/// Wraps by as many list lengths as the offset needs, so short lists repeat cards across the
	/// views.
	/// </summary>
	private Card GetCardFromCurrent(int differenceFromCurrent)
	{
		// Example: with 2 cards, current index 1 and offset +3, the value 4 drops to 2 and then to
		// 0.
		int cardNumberToWatch = currentCardIndex + differenceFromCurrent;

		while (cardNumberToWatch >= cardList.Count)
		{
			cardNumberToWatch -= cardList.Count;
		}
		while (cardNumberToWatch < 0)
		{
			cardNumberToWatch += cardList.Count;
		}

		return cardList[cardNumberToWatch];
	}

	/// <summary>
	/// Condition methods read by the NaughtyAttributes ShowIf/HideIf attributes above.
	/// </summary>
	private bool FadeBackground()
	{
		return fadeBackground;
	}

	private bool ScrollableList()
	{
		return scrollableList;
	}
}
