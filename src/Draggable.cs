/*
 * Lets a deck-building card be dragged vertically as a floating copy, or passes horizontal drags
 * on to the scroll view that holds it. The direction at drag start picks the mode and stores it in
 * the card's IsDragging, and OnDrag and OnEndDrag follow that same choice. A vertical drag spawns
 * a copy through the deck-building screen and moves it with the pointer. On release the card is
 * added to the deck when ParentToReturnTo is set, and the copy shrinks and is destroyed.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using MagneticScrollView;
using UnityEngine.UI;

public class Draggable : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
    #region --- Serialized Variables ---
    [SerializeField] private DeckBuildingCard deckBuilding = null;
    #endregion --- Serialized Variables ---

    #region --- Member Variables ---
    private Vector3 dragOffset = Vector3.zero;
    private GameObject currentScroll = null;
    private GameObject cardCopy = null;
    #endregion --- Member Variables ---

    #region --- Properties ---
    public Transform ParentToReturnTo { get; set; }
    public Transform PlaceholderParent { get; set; }
    #endregion --- Properties ---

    #region --- Public Methods ---
    public void OnBeginDrag(PointerEventData eventData)
    {
        // Clears a target left from an earlier drag, so a card outside the deck is added on
        // release only when ParentToReturnTo has been set again.
        if (!deckBuilding.IsInDeck)
            ParentToReturnTo = null;

        // The normalized pointer movement picks the mode: a move within about 30 degrees of
        // vertical counts as vertical. Example: a move of (1, 2) normalizes to (0.45, 0.89) and is
        // vertical, while (1, 1) gives (0.71, 0.71) and is horizontal.
        Vector2 dragDirection = (eventData.position - eventData.pressPosition).normalized;
        Vector3 screenPoint = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y));
        // Vertical Drag
        if (Mathf.Abs(dragDirection.y) > 0.5f && Mathf.Abs(dragDirection.x) < 0.5f)
        {
            // Start Dragging
            deckBuilding.IsDragging = true;
            deckBuilding.CardUI.IsDraggingInDeckBuild = true;

            cardCopy = UIManager.Instance.DeckBuildingScreen.CreateDraggableCard(deckBuilding.CardUI.CardInfo);
            cardCopy.transform.position = deckBuilding.transform.position;

            // This offset from pointer to card keeps the grab point under the pointer as OnDrag
            // moves the copy.
            dragOffset = deckBuilding.transform.position - screenPoint;
            cardCopy.transform.DOScale(1.2f, 0.1f);

            // For a card that is in the deck, this takes one copy out of it.
            deckBuilding.OnPressed();

            // Lets raycasts pass through the copy to whatever lies under the pointer while it is
            // dragged.
            cardCopy.AddComponent<CanvasGroup>().blocksRaycasts = false;

            deckBuilding.Button.interactable = false;
        }
        // Horizontal Drag
        else
        {
            deckBuilding.IsDragging = false;
            // The scroll object is looked up once and cached: a ScrollRect for deck cards and the
            // MagneticScrollRect otherwise.
            if (currentScroll == null)
                currentScroll = deckBuilding.IsInDeck ? GetComponentInParent<ScrollRect>().gameObject :
                                GetComponentInParent<MagneticScrollRect>().gameObject;

            if (currentScroll != null)
            {
                currentScroll.SendMessage("OnBeginDrag", eventData);
                // Card buttons stay disabled for the length of the scroll and are turned back on
                // in OnEndDrag.
                UIManager.Instance.DeckBuildingScreen.ToggleCardButtonEnabled(false);
            }
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector3 screenPoint = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y));

        if (deckBuilding.IsDragging)
        {
            cardCopy.transform.position = screenPoint + dragOffset;
        }
        else
        {
            if (currentScroll != null)
                currentScroll.SendMessage("OnDrag", eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (deckBuilding.IsDragging)
        {
            deckBuilding.CardUI.IsDraggingInDeckBuild = false;
            deckBuilding.IsDragging = false;
            if (ParentToReturnTo != null)
            {
                UIManager.Instance.DeckBuildingScreen.AddCardToDeck(deckBuilding.CardUI.CardInfo, ParentToReturnTo);
            }

            // Anim; the callback keeps this drag's copy, as a new drag replaces cardCopy
            GameObject droppedCopy = cardCopy;
            cardCopy.transform.DOScale(0f, 0.1f).OnComplete(() =>
            {
                AudioController.Instance.CardDismiss();
                Destroy(droppedCopy.gameObject);
            });

            deckBuilding.Button.interactable = true;
        }
        else
        {
            if (currentScroll != null)
            {
                currentScroll.SendMessage("OnEndDrag", eventData);
                // Buttons come back only if the card scroll is not still coasting on inertia;
                // otherwise they stay disabled here.
                if (!UIManager.Instance.DeckBuildingScreen.CardScroll.IsCurrentlyUsingInertia)
                    UIManager.Instance.DeckBuildingScreen.ToggleCardButtonEnabled(true);
            }
        }
    }
    #endregion --- Public Methods ---
}
