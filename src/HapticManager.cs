using UnityEngine;

/// <summary>
/// Hands haptics to the device's HapticBase, and only when the device supports them.
/// </summary>
public class HapticManager : SaveableSingleton<HapticManager>
{
	[SerializeField] private HapticBase device;

	public void Trigger(HapticType type)
	{
		if (device != null && device.HasHapticSupport()) device.Trigger(type);
	}
}
