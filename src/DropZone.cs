/*
 * While a pointer drags an object that has a Draggable, pressing over or entering this zone sets
 * that object's ParentToReturnTo to this transform, and leaving it clears the field to null. A
 * drop released here sets it to this transform as well. Dragged objects without a Draggable are
 * ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropZone : MonoBehaviour, IDropHandler, IEventSystemHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
	public void OnPointerDown(PointerEventData eventData)
	{
		// Null when nothing is being dragged, so a plain press does nothing.
		if (eventData.pointerDrag == default)
		{
			return;
		}

		Draggable draggable = eventData.pointerDrag.GetComponent<Draggable>();
		if (draggable != default)
		{
			draggable.ParentToReturnTo = transform;
		}
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (eventData.pointerDrag == default)
		{
			return;
		}

		Draggable draggable = eventData.pointerDrag.GetComponent<Draggable>();
		if (draggable != default)
		{
			draggable.ParentToReturnTo = transform;
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (eventData.pointerDrag == default)
		{
			return;
		}

		Draggable draggable = eventData.pointerDrag.GetComponent<Draggable>();
		if (draggable != default)
		{
			// Cleared only on exit, so the last zone entered wins until the pointer leaves it.
			draggable.ParentToReturnTo = default;
		}
	}

	public void OnDrop(PointerEventData eventData)
	{
		Draggable draggable = eventData.pointerDrag.GetComponent<Draggable>();
		if (draggable != default)
		{
			draggable.ParentToReturnTo = transform;
		}
	}
}
