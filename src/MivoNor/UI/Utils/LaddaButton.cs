/*
 * Drives a loading-state button made of a child Button, a fill Image showing progress, a localized
 * label and an Animator bool IsLoading. SetLoading, StartLoading and StopLoading change isLoading
 * and loadingAmount and call UpdateStatus, which applies them to the visuals, swaps the label and
 * fires onStarted or onEnded on each change of loading state; Update also reapplies whenever the
 * values differ from the last applied ones.
 */
using MivoNor.Localization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace MivoNor.UI.Utils
{
    [RequireComponent(typeof(Animator))]
    public class LaddaButton : MonoBehaviour {

        private Animator _animator;
        private Button _button;
        public Button Button { get { return _button; } }

        [Header("Elements")]
        [SerializeField]
        private Image loadingBackground;
        [SerializeField]
        private TextLocalizer buttonText;

        [Header("Settings")]
        [SerializeField]
        private bool startOnClick = false;

        private bool isLoading;
        private float loadingAmount;
        /// <summary>
        /// Last applied values; UpdateStatus compares against these to detect a change of loading
        /// state, so onStarted and onEnded fire once per transition.
        /// </summary>
        private bool lastIsLoading;
        private float lastLoadingAmount;

        // Interactable but also functions like a button
        private bool userInteractable;
        /// <summary>
        /// Starts false, so the inner Button stays non-interactable until this is set true; setting
        /// it refreshes the button at once.
        /// </summary>
        public bool interactable
        {
            get
            {
                return userInteractable;
            }
            set
            {
                userInteractable = value;
                UpdateStatus();
            }
        }

        public string text
        {
            get
            {
                return buttonText.text;
            }
            set
            {
                buttonText.text = value;
            }
        }

        [System.Serializable]
        public class LaddaEvent : UnityEvent<LaddaButton>
        {

        }

        [Space(10)]
        [SerializeField]
        public LaddaEvent onStarted;
        [SerializeField]
        public LaddaEvent onEnded;

        // Use this for initialization
        protected void Awake () {
            _animator = GetComponent<Animator>();
            _button = GetComponentInChildren<Button>();
        }

        protected void OnEnable()
        {
            // The listener is added on enable and removed on disable, so a re-enabled component
            // doesn't register OnClick twice.
            _button.onClick.AddListener(OnClick);
        }

        protected void Start()
        {
            UpdateStatus();
        }

        // Update is called once per frame
        protected void Update () {

            if (lastIsLoading != isLoading)
            {
                UpdateStatus();
            }
            if (lastLoadingAmount != loadingAmount)
            {
                UpdateStatus();
            }
        }

        protected void OnDisable()
        {
            _button.onClick.RemoveListener(OnClick);
        }

        private void OnClick()
        {
            if(startOnClick)
                StartLoading();
        }

        private void UpdateStatus()
        {
            // The fill image is hidden at zero progress, including right after StartLoading, which
            // sets loading with zero fill.
            loadingBackground.enabled = (loadingAmount > 0);
            loadingBackground.fillAmount = loadingAmount;

            // Cache some text calls since those Strings are intensive on calc/memory
            if (isLoading && !lastIsLoading)
            {
                lastIsLoading = isLoading;
                buttonText.SetText("MobileAct_0025");
                onStarted.Invoke(this);
            }
            else if(!isLoading && lastIsLoading)
            {
                lastIsLoading = isLoading;
                buttonText.SetText("MobileAct_0009");
                onEnded.Invoke(this);
            }
            lastLoadingAmount = loadingAmount;

            // Is loading makes button unpurchasable
            Button.interactable = (!isLoading && interactable);
            // The Animator shows loading whenever the button can't be pressed, which also happens
            // when interactable is false without any loading.
            _animator.SetBool("IsLoading", !Button.interactable);
            
        }

        public void SetLoading(float loadingAmount = 0)
        {
            // Progress of 1 or more counts as finished: SetLoading(0.4) shows a 40% fill in
            // loading state, while SetLoading(1) clears the fill and fires onEnded if loading was
            // on.
            if (loadingAmount >= 1)
            {
                StopLoading();
                return;
            }
            this.loadingAmount = loadingAmount;
            isLoading = true;
            UpdateStatus();
        }

        public void StopLoading()
        {
            loadingAmount = 0;
            isLoading = false;
            UpdateStatus();
        }

        public void StartLoading()
        {
            loadingAmount = 0;
            isLoading = true;
            UpdateStatus();
        }
    }
}
