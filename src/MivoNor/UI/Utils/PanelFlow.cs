/*
 * Shows one CanvasGroup panel at a time by toggling GameObjects active, and keeps a history list
 * so the flow can step back. GoToPanel pushes the current panel onto the history before switching;
 * GoToPreviousPanel pops it, GoBackToPanel truncates it to an earlier entry, and ResetToFirstPanel
 * returns to its oldest entry. Every switch raises OnPanelChanged after currentPanel is updated.
 */
using System.Collections.Generic;
using System.Linq;
using MivoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace MivoNor.UI.Utils
{
    public class PanelFlow : MonoBehaviour
    {
        public CanvasGroup CurrentPanel
        {
            get
            {
                return currentPanel;
            }
        }
        public int CurrentPanelIndex
        {
            get
            {
                // Returns 0 before any panel is shown, and -1 if the current panel isn't in the
                // panels array.
                if (CurrentPanel == null) return 0;
                return System.Array.IndexOf(panels, CurrentPanel);
            }
        }

        [SerializeField]
        protected CanvasGroup[] panels;
        private CanvasGroup currentPanel;
        public CanvasGroup openAtStart;

        [SerializeField, ReadOnly]
        private List<CanvasGroup> panelHistory = new List<CanvasGroup>();

        [Space(10)]
        [SerializeField]
        private bool doesGoBackOnEscape = false;

        // PanelChangedDeligate
        public delegate void PanelChangedDelegate();
        public event PanelChangedDelegate OnPanelChanged;

        // Use this for initialization
        protected virtual void Start()
        {
            // Startup panel flow
            if (openAtStart != null)
            {
                // Start off closing all off
                for (int i = 0; i < panels.Length; i++)
                {
                    // Panels are hidden only when openAtStart is set; without it, Start leaves
                    // every panel as it is and shows nothing.
                    panels[i].gameObject.SetActive(false);
                }

                // Go to first panel
                GoToPanel(openAtStart);
            }
            
        }

        protected void OnDestroy()
        {
            OnPanelChanged = null;
        }

        private void VRInput_OnCancel()
        {
            if (doesGoBackOnEscape)
            {

                // The panel named GroupDetailsPanel blocks going back and only logs a message.
                if (!currentPanel.name.Equals("GroupDetailsPanel"))
                {
                    GoToPreviousPanel();
                }
                else
                {
                    Debug.Log("Display Pop UP confirmation");
                    return;  
                }
               
            }
        }

        /// <summary>
        /// Calling with the already-current panel still pushes it onto the history, so going back
        /// later returns to that same panel.
        /// </summary>
        public virtual void GoToPanel(CanvasGroup panel)
        {
            // Close last panel
            if(currentPanel != null)
            {
                currentPanel.gameObject.SetActive(false);
                // Add to history
                panelHistory.Add(currentPanel);
            }
            // Activate next panel
            panel.gameObject.SetActive(true);
            currentPanel = panel;
            // Send panel changed event
            if (OnPanelChanged != null)
                OnPanelChanged();
        }

        public virtual void GoBackToPanel(CanvasGroup panel)
        {
            if(panelHistory.Contains(panel))
            {
                int indexStart = panelHistory.IndexOf(panel);
                // Example: history [A, B, C] with current D and target B removes B and C, leaving
                // [A] with B current; a panel not in the history does nothing.
                panelHistory.RemoveRange(indexStart, panelHistory.Count - indexStart);
                // Close last panel
                if (currentPanel != null)
                {
                    currentPanel.gameObject.SetActive(false);
                }
                // Activate next panel
                panel.gameObject.SetActive(true);
                currentPanel = panel;
                // Send panel changed event
                if (OnPanelChanged != null)
                    OnPanelChanged();
            }
            
        }

        public virtual void GoToNextPanel()
        {
            int index = -1;
            for (int i = 0; i < panels.Length; i++)
            {
                if (panels[i] == currentPanel)
                {
                    index = i;
                    break;
                }
            }
            // The next panel follows array order, not history; at the last panel, or when the
            // current one isn't in the array, nothing happens. The move goes through GoToPanel, so
            // it is recorded in the history.
            if (index >= 0 && index < panels.Length - 1)
            {
                GoToPanel(panels[index + 1]);
            }
        }

        public virtual void GoToPreviousPanel()
        {
            // With an empty history there is nothing to go back to, and the current panel stays.
            if (panelHistory.Count == 0) return;
            // Close last panel
            if (currentPanel != null)
            {
                currentPanel.gameObject.SetActive(false);
            }
            // Activate last in history
            CanvasGroup lastTop = panelHistory.Last();
            lastTop.gameObject.SetActive(true);
            currentPanel = lastTop;
            // Remove last layer
            panelHistory.RemoveAt(panelHistory.Count - 1);
            // Send panel changed event
            if (OnPanelChanged != null)
                OnPanelChanged();
        }

        public virtual void ResetToFirstPanel()
        {
            // If it has a history, use it
            if(panelHistory.Count > 0)
            {
                var root = panelHistory.First();
                panelHistory.Clear();

                // Close last panel
                if (currentPanel != null)
                {
                    currentPanel.gameObject.SetActive(false);
                    // Clearing currentPanel keeps GoToPanel from pushing the closed panel into the
                    // freshly cleared history, so the root starts with an empty history.
                    currentPanel = null;
                }

                GoToPanel(root);
            }
            // Otherwise, set it to the default
            else if(openAtStart != null)
            {
                GoToPanel(openAtStart);
            }
        }
    }
}
