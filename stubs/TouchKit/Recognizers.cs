// Stand-in for Prime31's TouchKit recognizers: tap, pan, long press and swipe, with the plain
// rules of stubs/TouchKit/TouchKit.cs (15 px counts as still, 0.5 s as a hold, 50 px as a swipe).
using System;
using UnityEngine;

/// <summary>Released within 0.5 s, having stayed within 15 px.</summary>
public class TKTapRecognizer : TKAbstractGestureRecognizer
{
  public event Action<TKTapRecognizer> gestureRecognizedEvent;

  protected override void Ended(bool released)
  {
    state = TKGestureRecognizerState.FailedOrEnded;
    if (!released || Duration >= HoldTime || maxDistance >= StillDistance) return;
    state = TKGestureRecognizerState.Recognized;
    gestureRecognizedEvent?.Invoke(this);
  }
}

/// <summary>Recognized on each move once the finger is 15 px away; complete on release.</summary>
public class TKPanRecognizer : TKAbstractGestureRecognizer
{
  public event Action<TKPanRecognizer> gestureRecognizedEvent, gestureCompleteEvent;

  protected override void Moved()
  {
    if (maxDistance < StillDistance) return;
    state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
    gestureRecognizedEvent?.Invoke(this);
  }

  protected override void Ended(bool released)
  {
    if (Finish()) gestureCompleteEvent?.Invoke(this);
  }
}

/// <summary>Recognized once held within 15 px for 0.5 s; complete on release.</summary>
public class TKLongPressRecognizer : TKAbstractGestureRecognizer
{
  public event Action<TKLongPressRecognizer> gestureRecognizedEvent, gestureCompleteEvent;

  protected override void Held()
  {
    if (state != TKGestureRecognizerState.Began || Duration < HoldTime || maxDistance >= StillDistance) return;
    state = TKGestureRecognizerState.RecognizedAndStillRecognizing;
    gestureRecognizedEvent?.Invoke(this);
  }

  protected override void Ended(bool released)
  {
    if (Finish()) gestureCompleteEvent?.Invoke(this);
  }
}

/// <summary>Released within 0.5 s, 50 px or more from the start; the direction is the dominant axis.</summary>
public class TKSwipeRecognizer : TKAbstractGestureRecognizer
{
  public event Action<TKSwipeRecognizer> gestureRecognizedEvent;
  public TKSwipeDirection completedSwipeDirection;

  protected override void Ended(bool released)
  {
    state = TKGestureRecognizerState.FailedOrEnded;
    Vector2 d = endPoint - startPoint;
    if (!released || Duration >= SwipeTime || d.magnitude < SwipeDistance) return;
    completedSwipeDirection = Math.Abs(d.x) > Math.Abs(d.y)
      ? (d.x > 0 ? TKSwipeDirection.Right : TKSwipeDirection.Left)
      : (d.y > 0 ? TKSwipeDirection.Up : TKSwipeDirection.Down);
    state = TKGestureRecognizerState.Recognized;
    gestureRecognizedEvent?.Invoke(this);
  }
}
