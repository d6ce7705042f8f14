// Stand-in for Unity's UI package (UnityEngine.UI and UnityEngine.EventSystems): the components
// hold their state (texts, colours, interactable, toggles, scroll positions, input fields with
// their events); nothing is drawn and there is no layout engine. The EventSystem keeps the
// selection and hands pointer and drag events to the handler interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>A Screen Space - Camera canvas: setting worldCamera lays the screen's pixels over the camera's
    /// view, 100 units (the default plane distance) in front of it; the camera stays where it is, so this is done once.</summary>
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour
    {
        private Camera cameraOfCanvas;

        public Camera worldCamera
        {
            get => cameraOfCanvas;
            set
            {
                cameraOfCanvas = value;
                var rect = (RectTransform)transform;
                // The scale comes from orthographicSize alone, so a perspective camera is not
                // fitted by its field of view as in Unity.
                float scale = value.orthographicSize * 2 / Screen.height;
                rect.sizeDelta = new Vector2(Screen.width, Screen.height);
                rect.localScale = new Vector3(scale, scale, scale);
                rect.position = value.transform.position + new Vector3(0, 0, 100);
            }
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class CanvasGroup : Behaviour
    {
        public float alpha = 1;
        public bool interactable = true, blocksRaycasts = true, ignoreParentGroups;
    }

    public static class RectTransformUtility
    {
        /// <summary>The point seen through the camera (an orthographic one looking along z); without a camera
        /// (a screen-space overlay canvas) world units are screen pixels.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            Vector3 local = rect.InverseTransformPoint(cam == null ? (Vector3)screenPoint : cam.ScreenToWorldPoint(screenPoint));
            Rect r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }
    }
}

