/*
 * Swaps a button between its label and a loading indicator, locking input while loading.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LoadingButton : MonoBehaviour
{
	#region REFERENCES
	[Header("Elements")]
	[SerializeField] private GameObject labelContainer;
	[SerializeField] private GameObject loadingContainer;
	#endregion

	private Button _button;
	public Button Button
	{
		get
		{
			// Fetched on first use, so the property works even if called before any Awake.
			if (_button == default)
			{
				_button = GetComponent<Button>();
			}
			return _button;
		}
	}

	public bool interactable
	{
		get => Button.interactable;
		set => Button.interactable = value;
	}

	public void SetLoading(bool isLoading)
	{
		// Writes the same flag as the interactable property, so whichever call runs last decides.
		Button.interactable = !isLoading;
		labelContainer.SetActive(!isLoading);
		loadingContainer.SetActive(isLoading);
	}
}
