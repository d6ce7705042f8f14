/*
 * Invokes onBackPressed when Escape, which Android reports for its back button, is pressed, and
 * can wait until the UIScreen on the same GameObject has fully opened.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MivoNor.Utils
{
    public class AndroidBackButtonHelper : MonoBehaviour
    {
        private UI.UIScreen _uiScreen;
        [SerializeField]
        private bool waitForScreenToOpen = true;
        [SerializeField]
        private UnityEvent onBackPressed;

        protected void Start()
        {
            _uiScreen = GetComponent<UI.UIScreen>();
        }

        protected virtual void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Execute();
            }
        }

        protected virtual void Execute()
        {
            // Presses while the screen is opening, closing or closed are ignored; with no UIScreen
            // the flag has no effect.
            if (_uiScreen != null && waitForScreenToOpen)
            {
                if (_uiScreen.State == UI.UIScreen.AnimState.Open)
                {
                    onBackPressed.Invoke();
                }
            }
            else
            {
                onBackPressed.Invoke();
            }
        }
    }
}
