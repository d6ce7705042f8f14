/*
 * Drives a card that can be pulled vertically and flicked off screen, or scrolled sideways through
 * a MagneticScrollRect. The direction at drag start sets isDragging, and the drag and end handlers
 * then either move the card themselves or forward the event to the scroll. While the card is
 * dragged, flying or returning, Update tilts it by its horizontal offset and records its recent
 * per-frame movement. OnEndDrag averages that movement to choose between a flick and a return.
 * SetReady must set StartPosition first, because both the flick test and the return target use it.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MagneticScrollView;
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollOrFlick : MonoBehaviour, IBeginDragHandler, IEventSystemHandler, IDragHandler, IEndDragHandler
{
    #region --- Constants ---
    /// <summary>
    /// Number of per-frame movement samples kept for the release speed average.
    /// </summary>
    private const int velListSize = 5;
    #endregion --- Constants ---

    #region --- Serialized Variables ---
    [Header("References")]
    [SerializeField] private MagneticScrollRect magneticScroll = null;
    [SerializeField] private RectTransform rectTransform = null;

    [Header("Interaction Settings")]
    [SerializeField] private float autoFlickDistance = 0.3f;
    [SerializeField] private float autoFlickSpeed = 20f;
    #endregion --- Serialized Variables ---

    #region --- Member Variables ---
    private Vector2 lastCardPosition = Vector2.zero;
    private Vector2 dragOffset = Vector2.zero;
    private bool isTweening = false;
    private bool isDragging = false;
    private bool isFlicking = false;
    private List<Vector2> velList = new List<Vector2>();
    /// <summary>
    /// Tween of the current flick or return, kept so that a new grab can stop it.
    /// </summary>
    private Tween activeTween = null;
    #endregion --- Member Variables ---

    #region --- Delegates ---
    #endregion --- Delegates ---

    #region --- Members ---
    public Action OnFlickBegin { get; set; }
    public Action OnFlicked { get; set; }
    public Vector3 StartPosition { get; set; }
    public bool IsMoving { get { return isDragging || isTweening || isFlicking; } }
    #endregion --- Members ---

    #region --- Events ---
    #endregion --- Events ---

    #region --- Protected Methods ---
    protected void Update()
    {
        if (isDragging || isFlicking || isTweening)
        {
            // Rotate Card
            var _rotation = rectTransform.anchoredPosition.x / (rectTransform.rect.width / 2) * 45f;
            // The tilt scales with anchored x against half the width, reaching 45 degrees at the
            // edge. Example: a width of 400 and an x of 100 give 22.5, so the card turns to -22.5
            // on z.
            transform.eulerAngles = new Vector3(0, 0, -_rotation);

            // Save Velocity
            velList.Add(rectTransform.anchoredPosition - lastCardPosition);
            // Keeps only the five newest deltas, dropping the oldest first.
            if (velList.Count > velListSize)
                velList.RemoveAt(0);

            lastCardPosition = rectTransform.anchoredPosition;
        }
    }
    #endregion --- Protected Methods ---

    #region --- Public Methods ---
    public void SetReady()
    {
        transform.eulerAngles = Vector3.zero;
        // The start height is always 0; the current x and z are kept.
        StartPosition = new Vector3(transform.position.x, 0f, transform.position.z);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        Vector2 _dragDirection = (eventData.position - eventData.pressPosition).normalized;
        Vector3 _screenPointVector3 = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
        Vector2 _screenPoint = new Vector2(_screenPointVector3.x, _screenPointVector3.y);
        // Vertical Drag
        if (Mathf.Abs(_dragDirection.y) > 0.5f && Mathf.Abs(_dragDirection.x) < 0.5f)
        {
            // Start Dragging
            isDragging = true;
            // This offset keeps the grab point under the pointer as OnDrag moves the card; OnDrag
            // leaves z unchanged.
            dragOffset = new Vector2(transform.position.x, transform.position.y) - _screenPoint;
            // Grabbing the card while it is returning or flying stops that tween so the drag takes
            // over; its OnComplete is skipped, so its flag is cleared here.
            if (activeTween != null)
                activeTween.Kill();
            isTweening = isFlicking = false;
        }
        // Horizontal Drag
        else
        {
            isDragging = false;
            // The event goes to the scroll and to its swipe detector, and SendMessage also reaches
            // any OnBeginDrag method on the scroll's object.
            magneticScroll.OnBeginDrag(eventData);
            magneticScroll.SwipeDetect.OnBeginDrag(eventData);
            magneticScroll.SendMessage("OnBeginDrag", eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        Vector3 _screenPointVector3 = Camera.main.ScreenToWorldPoint(new Vector3(eventData.position.x, eventData.position.y, 0f));
        Vector2 _screenPoint = new Vector2(_screenPointVector3.x, _screenPointVector3.y);
        if (isDragging)
        {
            transform.position = new Vector3(_screenPoint.x + dragOffset.x, _screenPoint.y + dragOffset.y, transform.position.z);
        }
        else
        {
            magneticScroll.OnDrag(eventData);
            magneticScroll.SendMessage("OnDrag", eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (isDragging)
        {
            isDragging = false;

            // Calculate Average Velocity
            Vector2 _avgVel = Vector2.zero;
            for (int i = 0; i < velList.Count; ++i)
            {
                _avgVel += velList[i];
            }
            // The result is in anchored units per frame, averaged over up to five frames.
            _avgVel /= velList.Count;

            // Automatically flick
            if (Vector3.Distance(transform.position, StartPosition) / Camera.main.orthographicSize > autoFlickDistance ||
                _avgVel.magnitude > autoFlickSpeed)
            {
                // This branch runs when the card moved more than autoFlickDistance times the
                // camera's orthographic size away from StartPosition, or when the average speed
                // passed autoFlickSpeed. Example: with a size of 5, a 2-unit move gives 0.4, which
                // is above 0.3.
                isFlicking = true;
                OnFlickBegin?.Invoke();
                AudioController.Instance.CardDismiss();

                // The target lies along the drag direction, three orthographic sizes from the
                // start and past the two-size view height; a size of 5 puts it 15 units out.
                Vector3 _targetPosition = StartPosition + (transform.position - StartPosition).normalized * Camera.main.orthographicSize * 2f * 1.5f;
                activeTween = transform.DOMove(_targetPosition, 0.4f).OnComplete(OnFlickComplete);
            }
            // Return to start
            else
            {
                isTweening = true;
                // A short 0.1 second return; OnReturnToStartPos clears isTweening when it ends.
                activeTween = transform.DOMove(StartPosition, 0.1f).OnComplete(OnReturnToStartPos).Play();
            }
        }
        else
        {
            magneticScroll.OnEndDrag(eventData);
            magneticScroll.SwipeDetect.OnEndDrag(eventData);
            magneticScroll.SendMessage("OnEndDrag", eventData);
        }
    }
    #endregion --- Public Methods ---

    #region --- Private Methods ---
    private void OnReturnToStartPos()
    {
        isTweening = false;
    }

    private void OnFlickComplete()
    {
        isFlicking = false;
        // OnFlicked fires only after the 0.4 second flight completes, while OnFlickBegin already
        // fired at release.
        OnFlicked?.Invoke();
    }
    #endregion --- Private Methods ---

    #region --- Co-Routine ---
    #endregion --- Co-Routine ---
}
