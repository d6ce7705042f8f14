/*
 * A serializable UnityEvent with a GameObject argument, so listeners can be wired in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace MagneticScrollView {
    [System.Serializable]
    public class SelectionChangeEvent : UnityEvent<GameObject> {}
}
