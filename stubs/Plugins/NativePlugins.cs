// Stand-ins for the small native plug-ins: UniPasteBoard (the clipboard), NativePicker (a native
// number picker that the host answers), a haptic device for HapticBase, and PaperPlaneTools.Alert.
using System;
using UnityEngine;

public static class UniPasteBoard
{
  public static string GetClipBoardString() => GUIUtility.systemCopyBuffer ?? "";
}

/// <summary>A number picker: Show opens it (replacing an open one); the host answers with Answer.</summary>
public class NativePicker : MonoBehaviour
{
  public Action<string> OnResponse;

  public bool IsOpen { get; private set; }
  public int Min { get; private set; }
  public int Max { get; private set; }
  public int Current { get; private set; }

  public void Show(int min, int max, int current)
  {
    Min = min;
    Max = max;
    Current = current;
    IsOpen = true;
  }

  /// <summary>The user picks n: false (and still open) if nothing is open or n is outside Min..Max.</summary>
  public bool Answer(int n)
  {
    if (!IsOpen || n < Min || n > Max) return false;
    IsOpen = false;
    OnResponse?.Invoke(n.ToString());
    return true;
  }
}

/// <summary>The phone's vibration motor: it has support and prints `haptic <type>`.</summary>
public class HapticDevice : HapticBase
{
  public override bool HasHapticSupport() => true;
  public override void Trigger(HapticType type) => Host.Print("haptic " + type);
}

namespace PaperPlaneTools
{
  public class Alert { }
}
