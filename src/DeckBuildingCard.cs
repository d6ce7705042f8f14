/*
 * Shows one card entry in the deck builder with a badge for stacked copies, and removes the entry
 * with a shrink animation. IncreaseCounter and DecreaseCounter keep Count and the "xN" badge in
 * step, and the badge is shown only from two copies up. OnPressed takes one copy out of a card
 * that is in the deck and hands removal or recount to the deck-building screen. Destroy detaches
 * the entry at once but waits until any drag on it ends before destroying its object.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeckBuildingCard : MonoBehaviour
{
    #region --- Constants ---
    #endregion --- Constants ---

    #region --- Enums ---
    #endregion --- Enums ---

    #region --- Serialized Variables ---
    [SerializeField] private Transform countContainer = null;
    [SerializeField] private TextMeshProUGUI countLabel = null;
    [SerializeField] private CardUI cardUI = null;
    [SerializeField] private Button button = null;
    #endregion --- Serialized Variables ---

    #region --- Member Variables ---
    private bool isRemovingByDrag = false;
    #endregion --- Member Variables ---

    #region --- Properties ---
    public CardUI CardUI { get { return cardUI; } }
    public int Count { get; private set; }
    public bool IsInDeck { get; set; }
    public bool IsDragging { get; set; }
    public Button Button { get { return button; } }
    #endregion --- Properties ---

    #region --- Public Methods ---
    public void OnPressed()
    {
        if (IsInDeck)
        {
            // Count is lowered here, so for a deck card the DecreaseCounter call below only
            // updates the scroll entry and the badge. At zero the whole entry is removed instead.
            Count--;
            if (Count == 0)
            {
                UIManager.Instance.DeckBuildingScreen.RemoveCard(this);
            }
            else
            {
                DecreaseCounter();
            }
            UIManager.Instance.DeckBuildingScreen.UpdateCardCount();
        }
    }

    public void IncreaseCounter()
    {
        Count++;
        countLabel.text = string.Format("x{0}", Count);
        // Stops any running scale or shake first so the new tween does not stack on it. Example:
        // going from 1 to 2 copies shows and grows the badge, while a third copy shows x3 and
        // shakes it.
        countContainer.DOKill();
        if (Count == 2)
        {
            countContainer.gameObject.SetActive(true);
            countContainer.DOScale(1f, 0.1f);
        }
        else
        {
            countContainer.DOShakeScale(0.2f, 0.7f, 7, 90f, true);
        }
    }

    public void DecreaseCounter()
    {
        if (IsInDeck)
            UIManager.Instance.DeckBuildingScreen.DecreaseCardScrollCounter(this);
        else
            Count--;

        if (Count == 1)
        {
            // At one copy the badge shrinks away, and HideComplete deactivates it once that tween
            // completes.
            countContainer.DOScale(0f, 0.1f).OnComplete(HideComplete).Play();
        }
        else if (Count > 1)
        {
            countLabel.text = string.Format("x{0}", Count);
            countContainer.DOShakeScale(0.1f, 0.7f, 7, 90f, true);
        }
    }
    #endregion --- Public Methods ---

    #region --- Protected Methods ---
    #endregion --- Protected Methods ---

    #region --- Private Methods ---
    private void HideComplete()
    {
        countContainer.gameObject.SetActive(false);
    }

    public void Destroy()
    {
        transform.DOScale(0f, 0.1f);
        // Reparenting to the temporary container takes the entry out of its layout at once, and
        // the coroutine then waits for IsDragging to clear before destroying it.
        transform.SetParent(UIManager.Instance.DeckBuildingScreen.TempCardContainer);
        StartCoroutine(CR_Destroy());
    }

    IEnumerator CR_Destroy()
    {
        yield return new WaitWhile(() => IsDragging);
        Destroy(gameObject);
    }
    #endregion --- Private Methods ---
}
