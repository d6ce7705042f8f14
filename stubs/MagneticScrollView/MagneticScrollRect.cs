// Stand-in for the MagneticScrollView asset's MagneticScrollRect and SwipeDetection: a horizontal
// snapping scroll over the active children of its viewport, with a selected index. Elements are
// placed by anchoredPosition on one row (the selected one centred); a change settles over a few frames.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MagneticScrollView
{
    public class MagneticScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform viewport;
        /// <summary>Circular wraps past either end (a carousel of views); Linear clamps.</summary>
        public LayoutMode layoutMode = LayoutMode.Linear;
        /// <summary>Gap between elements, added to the first element's width.</summary>
        public float elementSpacing = 0f;
        /// <summary>Seconds a change takes to settle.</summary>
        public float snapDuration = 0.1f;
        public SelectionChangeEvent onSelectionChange = new SelectionChangeEvent();

        private readonly List<RectTransform> elements = new List<RectTransform>();
        private bool collected, dragging, settling, inertia;
        private int selected;
        private float pos, from, to, settleTime, dragStartPos;
        private Vector2 dragStart;
        private SwipeDetection swipeDetect;

        public int CurrentSelectedIndex => selected;
        public bool IsScrolling => dragging || settling;
        public bool IsCurrentlyUsingInertia => settling && inertia;
        public SwipeDetection SwipeDetect =>
            swipeDetect ? swipeDetect : (swipeDetect = GetComponent<SwipeDetection>() ?? gameObject.AddComponent<SwipeDetection>());

        private bool Circular => layoutMode == LayoutMode.Circular;

        protected void Awake()
        {
            _ = SwipeDetect;
            RecalculateElements();
        }

        protected void OnDisable()
        {
            dragging = false;
            if (settling) { settling = false; ArrangeElements(true); }
        }

        protected void Update()
        {
            if (elements.Exists(e => e == null)) RecalculateElements();
            if (!settling) return;
            settleTime += Time.deltaTime;
            float t = snapDuration > 0 ? Mathf.Clamp01(settleTime / snapDuration) : 1f;
            pos = from + (to - from) * t;
            if (t >= 1f) { settling = false; pos = selected; }
            ArrangeElements(false);
        }

        /// <summary>Re-collects the viewport's active children (in sibling order) and places them.</summary>
        public void RecalculateElements()
        {
            if (viewport == null) viewport = transform as RectTransform;
            elements.Clear();
            foreach (Transform child in viewport)
                if (child != null && child.gameObject.activeSelf && child is RectTransform rt) elements.Add(rt);
            collected = true;
            selected = elements.Count == 0 ? 0 : Mathf.Clamp(selected, 0, elements.Count - 1);
            ArrangeElements(true);
        }

        /// <summary>Places the elements; with <paramref name="instant"/> any settle ends on the selected one.</summary>
        public void ArrangeElements(bool instant)
        {
            if (!collected) { RecalculateElements(); return; }
            if (instant) { settling = false; pos = selected; }
            int n = elements.Count;
            if (n == 0) return;
            float step = Step();
            for (int i = 0; i < n; i++)
            {
                if (elements[i] == null) continue;
                float d = i - pos;
                if (Circular) { d = Mathf.Repeat(d + n / 2f, n) - n / 2f; }
                elements[i].anchoredPosition = new Vector2(d * step, 0);
            }
        }

        /// <summary>Back to the first element, at once.</summary>
        public void ResetScroll() => Select(0, false, false);
        public void SnapTo(int index) => Select(index, false, false);
        public void ScrollForward() => Select(selected + 1, true, false);
        public void ScrollBack() => Select(selected - 1, true, false);

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!collected) RecalculateElements();
            // Also reached again through SendMessage: a second call for the same drag changes nothing.
            if (dragging && eventData.position == dragStart) return;
            dragging = true;
            settling = false;
            dragStart = eventData.position;
            dragStartPos = pos;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!dragging || elements.Count == 0) return;
            pos = dragStartPos - (eventData.position.x - dragStart.x) / Mathf.Max(1f, Step());
            if (!Circular) pos = Mathf.Clamp(pos, -0.5f, elements.Count - 0.5f);
            ArrangeElements(false);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!dragging) return;
            OnDrag(eventData);
            dragging = false;
            int target = Mathf.RoundToInt(pos);
            Swipe swipe = SwipeDetect.Detect(dragStart, eventData.position);
            if (Wrap(target) == selected)
            {
                if (swipe == Swipe.Left) target++;
                else if (swipe == Swipe.Right) target--;
            }
            Select(target, true, true);
        }

        // Zero-sized elements (nothing laid out yet) are spaced as if 100 px wide.
        private float Step()
        {
            float w = elements[0].rect.width;
            return (w > 0 ? w : 100f) + elementSpacing;
        }

        private int Wrap(int index)
        {
            int n = elements.Count;
            if (n == 0) return 0;
            return Circular ? (index % n + n) % n : Mathf.Clamp(index, 0, n - 1);
        }

        private void Select(int index, bool animate, bool fromDrag)
        {
            if (!collected || elements.Exists(e => e == null)) RecalculateElements();
            int n = elements.Count;
            int old = selected;
            selected = Wrap(index);
            if (animate && n > 0)
            {
                float delta = selected - pos;
                if (Circular) delta = Mathf.Repeat(delta + n / 2f, n) - n / 2f;
                from = pos; to = pos + delta; settleTime = 0f;
                settling = true;
                inertia = fromDrag && selected != old;
                ArrangeElements(false);
            }
            else ArrangeElements(true);
            if (selected != old && n > 0) onSelectionChange.Invoke(elements[selected].gameObject);
        }
    }

    /// <summary>Tells a drag's swipe direction; below minSwipeDistance it is Cancel. The scroll asks it on release.</summary>
    public class SwipeDetection : MonoBehaviour
    {
        public float minSwipeDistance = 50f;

        public void OnBeginDrag(PointerEventData eventData) { }
        public void OnEndDrag(PointerEventData eventData) { }

        public Swipe Detect(Vector2 from, Vector2 to)
        {
            Vector2 d = to - from;
            if (d.magnitude < minSwipeDistance) return Swipe.Cancel;
            if (Mathf.Abs(d.x) >= Mathf.Abs(d.y)) return d.x < 0 ? Swipe.Left : Swipe.Right;
            return d.y < 0 ? Swipe.Down : Swipe.Up;
        }
    }
}
