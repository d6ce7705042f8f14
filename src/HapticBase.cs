/*
 * Base for haptic backends: report whether haptics are supported, and fire feedback by HapticType.
 */
using MivoNor.Extensions;
using UnityEngine;

public abstract class HapticBase : MonoBehaviour
{
    #region PUBLIC METHODS

    public abstract bool HasHapticSupport();

    public abstract void Trigger(HapticType type);
    #endregion

}
