/*
 * Resizes the Canvas's RectTransform each time the component is enabled so its width tracks the
 * main camera's aspect while its height stays at the design value; the target aspect comes from
 * designSize, or from the rect's current size when designSize is left at zero.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MivoNor.UI.Utils
{
    [RequireComponent(typeof(Canvas))]
    public class CanvasAspectScaler : MonoBehaviour {
        
        [SerializeField]
        private Vector2 designSize;

        protected void OnEnable()
        {
            ScaleRect();
        }

        /// <summary>
        /// Scale a rect to match a given aspect
        /// </summary>
        public void ScaleRect()
        {
            var rt = GetComponent<RectTransform>();
            float targetAspect;

            // First, store the default values
            if (designSize != Vector2.zero)
            {
                targetAspect = designSize.x / designSize.y;
            }
            else
            {
                targetAspect = rt.rect.width / rt.rect.height;
            }

            // With no camera tagged MainCamera the rect is left unchanged.
            if (Camera.main == null)
            {
                Debug.LogWarning("[CanvasAspectScaler]::No main camera found!");
                return;
            }
            //Current aspect
            float windowAspect = Camera.main.aspect;

            //Scale height
            float scaleHeight = targetAspect / windowAspect;

            // Example: designSize 1080x1920 gives a target of 0.5625; a 0.75 window gives
            // scaleHeight 0.75, so width becomes 1440, and 1440/1920 matches the window.
            if (designSize != Vector2.zero)
                rt.sizeDelta = new Vector2(designSize.x / scaleHeight, designSize.y);
            else
                rt.sizeDelta = new Vector2(rt.rect.width / scaleHeight, rt.rect.height);
        }
    }
}
