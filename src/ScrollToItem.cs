using MivoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls its ScrollRect so an item of the content sits in the middle of the viewport.
/// </summary>
public class ScrollToItem : MonoBehaviour
{
	[SerializeField] private ScrollRect scrollRect;

	public void CentreOnItem(RectTransform item)
	{
		// UnityUtils.CenterOnItem answers the vertical position only; the horizontal one puts the
		// item's centre at the viewport's centre.
		scrollRect.verticalNormalizedPosition = UnityUtils.CenterOnItem(item, scrollRect, false);

		RectTransform content = scrollRect.content;
		float viewWidth = scrollRect.viewport.rect.width;
		float scrollWidth = content.rect.width - viewWidth;
		float itemX = content.InverseTransformPoint(item.TransformPoint(item.rect.center)).x - content.rect.xMin;
		scrollRect.horizontalNormalizedPosition = scrollWidth > 0 ? Mathf.Clamp01((itemX - viewWidth / 2) / scrollWidth) : 0;
	}
}
