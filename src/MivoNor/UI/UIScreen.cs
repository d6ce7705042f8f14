using UnityEngine;
using MivoNor.Utils;
using System;
using UnityEngine.EventSystems;
using System.Collections;

namespace MivoNor.UI
{
    /// <summary>
    /// Opening and closing are driven by the Animator bool "IsOpen"; the controller's states must
    /// be named "Opening" and "Closing" for the waits below to end when the animation does.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class UIScreen : MonoBehaviour
    {
        public delegate void ScreenChangedDelegate();
        public event ScreenChangedDelegate OnShowing, OnShow, OnHiding, OnHide;
        protected static ScreenManager _screenManager;
        protected Animator _animator;
        protected static int openParamId = Animator.StringToHash(PARAM_NAME);
        protected const string PARAM_NAME = "IsOpen";
        protected const string OPENING_STATE_NAME = "Opening";
        protected const string CLOSING_STATE_NAME = "Closing";
        protected AnimState state = AnimState.Closed;
        protected bool isInitialized = false;

        protected Action openCallback;

        /// <summary>
        /// Looked up once and cached in a static field shared by every screen.
        /// </summary>
        protected static ScreenManager ScreenManager
        {
            get
            {
                if (_screenManager == null)
                {
                    _screenManager = FindObjectOfType<ScreenManager>();
                }
                return _screenManager;
            }
        }
        public Animator animator { get { return _animator; } }
        public AnimState State { get { return state; } }

        /// <summary>
        /// returns true once the UIScreen has finished opening and completed its open animation
        /// </summary>
        public bool HasFinishedOpening { get { return state == AnimState.Open; } }

        /// <summary>
        /// returns true once the UIScreen has finished closing and completed its close animation
        /// </summary>
        public bool HasFinishedClosing { get { return state == AnimState.Closed; } }
        public enum AnimState
        {
            Closed,
            Closing,
            Open,
            Opening
        }

        protected virtual void Awake()
        {
            if (!isInitialized)
            {
                Init();
            }
        }

        /// <summary>
        /// Any activation of the game object plays the open animation. Open only stores the
        /// callback and activates, so an object that is already active gets no OnEnable and no new
        /// open run.
        /// </summary>
        protected virtual void OnEnable()
        {
            // Due to script execution order, sometimes the component isn't initialized before OnEnable is called.
            if (!isInitialized)
            {
                Init();
            }
            StartCoroutine(CR_Open(openCallback));
        }

        protected virtual void OnDestroy()
        {
            ScreenManager.OnScreenChanged -= ScreenManager_OnScreenChanged;
        }

        protected virtual void Init()
        {
            _animator = GetComponent<Animator>();
            ScreenManager.OnScreenChanged += ScreenManager_OnScreenChanged;
            isInitialized = true;
        }

        /// <summary>
        /// On every screen change, each active screen that is neither the new nor the previous
        /// screen closes itself. The previous screen is left to the manager.
        /// </summary>
        private void ScreenManager_OnScreenChanged(UIScreen nextScreen, UIScreen prevScreen)
        {
            if (gameObject.activeSelf)
            {
                if (this != nextScreen && this != prevScreen)
                    Close();
            }
        }

        public virtual void OpenSelf() { ScreenManager.OpenScreen(this); }

        #region Opening
        public void Open(Action callback = null)
        {
            openCallback = callback;
            // Last sibling draws on top of the other screens under the same parent.
            transform.SetAsLastSibling();
            gameObject.SetActive(true);

            if (OnShowing != null) OnShowing();
        }

        /// <summary>
        /// Waits until the animator leaves the "Opening" state, or until IsOpen is cleared by a
        /// close. The state is only read outside transitions so a blend between states isn't taken
        /// as the end.
        /// </summary>
        private IEnumerator CR_Open(Action callback)
        {
            bool isOpening = true;
            bool isPropOpen = true;
            state = AnimState.Opening;
            _animator.SetBool(openParamId, true);

            // Wait for screen to finish opening, or until screen is closed before finishing opening animation
            while (isOpening && isPropOpen)
            {
                yield return new WaitForEndOfFrame();
                if (!_animator.IsInTransition(0))
                {
                    isOpening = _animator.GetCurrentAnimatorStateInfo(0).IsName(OPENING_STATE_NAME);
                }
                isPropOpen = _animator.GetBool(openParamId);
            }

            // Reached both when opening finishes and when it is interrupted. The callback and
            // OnShow fire in either case; an interrupting close keeps its Closing state.
            if (isPropOpen) state = AnimState.Open;
            if (callback != null) callback();
            if (OnShow != null) OnShow();
        }
        #endregion

        #region Closing
        public virtual void CloseSelf() { ScreenManager.CloseScreen(this); }

        // This method is internal so the screen manager isn't accidentally bypassed.  should be closed with ScreenManager.CloseScreen(screen), or screen.CloseSelf()
        internal virtual void Close(Action callback = null)
        {
            StartCoroutine(CR_Close(callback));
            if (OnHiding != null) OnHiding();
        }

        /// <summary>
        /// As in CR_Open, except that here isPropOpen means "IsOpen is still false".
        /// </summary>
        private IEnumerator CR_Close(Action callback)
        {
            bool isClosing = true;
            bool isPropOpen = true;
            state = AnimState.Closing;
            _animator.SetBool(openParamId, false);

            // Wait for screen to finish closing, or until screen is opened before finishing closing animation
            while (isClosing && isPropOpen)
            {
                yield return new WaitForEndOfFrame();
                if (!_animator.IsInTransition(0))
                {
                    isClosing = _animator.GetCurrentAnimatorStateInfo(0).IsName(CLOSING_STATE_NAME);
                }
                isPropOpen = !_animator.GetBool(openParamId);
            }

            state = AnimState.Closed;
            if (callback != null) callback();
            if (OnHide != null) OnHide();

            // Only deactivate the game object if the screen is fully and truly closed
            if (isPropOpen)
                gameObject.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Checks the selected object under the EventSystem, not the touch position. With no
        /// touches it always returns false.
        /// </summary>
        public bool IsTouchOnScreen()
        {
            if (Input.touchCount == 0) return false;

            // Return true if in-focus game object is a child of the current screen
            return (EventSystem.current.currentSelectedGameObject != null) && EventSystem.current.currentSelectedGameObject.transform.IsChildOf(transform);
        }
    }
}
