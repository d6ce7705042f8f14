/*
 * Keeps a UI Text showing the localized string for its key. It refreshes when enabled and whenever
 * the manager raises its language-changed event, and the SetText overloads change key, case or
 * colour and redraw at once.
 */
using MivoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace MivoNor.Localization
{
    /// <summary>
    /// Add this component to a text object to easily make it changeable during runtime
    /// Call SetText() to change the text of the attached object
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Text))]
    public class TextLocalizer : MonoBehaviour
    {
        private Text _text;

        public Text Label
        {
            get
            {
                // Fetched on first use and cached, so Label works even when called before Awake.
                if (_text == null) { _text = GetComponent<Text>(); }
                return _text;
            }
        }
        public string text
        {
            get { return Label.text; }
            set { Label.text = value; }
        }

        public string key;
        public TextCase textCase;

        private Color originalColor;

        protected void Awake()
        {
            originalColor = Label.color;
        }

        protected void OnEnable()
        {
            ChangeTextLabel();
            // Subscribed only while enabled and removed in OnDisable, so the static event holds no
            // handler of a disabled or destroyed component.
            LocalizationManager.OnLanguageChanged += LocalizationManager_OnLanguageChanged;
        }

        protected void OnDisable()
        {
            // Restores the colour captured in Awake, so a colour passed to SetText lasts only
            // until the component is disabled.
            Label.color = originalColor;
            LocalizationManager.OnLanguageChanged -= LocalizationManager_OnLanguageChanged;
        }

        private void LocalizationManager_OnLanguageChanged(LocalizationManager.Language currentLang)
        {
            ChangeTextLabel();
        }

        private void ChangeTextLabel()
        {
            // An empty key leaves whatever text the label already shows.
            if (string.IsNullOrEmpty(key)) return;

            string keyValue = LocalizationManager.Instance.GetText(key);

            // An empty result is only logged: the label is still set to it, which blanks the text.
            if(string.IsNullOrEmpty(keyValue))
            {
                Debug.LogWarningFormat("TextLocalizer: Empty string for key: {0}", key);
            }

            if (textCase == TextCase.Lower)
            {
                keyValue = keyValue.ToLower();
            }
            else if (textCase == TextCase.Upper)
            {
                keyValue = keyValue.ToUpper();
            }
            Label.text = keyValue;
        }

        public void SetText(string newKey)
        {
            key = newKey;
            ChangeTextLabel();
        }

        public void SetText(string newKey, TextCase newCase)
        {
            key = newKey;
            textCase = newCase;
            ChangeTextLabel();
        }

        public void SetText(string newKey, TextCase newCase, Color newColor)
        {
            key = newKey;
            textCase = newCase;
            Label.color = newColor;
            ChangeTextLabel();
        }
    }
}
