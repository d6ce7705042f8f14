/*
 * Drives a two-state toggle whose shown position is a 0–1 float sent to the Animator's "Value"
 * parameter. The pointer handlers either flip the state on a short tap or let a horizontal drag
 * move the value, and OnDragComplete snaps to the nearer end. SetState stores the on/off result,
 * tells listeners and starts one coroutine that eases sliderValue to 0 or 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[RequireComponent(typeof(RectTransform))]
[RequireComponent(typeof(Animator))]
public class CustomSlider : MonoBehaviour
{
	private const string ANIM_PARAM_NAME = "Value";

	#region SETTINGS
	[Header("Settings")]
	[SerializeField] private float dragSpeed = 10;
	[SerializeField] private bool _interactable = true;
	#endregion

	#region EVENTS
	[Header("Events")]
	public BoolEvent onStateChanged;
	public BoolEvent onInteractivityChanged;
	#endregion

	#region PROPERTIES
	private bool isOn;
	public bool IsOn => isOn;

	/// <summary>
	/// Position in [0,1] that can sit between the ends during a drag or an easing, unlike isOn.
	/// </summary>
	private float sliderValue;
	private Coroutine lerpCoroutine;

	public bool interactable
	{
		get => _interactable;
		set
		{
			// Fires only on a real change, and before the field takes the new value.
			if (_interactable != value && onInteractivityChanged != null) onInteractivityChanged.Invoke(value);
			_interactable = value;
		}
	}
	#endregion

	private RectTransform _rectTransform;
	private Animator _animator;

	private Vector2 clickStartPosition = Vector2.zero;
	/// <summary>
	/// Pointer travel in screen pixels below which a press and release count as a tap.
	/// </summary>
	private const float maxDragDelta = 10;

	protected void Awake()
	{
		_rectTransform = GetComponent<RectTransform>();
		_animator = GetComponent<Animator>();
	}

	protected void OnEnable()
	{
		UpdateAnimator();
	}

	#region EVENT HANDLERS
	public void OnPointerDown(BaseEventData data)
	{
		if (!interactable)
		{
			return;
		}

		PointerEventData pointerEvent = data as PointerEventData;
		clickStartPosition = pointerEvent.position;
	}

	public void OnClick(BaseEventData data)
	{
		if (!interactable)
		{
			return;
		}

		// A press at (100,50) released at (106,50) is 6 apart and toggles. Released at (115,50),
		// it is 15 apart and only the drag result applies.
		if (Vector2.Distance((data as PointerEventData).position, clickStartPosition) < maxDragDelta)
		{
			SetState(!isOn);
		}
	}

	public void OnDrag(BaseEventData data)
	{
		if (!interactable)
		{
			return;
		}

		PointerEventData pointerEvent = data as PointerEventData;

		// Movement while the pointer is outside the slider's rect leaves the value unchanged.
		if (RectTransformUtility.RectangleContainsScreenPoint(_rectTransform, pointerEvent.position, pointerEvent.enterEventCamera))
		{
			sliderValue = Mathf.Clamp01(sliderValue + pointerEvent.delta.x / dragSpeed);
			_animator.SetFloat(ANIM_PARAM_NAME, sliderValue);
		}
	}

	public void OnDragComplete()
	{
		// A value of exactly 0.5 counts as off.
		SetState(sliderValue > 0.5f);
	}
	#endregion

	public void SetState(bool _isOn, bool notifyListeners = true)
	{
		isOn = _isOn;
		float target = isOn ? 1f : 0f;

		// When not interactable or not active in the hierarchy, the value jumps to the end and
		// onStateChanged is not raised, even with notifyListeners true.
		if (!interactable || !gameObject.activeInHierarchy)
		{
			sliderValue = target;
			// An inactive slider picks the value up in OnEnable.
			if (gameObject.activeInHierarchy) UpdateAnimator();
			return;
		}

		UpdateAnimator();

		if (notifyListeners)
		{
			onStateChanged.Invoke(isOn);
		}

		// Stopping the running coroutine keeps two loops from pushing sliderValue in opposite
		// directions.
		if (lerpCoroutine != null)
		{
			StopCoroutine(lerpCoroutine);
		}
		lerpCoroutine = StartCoroutine(CR_LerpValueTo(target));
	}

	private void UpdateAnimator()
	{
		if (_animator == default)
		{
			_animator = GetComponent<Animator>();
		}
		_animator.SetFloat(ANIM_PARAM_NAME, sliderValue);
	}

	private IEnumerator CR_LerpValueTo(float target)
	{
		if (sliderValue < target)
		{
			while (sliderValue < target)
			{
				// At 15 units per second a full 0→1 swing takes about 0.067 s. Min keeps the step
				// from overshooting the target.
				sliderValue = Mathf.Min(target, sliderValue + Time.deltaTime * 15);
				_animator.SetFloat(ANIM_PARAM_NAME, sliderValue);
				yield return null;
			}
		}
		else
		{
			while (sliderValue > target)
			{
				sliderValue = Mathf.Max(target, sliderValue - Time.deltaTime * 15);
				_animator.SetFloat(ANIM_PARAM_NAME, sliderValue);
				yield return null;
			}
		}

		// Pins the exact end value, including when no loop ran because sliderValue already
		// equalled target.
		sliderValue = target;
		_animator.SetFloat(ANIM_PARAM_NAME, sliderValue);
	}
}

[System.Serializable]
public class BoolEvent : UnityEvent<bool> { }
