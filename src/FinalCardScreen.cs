/*
 * End-of-game screen whose buttons start a new game or go back to the main menu, clearing spawned
 * cards on the way out; enabling it adds nothing beyond the base screen.
 */
using UnityEngine;
using UnityEngine.UI;
using MivoNor.Utils;
using BralaLor.Serverless;
using MivoNor.UI;

public class FinalCardScreen : UIScreen
{
    #region Unity Functions

    protected override void OnEnable()
    {
        base.OnEnable();
    }

    #endregion

    #region Public Functions

    public void PlayAgain()
    {
        AudioController.Instance.ButtonTap();
        GameManager.Instance.StartGame();
    }

    public void ReturnToMainMenu()
    {
        UIManager.Instance.MenuScreen.OpenSelf();

        AudioController.Instance.ButtonTap();
        CardSpawner.Instance.ClearCards();
    }

    #endregion
}
