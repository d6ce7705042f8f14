/*
 * Extras menu with a back action and a button that opens an external web page and logs a
 * linkClicked analytics event tagged with this screen and the link.
 */
using UnityEngine;
using MivoNor.Utils;
using MivoNor.UI;
using TMPro;
using UnityEngine.UI;
using BralaLor.Serverless;
using Firebase.Analytics;

public class ExtrasScreen : UIScreen
{
    #region Public Functions

    public void ReturnToMainMenu()
    {
        AudioController.Instance.ButtonTap();
        UIManager.Instance.MenuScreen.OpenSelf();
    }

    public void OpenToWebsite()
    {
        AudioController.Instance.ButtonTap();
        Application.OpenURL("http://partygame.example");

        // Parameters tie the click to the Extras screen and the opened link.
        Parameter[] parameters =
        {
            new Parameter("location", "Extras"),
            new Parameter("url", "http://partygame.example")
        };

        FirebaseAnalytics.LogEvent("linkClicked", parameters);

    }

    #endregion
}
