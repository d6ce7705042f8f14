/*
 * Provides one editable player-name row, owned by either CreateGameScreen or GameSettingsModal.
 * Every call that needs the owner checks whether ScreenManager's current screen is
 * CreateGameScreen and otherwise uses GameSettingsModal. Load gives the row an unused default name
 * and leaves it transparent until FadeIn. Editing slides the owner for the keyboard and slides it
 * back when the edit completes. DeleteItem removes the row from its owner first, then collapses it
 * and destroys it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasGroup))]
public class PlayerListItem : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] string defaultPlayerName = "Player {0}";

    [Header("References")]
    [SerializeField] TMP_InputField playerNameInput;
    [SerializeField] RectTransform rectTransform;

    private CanvasGroup _canvasGroup; public CanvasGroup CanvasGroup => _canvasGroup == null ? _canvasGroup = GetComponent<CanvasGroup>() : _canvasGroup;
    /// <summary>
    /// Holds the last accepted name, which is restored if an edit leaves the field blank.
    /// </summary>
    private string prevName;

    public TMP_InputField InputField => playerNameInput;
    public string PlayerName { get => playerNameInput.text; set => playerNameInput.text = value; }

    /// <summary>
    /// The list's count seeds the number. For example, a list of 2 items yields "Player 3" unless
    /// that name is taken.
    /// </summary>
    public void Load(List<PlayerListItem> playerNames)
    {
        playerNameInput.text = GetNewPlayerName(playerNames.Count, playerNames);
        prevName = playerNameInput.text;
        CanvasGroup.alpha = 0;
    }

    public void ActivateInputField()
    {
        playerNameInput.ActivateInputField();
        if (UIManager.Instance.ScreenManager.CurrentScreen == UIManager.Instance.CreateGameScreen)
        {
            UIManager.Instance.CreateGameScreen.SlideForKeyboard(rectTransform, true);
        }
        else
        {
            UIManager.Instance.GameSettingsModal.SlideForKeyboard(rectTransform, true);
        }
    }

    public void DeleteItem()
    {
        if (UIManager.Instance.ScreenManager.CurrentScreen == UIManager.Instance.CreateGameScreen)
        {
            UIManager.Instance.CreateGameScreen.RemovePlayer(this);
        }
        else
        {
            UIManager.Instance.GameSettingsModal.RemovePlayer(this);
        }
        StartCoroutine(CR_FadeAndDestroy());
    }

    public void FadeIn()
    {
        CanvasGroup.interactable = true;
        CanvasGroup.DOKill();
        gameObject.SetActive(true);
        CanvasGroup.DOFade(1, 0.2f).SetDelay(0.1f);
    }

    public void FadeOut()
    {
        CanvasGroup.interactable = false;
        CanvasGroup.DOKill();
        CanvasGroup.DOFade(0, 0.1f);
    }

    /// <summary>
    /// Alpha fades out in 0.05 seconds while the height shrinks to 0 over 0.1 seconds. The parent
    /// layout is rebuilt every frame of the shrink so the rows below move up with it.
    /// </summary>
    private IEnumerator CR_FadeAndDestroy()
    {
        CanvasGroup.interactable = false;
        CanvasGroup.DOFade(0, 0.05f);
        rectTransform.DOSizeDelta(new Vector2(rectTransform.sizeDelta.x, 0), 0.1f);

        float time = 0;
        while (time < 0.1f)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(transform.parent as RectTransform);
            time += Time.deltaTime;
            yield return new WaitForEndOfFrame();
        }

        Destroy(gameObject);
    }

    public void OnNameChangeComplete()
    {
        // An empty or whitespace-only name is rejected by reverting to prevName.
        if (string.IsNullOrWhiteSpace(playerNameInput.text))
        {
            playerNameInput.text = prevName;
        }

        prevName = playerNameInput.text;

        if (UIManager.Instance.ScreenManager.CurrentScreen == UIManager.Instance.CreateGameScreen)
        {
            UIManager.Instance.CreateGameScreen.SlideForKeyboard(rectTransform, false);
        }
        else
        {
            UIManager.Instance.GameSettingsModal.SlideForKeyboard(rectTransform, false);
        }
    }

    /// <summary>
    /// Recursive: if the candidate matches an existing name, the next number is tried. For example,
    /// with 2 rows named "Player 1" and "Player 3", count 2 gives "Player 3", which is taken, so
    /// the result is "Player 4".
    /// </summary>
    private string GetNewPlayerName(int playerCount, List<PlayerListItem> currentPlayers)
    {
        string newName = string.Format(defaultPlayerName, playerCount + 1);
        for (int i = 0; i < currentPlayers.Count; i++)
        {
            if (newName == currentPlayers[i].PlayerName)
            {
                return GetNewPlayerName(playerCount + 1, currentPlayers);
            }
        }
        return newName;
    }
}
