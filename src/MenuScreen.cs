/*
 * Main menu screen. Shaking the device or calling FakeShake opens a random card over the menu, and
 * a further shake swaps it for another. isShowingCard tracks whether a card is up, and
 * isRefreshingCard makes Update ignore shakes during a swap. Closing the card by tap or on the
 * container's hide-complete event runs HideCard, which clears the flag and the animator's
 * CardIsOpen bool. The buttons open other screens through UIManager.
 */
using System.Collections;
using MivoNor.UI;
using MivoNor.Utils;
using UnityEngine;

public class MenuScreen : UIScreen
{
    [SerializeField] private string alertTitle = "Warning";
    [SerializeField, TextArea(2, 4)] private string alertMessage = "Please drink responsibly. By continuing, you agree that you are responsible for any consequences that may result from the use of BralaLor.";

    [Header("Settings")]
    [SerializeField] private float shakeDetectionThreshold;

    [Header("References")]
    [SerializeField] private CardContainer cardContainer;
    [SerializeField] private CardUI card;

    private float sqrShakeDetectionThreshold;
    private bool isShowingCard;
    private bool isRefreshingCard;

    protected override void Awake()
    {
        base.Awake();

        // These are app-wide settings: single touch only, and the screen never dims while the app
        // runs.
        Input.multiTouchEnabled = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        isShowingCard = false;
        isRefreshingCard = false;
        cardContainer.gameObject.SetActive(false);

        // Checked for null before use, because this screen can be enabled before the manager is
        // available.
        if (GameManager.Instance != null)
        {
            GameManager.Instance.IsInGame = false;
        }
    }

    protected IEnumerator Start()
    {
        // Waits one frame before driving the animator.
        yield return null;

        animator.SetBool("IsFirstLoad", false);
        animator.SetTrigger("ReadyTrig");
    }

    void Update()
    {
        if (!isRefreshingCard)
        {
            // Compares squared values so no square root is needed; a threshold of 2 is stored as
            // 4.
            if (Input.acceleration.sqrMagnitude >= sqrShakeDetectionThreshold)
            {
                if (!isShowingCard)
                {
                    isShowingCard = true;
                    OpenRandomCard();
                }
                else
                {
                    // A shake swaps the card only once animator layer 1 is in the card-open state,
                    // which ignores shakes while the card is still opening.
                    if (animator.GetCurrentAnimatorStateInfo(1).IsName("MenuScreen_CardOpen"))
                        RefreshCard();
                }
            }
        }
    }

    protected void OnApplicationFocus(bool focus)
    {
        if (gameObject.activeSelf && !focus)
        {
            if (isShowingCard)
            {
                HideCard();
                cardContainer.SetCardActive(false);
            }
        }
    }

    public void FakeShake()
    {
        if (!isShowingCard)
        {
            isShowingCard = true;
            OpenRandomCard();
        }
        else
        {
            // Unlike Update, this swaps the card without checking the animator state or the
            // refresh flag.
            RefreshCard();
        }
    }

    protected override void Init()
    {
        base.Init();

        // Squared once here, for the comparison in Update.
        sqrShakeDetectionThreshold = Mathf.Pow(shakeDetectionThreshold, 2);
    }


    public void WinkSound()
    {

    }

    public void OpenAbout()
    {
        AudioController.Instance.ButtonTap();

        UIManager.Instance.AboutScreen.OpenSelf();
    }

    public void OpenMyDecks()
    {
        AudioController.Instance.ButtonTap();

        UIManager.Instance.MyDecksScreen.OpenToStandard();
    }

    public void OpenHowToPlay()
    {
        AudioController.Instance.ButtonTap();

        UIManager.Instance.HowToPlayScreen.OpenSelf();
    }

    public void OpenExtras()
    {
        AudioController.Instance.ButtonTap();

        UIManager.Instance.ExtrasScreen.OpenSelf();
    }

    public void OpenCreateGame()
    {
        UIManager.Instance.CreateGameScreen.Load(null);
    }

    private void RefreshCard()
    {
        isRefreshingCard = true;
        // Unsubscribed so the swap's hide does not clear isShowingCard or close the menu
        // animation; the callback opens the next card instead.
        cardContainer.OnHideComplete -= HideCard;

        // OnRefreshingCardHidden opens the new card.
        cardContainer.SetCardActive(false, OnRefreshingCardHidden);
    }

    private void OnRefreshingCardHidden()
    {
        // Subscribed before opening, so the refresh flag clears only after the new card has fully
        // shown.
        cardContainer.OnShowComplete += SetCardRefreshed;
        OpenRandomCard();
    }

    private void SetCardRefreshed()
    {
        cardContainer.OnShowComplete -= SetCardRefreshed;
        isRefreshingCard = false;
    }

    public void OpenRandomCard()
    {
        AudioController.Instance.CardReveal();

        isShowingCard = true;
        animator.SetBool("CardIsOpen", true);
        card.Populate(CardManager.Instance.GetRandomCard(), OnCardTapped);
        cardContainer.SetCardActive(true);


        // Each open adds HideCard, and both HideCard and RefreshCard remove it, keeping at most
        // one subscription.
        cardContainer.OnHideComplete += HideCard;
    }

    private void OnCardTapped(Card card)
    {
        AudioController.Instance.CardDismiss();

        // HideCard runs first and removes itself from the hide event, so it does not run again
        // when the container finishes hiding.
        HideCard();
        cardContainer.SetCardActive(false);
    }

    public void CardContainerTapped()
    {
        OnCardTapped(null);
    }

    private void HideCard()
    {
        isShowingCard = false;
        animator.SetBool("CardIsOpen", false);
        cardContainer.OnHideComplete -= HideCard;
    }
}
