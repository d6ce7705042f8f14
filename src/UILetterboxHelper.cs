/*
 * Sizes this RectTransform to a letterboxed area inside the UIManager's rect. The screen's aspect
 * is clamped to a landscape or portrait range, and the result is written as a height. Start reads
 * the parent size once and calls OnAspectChanged. ScreenSizeRatio reports the share of each axis
 * kept.
 */
using UnityEngine;
using UnityEngine.UI;
using MivoNor.Utils;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class UILetterboxHelper : MonoBehaviour
{
	#region LANDSCAPE SETTINGS
	[Header("Settings")]
	public Vector2 landscapeMinAspectRatio = new Vector2(3, 2);
	public Vector2 landscapeMaxAspectRatio = new Vector2(16, 9);
	#endregion

	#region PORTRAIT SETTINGS
	public Vector2 portraitMinAspectRatio = new Vector2(9, 16);
	public Vector2 portraitMaxAspectRatio = new Vector2(2, 3);
	#endregion

	private RectTransform rectTransform;
	/// <summary>
	/// Static, so every instance shares the rect taken from the first one to start.
	/// </summary>
	private static RectTransform parentRectTransform;
	private float camAspect = 1f;

	private float screenWidth;
	private float screenHeight;

	private Vector2 screenSizeRatio;
	public Vector2 ScreenSizeRatio => screenSizeRatio;

	protected void Start()
	{
		rectTransform = GetComponent<RectTransform>();

		if (parentRectTransform == default)
		{
			parentRectTransform = UIManager.Instance.GetComponent<RectTransform>();
		}

		// Stretches horizontally and centres vertically, so sizeDelta.y is the absolute height.
		rectTransform.anchorMin = new Vector2(0, 0.5f);
		rectTransform.anchorMax = new Vector2(1, 0.5f);

		screenWidth = parentRectTransform.sizeDelta.x;
		screenHeight = parentRectTransform.sizeDelta.y;

		OnAspectChanged();
	}

	protected void OnValidate()
	{
		#region CLAMP
		// Keeps the divisions in ComputeCameraAspect away from zero.
		if (landscapeMinAspectRatio.x < 0.01f) landscapeMinAspectRatio.x = 0.01f;
		if (landscapeMinAspectRatio.y < 0.01f) landscapeMinAspectRatio.y = 0.01f;

		if (landscapeMaxAspectRatio.x < 0.01f) landscapeMaxAspectRatio.x = 0.01f;
		if (landscapeMaxAspectRatio.y < 0.01f) landscapeMaxAspectRatio.y = 0.01f;

		if (portraitMinAspectRatio.x < 0.01f) portraitMinAspectRatio.x = 0.01f;
		if (portraitMinAspectRatio.y < 0.01f) portraitMinAspectRatio.y = 0.01f;

		if (portraitMaxAspectRatio.x < 0.01f) portraitMaxAspectRatio.x = 0.01f;
		if (portraitMaxAspectRatio.y < 0.01f) portraitMaxAspectRatio.y = 0.01f;
		#endregion
	}

	private void ComputeCameraAspect(float screenAspect)
	{
		float minAspect;
		float maxAspect;

		// An aspect of exactly 1 uses the portrait range.
		if (screenAspect > 1f)
		{
			minAspect = landscapeMinAspectRatio.x / landscapeMinAspectRatio.y;
			maxAspect = landscapeMaxAspectRatio.x / landscapeMaxAspectRatio.y;

			camAspect = Mathf.Clamp(screenAspect, minAspect, maxAspect);
			return;
		}

		minAspect = portraitMinAspectRatio.x / portraitMinAspectRatio.y;
		maxAspect = portraitMaxAspectRatio.x / portraitMaxAspectRatio.y;

		camAspect = Mathf.Clamp(screenAspect, minAspect, maxAspect);
	}

	private void OnAspectChanged()
	{
		float aspect = screenWidth / screenHeight;
		ComputeCameraAspect(aspect);

		bool wider = aspect > camAspect;
		Rect currentRect = rectTransform.rect;
		// 2400x1080 gives 2.22, clamped to 1.78. This is wider, so the ratio is 0.8, the width is
		// 1920 and the height stays 1080. 1024x768 gives 1.33, raised to 1.5. That is narrower, so
		// the ratio is 0.889 and the height becomes 683.
		var widthToHeightRatio = wider ? (camAspect / aspect) : (aspect / camAspect);

		currentRect.width = (wider ? widthToHeightRatio : 1) * screenWidth;
		currentRect.height = (wider ? 1 : widthToHeightRatio) * screenHeight;

		screenSizeRatio = new Vector2(currentRect.width / screenWidth, currentRect.height / screenHeight);

		// Only the height is applied. The computed width is used only in screenSizeRatio.
		rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, currentRect.height);
	}
}
