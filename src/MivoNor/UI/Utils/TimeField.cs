/*
 * Input field holding one part of a clock time: a 24-hour hour, a 12-hour hour, a minute or an
 * AM/PM flag, chosen by type. Validate parses the text, clamps it to the part's range, stores it
 * in CurrentNumber and writes it back as two digits or as the localized AM/PM string; it runs at
 * Start, at end of edit and after each step. Increment and Decrement step through Wrap, which
 * loops around instead of clamping.
 */
using UnityEngine;
using UnityEngine.UI;
using MivoNor.Utils;
using MivoNor.Localization;

namespace MivoNor.UI.Utils
{
    public class TimeField : InputField
    {
        public Type type;

        public enum Type
        {
            MilitaryHour,
            Hour,
            Minute,
            AmPm,
        }

        private string amString;
        private string pmString;

        public int CurrentNumber
        {
            get;
            private set;
        }

        protected override void Start()
        {
            base.Start();

            // Outside play mode, such as in the editor, no strings are loaded and no listener is
            // added.
            if (!Application.isPlaying)
                return;

            amString = LocalizationManager.Instance.GetText("MobileAct_0026");
            pmString = LocalizationManager.Instance.GetText("MobileAct_0027");

            onEndEdit.AddListener(OnEndEdit);
            Validate();
        }

        protected void OnEndEdit(string text)
        {
            Validate();
        }

        public void Increment()
        {
            CurrentNumber = Wrap(CurrentNumber + 1);
            text = CurrentNumber.ToString("D2");
            Validate();
        }

        public void Decrement()
        {
            CurrentNumber = Wrap(CurrentNumber - 1);
            text = CurrentNumber.ToString("D2");
            Validate();
        }

        private int Wrap(int num)
        {
            if (type == Type.MilitaryHour)
            {
                return (int)Mathf.Repeat(num, 24);
            }
            else if (type == Type.Hour)
            {
                // Hour wraps over 0 to 12, so 12 plus one gives 0.
                return (int)Mathf.Repeat(num, 13);
            }
            else if (type == Type.Minute)
            {
                // Example: 59 plus one gives Repeat(60, 60) = 0, and 0 minus one gives 59.
                return (int)Mathf.Repeat(num, 60);
            }
            else if (type == Type.AmPm)
            {
                return (int)Mathf.Repeat(num, 2);
            }
            return num;
        }

        private void Validate()
        {
            int num;

            if (text == amString)
            {
                num = 0;
            }
            else if (text == pmString)
            {
                num = 1;
            }
            // Text isn't an int
            else if (!int.TryParse(text, out num))
            {
                // Text that is neither the AM string, the PM string nor an integer becomes 0.
                num = 0;
            }

            // Clamp the value
            int max = int.MaxValue;
            int min = 0;
            if (type == Type.MilitaryHour)
            {
                max = 23;
            }
            else if (type == Type.Hour)
            {
                max = 12;
            }
            else if (type == Type.Minute)
            {
                max = 59;
            }
            else if (type == Type.AmPm)
            {
                max = 1;
            }
            // Example: a minute field with text 75 clamps to 59; negative input clamps to 0.
            num = Mathf.Clamp(num, min, max);

            // Save the current number
            CurrentNumber = num;
            
            // Set the text
            string newText = CurrentNumber.ToString("D2");
            if (type == Type.AmPm)
            {
                newText = (CurrentNumber == 0) ? amString : pmString;
            }
            
            if (text != newText)
            {
                text = newText;
            }
        }

        public void SetValue(string toValue)
        {
            int val = -1;
            int.TryParse(toValue, out val);
            // Only positive numbers are applied; 0, negative or unparsable text leaves the field
            // unchanged.
            if (val > 0)
            {
                SetValue(val);
            }
        }

        public void SetValue(int toValue)
        {   
            CurrentNumber = Wrap(toValue);
            text = CurrentNumber.ToString("D2");
        }
    }
}
