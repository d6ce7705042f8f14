/*
 * Small helpers for animation curves and scroll views.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MivoNor.Utils
{
    // Extension of the Unity API. Collection of handy functions.
    public static class UnityUtils
    {

        /// Get the associated Time parameter of the last key of the current curve
        /// <returns> The time associated with the last keyframe </returns>
        public static float GetCurveTime(this AnimationCurve curve)
        {
            // AnimationCurve keeps its keys ordered by time, so the last key marks where the curve
            // ends; an empty curve gives 0.
            if (curve.keys.Length == 0)
            {
                return 0.0f;
            }
            return curve.keys[curve.keys.Length - 1].time;
        }

        // Scrollrect to a target item
        public static float CenterOnItem(RectTransform target, ScrollRect scrollRect, bool inverted)
        {
            // Works out the vertical normalized scroll position that brings target toward the
            // middle of the viewport and returns it. It doesn't move the ScrollRect, and the
            // horizontal value is computed but not returned.
            Vector2 viewportLocalPosition = scrollRect.viewport.rect.size * 0.5f;

            Vector2 contentSize = scrollRect.content.rect.size;

            // Converts the target's anchored position from its parent's space into content space,
            // then shifts it by a quarter of the item's size.
            Vector3 itemLocalPosition = scrollRect.content.InverseTransformPoint(target.parent.TransformPoint(target.anchoredPosition));
            itemLocalPosition += new Vector3(target.rect.size.x, target.rect.size.y, 0) * 0.25f;

            Vector2 itemNormalizedPosition = new Vector2(itemLocalPosition.x / (contentSize.x - viewportLocalPosition.x), Mathf.Abs(itemLocalPosition.y / -(contentSize.y + (inverted ? viewportLocalPosition.y : -viewportLocalPosition.y))));

            itemNormalizedPosition.x = Mathf.Clamp01(itemNormalizedPosition.x);
            itemNormalizedPosition.y = Mathf.Clamp01(itemNormalizedPosition.y);

            // Unless inverted is set, the value is flipped, because a vertical position of 1 is
            // the top of the content.
            if (!inverted) itemNormalizedPosition.y = 1.0f - itemNormalizedPosition.y;

            Vector3 targetNormalizedPosition = new Vector2(viewportLocalPosition.x / contentSize.x, viewportLocalPosition.y / contentSize.y);

            itemNormalizedPosition.x -= (1.0f - itemNormalizedPosition.x) * targetNormalizedPosition.x;
            itemNormalizedPosition.y += itemNormalizedPosition.y * targetNormalizedPosition.y;

            itemNormalizedPosition.x = Mathf.Clamp01(itemNormalizedPosition.x);
            itemNormalizedPosition.y = Mathf.Clamp01(itemNormalizedPosition.y);

            return itemNormalizedPosition.y;
        }
    }
}
