/*
 * Shows a toast-style message whose background colour depends on its type, opens and closes it
 * through the animator's IsOpen flag, and hides it after a timeout, on a downward swipe, or
 * through Dismiss. One coroutine field tracks the pending auto-dismiss, and every show or hide
 * path stops it first so an older timer cannot close a newer message.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;


public class MessageController : MonoBehaviour {

  public enum MessageType { Notification, Error }


  [Header("Settings")]
  [SerializeField] private Color redMessageColour;
  [SerializeField] private Color purpleMessageColour;

  [Header("References")]
  [SerializeField] private Image bgImage;
  [SerializeField] private Animator animator;
  [SerializeField] private TextMeshProUGUI messageLabel;
  [SerializeField] private Button onTapButton;

  private bool isShowing;
  private bool canHide;
  private Coroutine coroutine;
  private UnityEngine.Events.UnityAction buttonOnTap;



  protected void OnEnable() {
    TouchKitManager.OnSwipe += OnSwipe;
    // Each enable starts the message in the closed state.
    Dismiss();
  }



  protected void OnDisable() {
    TouchKitManager.OnSwipe -= OnSwipe;
  }



  private void OnSwipe(Vector2 startPosition, Vector2 endPosition, Vector2 direction) {
    // Only an exact straight-down direction of (0, -1) counts, and only while a message with a
    // timeout is showing, so messages shown with timeToLive of zero or less ignore swipes.
    if (isShowing && canHide && direction == new Vector2(0f, -1f)) {
      onTapButton.interactable = false;
      Dismiss();
    }
  }



  // PUBLIC METHODS

  public void ShowMessage(string message, MessageType type = MessageType.Notification, float timeToLive = 5f, UnityEngine.Events.UnityAction onTap = null) {
    CheckAndStopCoroutine();
    switch (type) {
      case MessageType.Notification:
        bgImage.color = purpleMessageColour;
        break;
      case MessageType.Error:
        bgImage.color = redMessageColour;
        AudioController.Instance.ErrorMessage();
        break;
      default:
        bgImage.color = purpleMessageColour;
        break;
    }
    messageLabel.text = message;
    gameObject.SetActive(true);
    // A timeToLive of zero or less starts no timer, so the message stays up until Dismiss is
    // called.
    if (timeToLive > 0f) {
      canHide = true;
      coroutine = StartCoroutine(CR_ShowMessage(timeToLive));
    } else {
      canHide = false;
    }
    isShowing = true;

    animator.SetBool("IsOpen", true);

    onTapButton.interactable = true;
    // Clearing first keeps a tap from running the previous message's callback.
    onTapButton.onClick.RemoveAllListeners();
    if (onTap != null) {
      // Tapping stops the auto-dismiss timer before the callback runs, so the message stays open
      // unless the callback hides it.
      UnityEngine.Events.UnityAction _onTap = () => {
        CheckAndStopCoroutine();
        onTap();
      };
      onTapButton.onClick.AddListener(_onTap);
    }
  }



  public void Dismiss() {
    isShowing = false;
    animator.SetBool("IsOpen", false);
    CheckAndStopCoroutine();
  }



  // COROUTINES

  private IEnumerator CR_ShowMessage(float timeToLive) {
    yield return new WaitForSeconds(timeToLive);
    Dismiss();
  }



  // HELPERS

  private void CheckAndStopCoroutine() {
    if (coroutine != null) {
      StopCoroutine(coroutine);
      coroutine = null;
    }
  }
}
