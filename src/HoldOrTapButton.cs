using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Reports whether the pointer is held down on it; leaving it or disabling it ends the hold.
/// </summary>
public class HoldOrTapButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
	public bool IsHoldingDown { get; private set; }

	public void OnPointerDown(PointerEventData eventData) => IsHoldingDown = true;

	public void OnPointerUp(PointerEventData eventData) => IsHoldingDown = false;

	public void OnPointerExit(PointerEventData eventData) => IsHoldingDown = false;

	protected void OnDisable() => IsHoldingDown = false;
}
