/*
 * Handles the about screen's buttons. One button returns to the main menu, and the others open an
 * external web page through the shared OpenURL helper. That helper plays the tap sound, hands the
 * address to Application.OpenURL and logs a Firebase "linkClicked" event tagged with location
 * "About" and the address.
 */
using MivoNor.UI;
using MivoNor.Utils;
using UnityEngine;
using Firebase.Analytics;

public class AboutScreen : UIScreen
{
    #region Public Methods

    public void ReturnToMainMenu()
    {
        AudioController.Instance.ButtonTap();
        UIManager.Instance.MenuScreen.OpenSelf();
    }

    #endregion Public Methods

    #region First Buttons Methods

    public void OpenToWebsite()
    {
        OpenURL("http://cardgame.example");
    }

    public void OpenToInstagram()
    {
        OpenURL("https://www.instagram.com/examplecardgame/");
    }

    public void OpenToFacebook() 
    {
        OpenURL("https://www.facebook.com/examplecardgame/");
    }
    private void OpenURL(string url) {
        AudioController.Instance.ButtonTap();
        Application.OpenURL(url);
        Parameter[] parameters = new Parameter[]
        {
            new Parameter("location", "About"),
            new Parameter("url", url)
        };
        FirebaseAnalytics.LogEvent("linkClicked", parameters);
    }

    #endregion First Buttons Methods
}
