/*
 * Shows one tile in the in-game history. Load collapses the tile to zero size, swaps in the card's
 * icon, then tweens the tile to cellSize over 0.2 seconds and sets IsLoaded when done.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class HistoryListItem : MonoBehaviour
{
    [Header("References")]
    [SerializeField] Image image;
    [SerializeField] RectTransform rectTransform;

    [Header("Settings")]
    [SerializeField] Vector2 cellSize = new Vector2(55, 55);

    public bool IsLoaded { get; private set; }
    private Card card;

    public void Load(Card newCard)
    {
        IsLoaded = false;
        rectTransform.sizeDelta = Vector2.zero;

        card = newCard;
        image.sprite = card.GetHistoryIcon();
        rectTransform.DOSizeDelta(cellSize, 0.2f)
                     .OnComplete(() => IsLoaded = true);
    }

    public void ShowCardAgain()
    {
        UIManager.Instance.InGameScreen.ShowCard(card, true);
    }
}
