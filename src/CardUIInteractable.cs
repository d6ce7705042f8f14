/*
 * Lets a card be dragged by touch and, on release, either flicked away or snapped back to where it
 * started. Start subscribes to the TouchKitManager pan events only when interactable is set.
 * OnDestroy unsubscribes under the same condition. CanInteract gates both handlers at run time.
 * Update tilts the card and records its recent frame movement, and OnPanComplete averages that
 * movement to decide on a flick. SetReady must run first so that StartPosition holds the card's
 * resting world position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoNor.Utils;
using DG.Tweening;
using UnityEngine;

[RequireComponent(typeof(CardUI))]
public class CardUIInteractable : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField]
    private bool interactable;

    [Header("Interaction Settings")]
    [SerializeField]
    private float autoFlickDistance = 0.3f;

    [SerializeField]
    private float autoFlickSpeed = 20f;

    private bool isPanning;

    private bool isFlicking;

    private Vector2 dragOffset;

    private Tween activeTween;

    private Collider2D _collider;

    private RectTransform rectTransform;

    private const int velListSize = 5;

    private List<Vector2> velList = new List<Vector2>();

    private Vector2 lastCardPosition;

    public bool CanInteract { get; set; }

    public bool IsPanning => isPanning;

    public Vector3 StartPosition { get; set; }

    public RectTransform RectTransform => rectTransform;

    public Action OnFlickBegin { get; set; }

    public Action OnFlicked { get; set; }

    protected void Start()
    {
        _collider = GetComponent<Collider2D>();
        rectTransform = GetComponent<RectTransform>();
        if (interactable)
        {
            TouchKitManager.OnPan += OnPan;
            TouchKitManager.OnPanComplete += OnPanComplete;
        }
    }

    protected void OnDestroy()
    {
        if (interactable)
        {
            TouchKitManager.OnPan -= OnPan;
            TouchKitManager.OnPanComplete -= OnPanComplete;
        }
    }

    protected void Update()
    {
        // Tilt is proportional to horizontal offset: an anchored x of half the rect width gives z
        // = 45, so the card turns to -45 degrees.
        float z = rectTransform.anchoredPosition.x / (rectTransform.rect.width / 2f) * 45f;
        transform.eulerAngles = new Vector3(0f, 0f, -z);
        // Stores displacement per frame in anchored units, not per second, keeping only the last
        // five frames.
        velList.Add(rectTransform.anchoredPosition - lastCardPosition);
        if (velList.Count > velListSize)
        {
            velList.RemoveAt(0);
        }
        lastCardPosition = rectTransform.anchoredPosition;
    }

    protected void OnEnable()
    {
        // Clears both flags so a card re-enabled mid-gesture accepts new pans.
        isPanning = false;
        isFlicking = false;
    }

    public void SetReady()
    {
        StartPosition = transform.position;
    }

    private void OnPan(TKPanRecognizer pan)
    {
        if (!CanInteract)
        {
            return;
        }
        Vector3 worldPoint = Camera.main.ScreenToWorldPoint(new Vector3(pan.endPoint.x, pan.endPoint.y, 0f));
        Vector2 touchPoint = new Vector2(worldPoint.x, worldPoint.y);
        // A drag can start only when the touch lands on this card's own collider and no flick is
        // running.
        if (!isPanning && !isFlicking)
        {
            Collider2D[] hits = Physics2D.OverlapPointAll(touchPoint);
            hits = hits.Where(c => c == _collider).ToArray();
            if (hits != null && hits.Length != 0)
            {
                hits.OrderBy(c => c.transform.GetSiblingIndex()).Last();
                // Keeping the grab offset stops the card from jumping to centre on the finger.
                dragOffset = new Vector2(transform.position.x, transform.position.y) - touchPoint;
                isPanning = true;
                // Stops any running snap-back tween so it does not fight the drag.
                activeTween?.Kill();
            }
        }
        if (isPanning)
        {
            transform.position = new Vector3(touchPoint.x + dragOffset.x, touchPoint.y + dragOffset.y, transform.position.z);
        }
    }

    private void OnPanComplete(TKPanRecognizer pan)
    {
        if (!CanInteract)
        {
            return;
        }
        if (IsPanning)
        {
            isPanning = false;
            Vector2 avgVel = Vector2.zero;
            for (int i = 0; i < velList.Count; i++)
            {
                avgVel += velList[i];
            }
            avgVel /= velList.Count;
            // Distance is scaled by orthographicSize. For example, a size of 5 and a distance of 2
            // give 0.4, which is above 0.3, so the card flicks.
            if (Vector3.Distance(transform.position, StartPosition) / Camera.main.orthographicSize > autoFlickDistance || avgVel.magnitude > autoFlickSpeed)
            {
                isFlicking = true;
                OnFlickBegin?.Invoke();
                AudioController.Instance.CardDismiss();
                // Sends the card three orthographic sizes from its start, along the direction it
                // was dragged.
                Vector3 endValue = StartPosition + (transform.position - StartPosition).normalized * Camera.main.orthographicSize * 2f * 1.5f;
                // isFlicking stays true until OnFlickComplete, which blocks new drags during the
                // animation.
                activeTween = transform.DOMove(endValue, 0.4f).OnComplete(OnFlickComplete);
            }
            else
            {
                activeTween = transform.DOMove(StartPosition, 0.1f).Play();
            }
        }
    }

    private void OnFlickComplete()
    {
        isFlicking = false;
        OnFlicked?.Invoke();
    }
}
