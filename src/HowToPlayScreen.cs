/*
 * How-to-play pages in a magnetic scroll, each stretched to the screen width on Start so one page
 * fills the view; reopening the screen returns the scroll to its first page.
 */
using System.Collections.Generic;
using UnityEngine;
using MivoNor.Utils;
using MivoNor.UI;
using MagneticScrollView;

public class HowToPlayScreen : UIScreen
{
    #region Inspector Exposed Vars

    [Header("References")]

    [SerializeField] private MagneticScrollRect magneticScrollRect;
    [SerializeField] private List<RectTransform> listItems;

    #endregion

    #region Unity Functions

    private void Start()
    {
        for (int i = 0; i < listItems.Count; i++)
        {
            // Width is set in screen pixels and height is kept.
            listItems[i].sizeDelta = new Vector2(Screen.width, listItems[i].sizeDelta.y);
        }
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Resets only when the scroll is not already on the first page.
        if (magneticScrollRect.CurrentSelectedIndex != 0)
        {
            magneticScrollRect.ResetScroll();
        }
    }

    #endregion

    #region Public Functions

    public void ReturnToMainMenu()
    {
        AudioController.Instance.ButtonTap();
        UIManager.Instance.MenuScreen.OpenSelf();
    }

    #endregion
}
