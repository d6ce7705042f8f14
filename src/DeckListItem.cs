using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

/// <summary>
/// List entry for one deck; unlocked decks are selected directly, locked ones route through a
/// purchase flow using a hidden IAP button.
/// </summary>
[RequireComponent(typeof(CanvasGroup)), RequireComponent(typeof(Button))]
public class DeckListItem : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] TMP_FontAsset defaultFont;
    [SerializeField] TMP_FontAsset boldFont;

    [Header("References")]
    [SerializeField] TextMeshProUGUI deckName;
    [SerializeField] IAPButton iapButton; //.::Reference here to get enclosed product ID value::.

    /// <summary>
    /// Lazily cached; RequireComponent guarantees the CanvasGroup exists.
    /// </summary>
    private CanvasGroup _canvasGroup; public CanvasGroup CanvasGroup => _canvasGroup == null ? _canvasGroup = GetComponent<CanvasGroup>() : _canvasGroup;
    private Button _button; public Button Button => _button == null ? _button = GetComponent<Button>() : _button;

    public bool IsUnlocked => Deck.IsUnlocked;
    public Deck Deck { get; private set; }

    protected void OnEnable()
    {
        //.::Hide purchase button immediately::.
        iapButton.gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts fully transparent, so FadeIn must be called to show the item.
    /// </summary>
    public void Init(Deck deck, bool isCurrent)
    {
        CanvasGroup.alpha = 0;

        Deck = deck;
        // Locked decks get a lock sprite appended after the name, e.g. "Party <sprite ...>".
        deckName.text = !deck.IsUnlocked ? string.Format("{0} {1}", deck.Name, Constants.FONT_ICON_LOCK) : deck.Name;
        deckName.font = isCurrent ? boldFont : defaultFont;

        if (!deck.IsUnlocked)
        {
            // Only locked decks need a product ID, since only they can start a purchase.
            iapButton.productId = Deck.iapID;
        }
    }

    public void FadeIn()
    {
        CanvasGroup.DOKill();
        // Killing first stops a pending fade-out from overriding this fade-in.
        CanvasGroup.DOFade(1, 0.2f).SetDelay(0.1f);
        Button.interactable = true;
    }

    public void FadeOut()
    {
        CanvasGroup.DOKill();
        CanvasGroup.DOFade(0, 0.1f);
        Button.interactable = false;
    }

    public void Select(bool isCurrent)
    {
        deckName.font = isCurrent ? boldFont : defaultFont;
    }

    public void SetCurrentItem()
    {
        if (Deck.IsUnlocked)
        {
            UIManager.Instance.CreateGameScreen.SelectDeck(this);
        }
        else
        {
            // OnCommitToPurchase runs only if the screen reports the player agreed to buy.
            UIManager.Instance.CreateGameScreen.HandleLockedDeckSelected(Deck, OnCommitToPurchase);
        }
    }

    public void HandleInitiatePurchase()
    {
        //.::Prevent any more selections::.
        _canvasGroup.interactable = false;

        //.::Lock down the interface and offer feedback::.
        UIManager.Instance.CreateGameScreen.Messenger.ShowMessage(Constants.PURCHASING);
        // Reads the cached field directly, so it relies on CanvasGroup having been read already,
        // as Init does.
        UIManager.Instance.CreateGameScreen.SetCanvasInteractable(false);
    }

    public void HandlePurchaseComplete(Product product)
    {
        //.::Validate the product purchase and enable the buttons again.::.
        if (CodelessIAPHelper.Instance.ValidateReceipt(product))
        {
            // Unlock before Init so the re-init shows the name without the lock and clears the
            // product path.
            CardManager.Instance.UnlockDeck(Deck);
            Init(Deck, false);
            UIManager.Instance.CreateGameScreen.SelectDeck(this);

            UIManager.Instance.CreateGameScreen.Messenger.ShowMessage(Constants.PURCHASE_SUCCESS, MessageController.MessageType.Notification, 3f);
            AudioController.Instance.DeckSuccess();
        }

        //.::Free to use again::.
        UIManager.Instance.CreateGameScreen.SetCanvasInteractable(true);
        _canvasGroup.interactable = true;

        //.::Hide purchase button so it doesn't overlap some other menu down the track.::.
        StartCoroutine(CR_DisableIAPButton());
    }

    public void HandlePurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        if (failureReason == PurchaseFailureReason.DuplicateTransaction)
        {
            // A duplicate transaction means the product is already owned, so it goes through the
            // same receipt check as a success.
            HandlePurchaseComplete(product);
        }
        else
        {
            UIManager.Instance.CreateGameScreen.Messenger.ShowMessage(Constants.PURCHASE_FAILED, MessageController.MessageType.Error, 3f);
        }

        //.::Free to use again::.
        UIManager.Instance.CreateGameScreen.SetCanvasInteractable(true);
        _canvasGroup.interactable = true;

        //.::Hide purchase button so it doesn't overlap some other menu down the track.::.
        StartCoroutine(CR_DisableIAPButton());
    }
    #region Coroutines
    private void OnCommitToPurchase()
    {
        StartCoroutine(CR_InvokePurchase());
    }

    private IEnumerator CR_InvokePurchase()
    {
        //.::Enable button and wait a frame for it to process, then activate the button::.
        iapButton.gameObject.SetActive(true);
        // Waiting a frame lets the newly activated button initialise before its click is invoked.
        yield return null;
        iapButton.GetComponent<Button>().onClick.Invoke();
    }

    /// <summary>
    /// Deferred a frame so the button is not deactivated from inside its own purchase callback.
    /// </summary>
    private IEnumerator CR_DisableIAPButton()
    {
        //.::Hide purchase button so it doesn't overlap some other menu down the track::.
        yield return null;
        iapButton.gameObject.SetActive(false);
    }
    #endregion
}
