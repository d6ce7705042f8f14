// Stand-in for TextMesh Pro (TMPro): labels hold their text, colour and font; the input field
// holds its text under a character limit and raises its events as a device's keyboard would.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Asset : ScriptableObject { }
    public class TMP_FontAsset : TMP_Asset { }

    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        public TMP_FontAsset font;
        public string text { get => m_text; set => m_text = value ?? ""; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        [Serializable] public class SelectionEvent : UnityEvent<string> { }

        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SelectionEvent onSelect = new SelectionEvent(), onDeselect = new SelectionEvent();
        public TMP_Text textComponent;
        public int characterLimit;
        [SerializeField] private string m_Text = "";
        private bool focused;

        public int stringPosition { get; set; }

        public string text
        {
            get => m_Text;
            set
            {
                value = value ?? "";
                if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
                if (m_Text == value) return;
                m_Text = value;
                if (textComponent != null) textComponent.text = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField()
        {
            EventSystem.current?.SetSelectedGameObject(gameObject);
            if (!focused) OnSelectInternal();
        }

        public void DeactivateInputField()
        {
            if (!focused) return;
            focused = false;
            onEndEdit.Invoke(m_Text);
        }

        internal override void OnSelectInternal()
        {
            if (focused) return;
            focused = true;
            onSelect.Invoke(m_Text);
        }

        internal override void OnDeselectInternal()
        {
            DeactivateInputField();
            onDeselect.Invoke(m_Text);
        }

        /// <summary>
        /// Not TMP API: a user types into the field on a device: it is selected, its text is erased
        /// and the new text is keyed one character at a time, then editing ends.
        /// </summary>
        public void Type(string input)
        {
            if (!gameObject.activeInHierarchy || !IsInteractable()) return;
            ActivateInputField();
            text = "";
            foreach (char c in input) text = m_Text + c;
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                EventSystem.current.SetSelectedGameObject(null);
            else OnDeselectInternal();
        }
    }
}
