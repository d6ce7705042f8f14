using UnityEngine;

namespace MivoNor.UI
{
    /// <summary>
    /// Keeps one current screen. Opening another closes it; a modal opens over it instead.
    /// </summary>
    public class ScreenManager : MonoBehaviour
    {
        public delegate void ScreenChangedHandler(UIScreen nextScreen, UIScreen prevScreen);
        public event ScreenChangedHandler OnScreenChanged;

        // Opened at start: the menu.
        [SerializeField] private UIScreen initialScreen;

        private UIModal openModal;

        public UIScreen CurrentScreen { get; private set; }
        public bool HasModalOpen => openModal != null;

        protected void Start()
        {
            OpenScreen(initialScreen);
        }

        /// <summary>
        /// Reopening the current screen changes nothing else. On a change, every other active
        /// screen, an open modal included, closes itself through OnScreenChanged, and the previous
        /// screen is closed here.
        /// </summary>
        public void OpenScreen(UIScreen screen)
        {
            if (screen is UIModal modal)
            {
                openModal = modal;
            }
            else if (screen != CurrentScreen)
            {
                UIScreen prevScreen = CurrentScreen;
                CurrentScreen = screen;
                openModal = null;
                OnScreenChanged?.Invoke(screen, prevScreen);
                if (prevScreen != null) prevScreen.Close();
            }
            screen.Open();
        }

        public void CloseScreen(UIScreen screen)
        {
            if (screen == openModal) openModal = null;
            else if (screen == CurrentScreen) CurrentScreen = null;
            screen.Close();
        }
    }
}
