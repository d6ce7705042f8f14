/*
 * Shown when the final King is drawn. Load plays its sound, writes either a message naming the
 * player or a generic one, flags that all Kings are shown, and opens the screen. Players can then
 * restart, resume the current game if cards remain, or return to the menu.
 */
using MivoNor.UI;
using MivoNor.Utils;
using TMPro;
using UnityEngine;

public class FinalKingScreen : UIScreen
{
    #region Inspector Exposed Vars

    [Header("Settings")]

    [SerializeField] private string playerNameString = "The final King has been drawn! Bad Luck {0}";
    [SerializeField] private string noPlayersString = "The final King has been drawn! Drink up!";

    [Header("References")]

    [SerializeField] private TextMeshProUGUI playerNameLabel;
    [SerializeField] private GameObject continueButton;

    #endregion

    #region Public Functions

    public void Load(int cardsRemaining, string playerName = "")
    {
        AudioController.Instance.CardDrawFinalKing();

        // With 0 cards left the continue button is hidden, since there is nothing to resume.
        continueButton.SetActive(cardsRemaining != 0);
        // Whitespace-only names count as none; "Player 2" gives "...Bad Luck Player 2" with the
        // default format.
        playerNameLabel.text = string.IsNullOrWhiteSpace(playerName) ? noPlayersString : string.Format(playerNameString, playerName);

        // The flag is set before OpenSelf, so it is already true when the screen opens.
        GameManager.Instance.AllKingsShown = true;
        OpenSelf();
    }

    public void PlayAgain()
    {
        AudioController.Instance.ButtonTap();
        GameManager.Instance.StartGame();
    }

    public void ContinuePlaying()
    {
        AudioController.Instance.ButtonTap();
        UIManager.Instance.InGameScreen.ContinueGame();
    }

    public void ReturnToMainMenu()
    {
        AudioController.Instance.ButtonTap();
        UIManager.Instance.MenuScreen.OpenSelf();
        CardSpawner.Instance.ClearCards();
    }

    #endregion
}