namespace UnityEngine.EventSystems
{
    [RequireComponent(typeof(RectTransform))]
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Start() { }
    }

    public interface IEventSystemHandler { }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler : IEventSystemHandler { void OnDrop(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public abstract class AbstractEventData { }
    public class BaseEventData : AbstractEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public GameObject pointerDrag { get; set; }
        public GameObject pointerEnter { get; set; }
        public Camera enterEventCamera { get; set; }
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();
        private GameObject selected;

        /// <summary>
        /// This gives the last enabled system, whereas Unity's EventSystem.current gives the first
        /// one in its list.
        /// </summary>
        public static EventSystem current => systems.LastOrDefault(s => s != null);
        public GameObject currentSelectedGameObject => selected;

        protected void OnEnable() { systems.Add(this); }
        protected void OnDisable() { systems.Remove(this); }

        public void SetSelectedGameObject(GameObject go)
        {
            if (selected == go) return;
            GameObject old = selected;
            selected = go;
            // As ExecuteEvents does, only active and enabled handlers get the event.
            if (old != null) foreach (var s in old.GetComponents<Selectable>().Where(s => s.isActiveAndEnabled)) s.OnDeselectInternal();
            if (go != null) foreach (var s in go.GetComponents<Selectable>().Where(s => s.isActiveAndEnabled)) s.OnSelectInternal();
        }

        private PointerEventData pointer;
        private GameObject pressed;
        private bool dragging;

        /// <summary>Not Unity API: the host's touch, routed as the touch input module does: enter and exit, down,
        /// drag past 10 px (begin, drag, drop, end), up and click.</summary>
        public void Pointer(Touch touch)
        {
            Vector2 at = touch.position;
            GameObject over = Raycast(at);
            if (touch.phase == TouchPhase.Began)
            {
                pointer = new PointerEventData { position = at, pressPosition = at };
                dragging = false;
                Enter(over);
                pressed = Handler<IPointerDownHandler>(over);
                Send<IPointerDownHandler>(pressed, h => h.OnPointerDown(pointer));
                if (pressed == null) pressed = Handler<IPointerClickHandler>(over);
                pointer.pointerDrag = Handler<IDragHandler>(over);
                return;
            }
            if (pointer == null) return;
            pointer.delta = at - pointer.position;
            pointer.position = at;
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(pointer));
                if (pressed != null && pressed == Handler<IPointerClickHandler>(over)) Send<IPointerClickHandler>(pressed, h => h.OnPointerClick(pointer));
                if (dragging)
                {
                    Send<IDropHandler>(Handler<IDropHandler>(over), h => h.OnDrop(pointer));
                    Send<IEndDragHandler>(pointer.pointerDrag, h => h.OnEndDrag(pointer));
                }
                pointer.pointerDrag = null;
                Enter(null);
                pointer = null;
                return;
            }
            Enter(over);
            if (!dragging && pointer.pointerDrag != null && (at - pointer.pressPosition).magnitude >= 10)
            {
                dragging = true;
                Send<IBeginDragHandler>(pointer.pointerDrag, h => h.OnBeginDrag(pointer));
                if (pressed != pointer.pointerDrag) { Send<IPointerUpHandler>(pressed, h => h.OnPointerUp(pointer)); pressed = null; }
            }
            if (dragging) Send<IDragHandler>(pointer.pointerDrag, h => h.OnDrag(pointer));
        }

        /// <summary>The topmost (last drawn) active UI rect of a canvas under the point, seen through the canvas's
        /// camera; a CanvasGroup that doesn't block raycasts hides its subtree.</summary>
        private static GameObject Raycast(Vector2 at)
        {
            GameObject hit = null;
            foreach (GameObject root in Host.SceneObjects.Where(o => o.transform.parent == null && o.GetComponent<Canvas>() != null).ToArray())
                hit = Raycast(root.transform, at, root.GetComponent<Canvas>().worldCamera, hit);
            return hit;
        }

        private static GameObject Raycast(Transform t, Vector2 at, Camera cam, GameObject hit)
        {
            if (!t.gameObject.activeSelf || t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts)) return hit;
            // Any active rect with a positive size is hit, not only Graphics with raycastTarget
            // set, which are all that Unity's GraphicRaycaster hits.
            if (t is RectTransform r && r.rect.width > 0 && r.rect.height > 0 && RectTransformUtility.RectangleContainsScreenPoint(r, at, cam)) hit = t.gameObject;
            foreach (Transform child in t) hit = Raycast(child, at, cam, hit);
            return hit;
        }

        /// <summary>Exits the parents of the old target that the new one doesn't share, then enters the new ones.</summary>
        private void Enter(GameObject go)
        {
            List<GameObject> old = Chain(pointer.pointerEnter), now = Chain(go);
            foreach (GameObject o in old.Except(now)) Send<IPointerExitHandler>(o, h => h.OnPointerExit(pointer));
            pointer.pointerEnter = go;
            foreach (GameObject n in now.Except(old)) Send<IPointerEnterHandler>(n, h => h.OnPointerEnter(pointer));
        }

        private static List<GameObject> Chain(GameObject go)
        {
            var chain = new List<GameObject>();
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            return chain;
        }

        private static T[] Handlers<T>(GameObject go) =>
            go == null ? new T[0] : go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToArray();

        /// <summary>The object itself or its nearest parent with a handler of that kind.</summary>
        private static GameObject Handler<T>(GameObject go)
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }

        private static void Send<T>(GameObject go, Action<T> call)
        {
            foreach (T h in Handlers<T>(go))
            {
                try { call(h); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// In Unity the default reference resolution is 800 by 600, and the scaler resizes the
        /// canvas. This stub has another default and scales nothing.
        /// </summary>
        public Vector2 referenceResolution = new Vector2(1080, 1920);
    }

    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        /// <summary>
        /// Any value is kept here. Unity clamps fillAmount to the range 0 to 1.
        /// </summary>
        public float fillAmount = 1;
    }

    public class Text : MaskableGraphic
    {
        public string text = "";
    }

    public class LayoutElement : UIBehaviour
    {
        public float minWidth = -1, minHeight = -1, preferredWidth = -1, preferredHeight = -1;
    }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// The body is empty, so no layout is recomputed. Unity rebuilds the layout groups under
        /// the root at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler
    {
        public bool interactable = true;

        /// <summary>A press lands on the selectable, not on a handler of its parents (no selection change here).</summary>
        public virtual void OnPointerDown(PointerEventData eventData) { }

        /// <summary>Interactable, and no enclosing CanvasGroup blocks it.</summary>
        public bool IsInteractable()
        {
            if (!interactable || !enabled) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (g.enabled && !g.interactable) return false;
                    if (g.enabled && g.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        internal virtual void OnSelectInternal() { }
        internal virtual void OnDeselectInternal() { }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData) => Tap();

        /// <summary>Not Unity API: a tap on the button, which fires only while it can be used.</summary>
        public bool Tap()
        {
            if (!gameObject.activeInHierarchy || !IsInteractable()) return false;
            onClick.Invoke();
            return true;
        }
    }

    /// <summary>
    /// Unlike Unity's Toggle, this one has no pointer click handler, so a tap routed by
    /// EventSystem.Pointer does not flip isOn. Only setting isOn does.
    /// </summary>
    public class Toggle : Selectable
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField] private bool m_IsOn = true;

        public bool isOn
        {
            get => m_IsOn;
            set
            {
                if (m_IsOn == value) return;
                m_IsOn = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        /// <summary>
        /// Nothing in this stub invokes onEndEdit, and LateUpdate reads no keyboard. In Unity the
        /// field fires onEndEdit when editing ends.
        /// </summary>
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [SerializeField] private string m_Text = "";

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                onValueChanged.Invoke(value);
            }
        }

        protected virtual void LateUpdate() { }
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content, viewport;
        /// <summary>
        /// These are plain fields here. In Unity, setting a normalized position moves the content,
        /// and reading one is derived from where the content is.
        /// </summary>
        public float horizontalNormalizedPosition, verticalNormalizedPosition = 1;
    }
}
