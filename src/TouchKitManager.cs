/*
 * Turns TouchKit gesture callbacks into static events, so other code can subscribe without a
 * reference to this component or its recognizers. Awake hooks each recognizer's callbacks to its
 * event once. OnEnable and OnDisable then add and remove those same four recognizer instances from
 * TouchKit, so the events fire only while the component is enabled.
 */
using System;
using UnityEngine;

/// <summary>
/// Registers TouchKit's tap, pan, long-press and swipe recognizers while enabled and re-raises
/// them as static events. Positions are in screen pixels; a swipe's direction is an exact unit
/// vector.
/// </summary>
public class TouchKitManager : MonoBehaviour
{
  #region EVENTS
  public static event Action<Vector2> OnTap;
  public static event Action<TKPanRecognizer> OnPan;
  public static event Action<TKPanRecognizer> OnPanComplete;
  public static event Action<Vector2> OnLongPress;
  public static event Action OnPressComplete;
  public static event Action<Vector2, Vector2, Vector2> OnSwipe;
  #endregion

  #region EVENT METHODS
  /// <summary>
  /// Runs once per component. Enabling and disabling only add the kept recognizers to TouchKit or
  /// remove them, so toggling never stacks duplicate handlers.
  /// </summary>
  protected void Awake()
  {
    tap.gestureRecognizedEvent += r => OnTap?.Invoke(r.endPoint);
    pan.gestureRecognizedEvent += r => OnPan?.Invoke(r);
    pan.gestureCompleteEvent += r => OnPanComplete?.Invoke(r);
    // Long presses report where the press began, while taps report where the touch ended.
    longPress.gestureRecognizedEvent += r => OnLongPress?.Invoke(r.startPoint);
    longPress.gestureCompleteEvent += r => OnPressComplete?.Invoke();
    swipe.gestureRecognizedEvent += r => OnSwipe?.Invoke(r.startPoint, r.endPoint, SwipeVector(r.completedSwipeDirection));
  }

  protected void OnEnable()
  {
    TouchKit.addGestureRecognizer(tap);
    TouchKit.addGestureRecognizer(pan);
    TouchKit.addGestureRecognizer(longPress);
    TouchKit.addGestureRecognizer(swipe);
  }

  protected void OnDisable()
  {
    TouchKit.removeGestureRecognizer(tap);
    TouchKit.removeGestureRecognizer(pan);
    TouchKit.removeGestureRecognizer(longPress);
    TouchKit.removeGestureRecognizer(swipe);
  }
  #endregion

  #region PRIVATE METHODS
  /// <summary>
  /// Maps each cardinal direction to an axis unit vector, with Up as positive y; for example, Left
  /// gives (-1, 0). Any other value gives Vector2.zero.
  /// </summary>
  private static Vector2 SwipeVector(TKSwipeDirection direction)
  {
    switch (direction)
    {
      case TKSwipeDirection.Left: return new Vector2(-1f, 0f);
      case TKSwipeDirection.Right: return new Vector2(1f, 0f);
      case TKSwipeDirection.Up: return new Vector2(0f, 1f);
      case TKSwipeDirection.Down: return new Vector2(0f, -1f);
      default: return Vector2.zero;
    }
  }
  #endregion

  #region PRIVATE FIELDS
  private readonly TKTapRecognizer tap = new TKTapRecognizer();
  private readonly TKPanRecognizer pan = new TKPanRecognizer();
  private readonly TKLongPressRecognizer longPress = new TKLongPressRecognizer();
  private readonly TKSwipeRecognizer swipe = new TKSwipeRecognizer();
  #endregion
}
