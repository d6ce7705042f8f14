// Stand-in for Prime31's TouchKit: the hidden behaviour that reads the host's touches each frame
// and feeds the registered gesture recognizers, and the recognizers' base class. A recognizer
// follows one finger from Began until Ended or Canceled (or until the finger is no longer reported).
using System;
using System.Collections.Generic;
using UnityEngine;

public class TouchKit : MonoBehaviour
{
  private static TouchKit instance;
  private readonly List<TKAbstractGestureRecognizer> recognizers = new List<TKAbstractGestureRecognizer>();

  // Made on first use as a scene object; made again after its scene was reset.
  private static TouchKit Instance => instance != null ? instance : instance = new GameObject("TouchKit").AddComponent<TouchKit>();

  public static void addGestureRecognizer(TKAbstractGestureRecognizer recognizer)
  {
    if (!Instance.recognizers.Contains(recognizer)) Instance.recognizers.Add(recognizer);
  }

  public static void removeGestureRecognizer(TKAbstractGestureRecognizer recognizer)
  {
    if (instance != null) instance.recognizers.Remove(recognizer);
  }

  private void Update()
  {
    Touch[] touches = Input.touches;
    foreach (TKAbstractGestureRecognizer r in recognizers.ToArray()) r.Feed(touches);
  }
}

public abstract class TKAbstractGestureRecognizer
{
  protected const float StillDistance = 15f, HoldTime = 0.5f, SwipeDistance = 50f, SwipeTime = 0.5f;

  public TKGestureRecognizerState state = TKGestureRecognizerState.Possible;
  /// <summary>Where the finger went down and where it is now (or was released), in screen pixels.</summary>
  public Vector2 startPoint, endPoint;

  private int finger = -1;
  private float startTime;
  /// <summary>The farthest the finger has been from startPoint.</summary>
  protected float maxDistance;
  protected float Duration => Time.time - startTime;

  internal void Feed(Touch[] touches)
  {
    if (finger < 0)
    {
      foreach (Touch t in touches)
        if (t.phase == TouchPhase.Began)
        {
          finger = t.fingerId;
          startPoint = endPoint = t.position;
          startTime = Time.time;
          maxDistance = 0;
          state = TKGestureRecognizerState.Began;
          return;
        }
      return;
    }
    int i = Array.FindIndex(touches, t => t.fingerId == finger);
    if (i >= 0 && touches[i].position != endPoint)
    {
      endPoint = touches[i].position;
      maxDistance = Math.Max(maxDistance, Vector2.Distance(startPoint, endPoint));
      Moved();
    }
    if (i >= 0 && touches[i].phase < TouchPhase.Ended) { Held(); return; }
    finger = -1;
    Ended(i >= 0 && touches[i].phase == TouchPhase.Ended);
  }

  protected virtual void Moved() { }
  protected virtual void Held() { }
  /// <summary>The finger left: released normally, or canceled.</summary>
  protected abstract void Ended(bool released);

  /// <summary>Ends a continuous gesture; true if it had been recognized.</summary>
  protected bool Finish()
  {
    bool was = state == TKGestureRecognizerState.RecognizedAndStillRecognizing;
    state = TKGestureRecognizerState.FailedOrEnded;
    return was;
  }
}
