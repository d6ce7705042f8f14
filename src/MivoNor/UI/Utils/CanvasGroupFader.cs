/*
 * Fades a CanvasGroup's alpha toward a target over time through a coroutine, makes the group
 * non-interactable whenever the target is zero, and raises OnFadeIn or OnFadeOut when a timed fade
 * completes. FadeTo sits behind all four public fade methods; lastTargetAlpha records the most
 * recent target so repeat requests are ignored and disabling mid-fade can snap to it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MivoNor.UI.Utils
{
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupFader : MonoBehaviour
    {
        public delegate void CanvasFadeDelegate();
        public event CanvasFadeDelegate OnFadeIn;
        public event CanvasFadeDelegate OnFadeOut;

        private CanvasGroup _canvasGroup;

        private CanvasGroup canvasGroup
        {
            get
            {
                if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>();
                return _canvasGroup;
            }
        }

        public float fadeDuration = 0.2f;
        public float targetAlpha = 1f;

        /// <summary>
        /// Target of the latest fade, set when the fade starts; it begins equal to targetAlpha, so
        /// FadeIn does nothing until a different target has been requested.
        /// </summary>
        private float lastTargetAlpha;
        private bool isFading = false;

        protected void Awake()
        {
            lastTargetAlpha = targetAlpha;
        }

        protected void OnDisable()
        {
            // A fade cut short by disabling ends at once at its target alpha
            StopAllCoroutines();
            isFading = false;
            canvasGroup.alpha = lastTargetAlpha;
        }

        protected void OnDestroy()
        {
            OnFadeIn = null;
            OnFadeOut = null;
        }

        public void FadeIn()
        {
            FadeTo(targetAlpha, fadeDuration);
        }
        public void FadeOut()
        {
            FadeTo(0f, fadeDuration);
        }

        public void FadeInOverDuration(float duration)
        {
            FadeTo(targetAlpha, duration);
        }
        public void FadeOutOverDuration(float duration)
        {
            FadeTo(0f, duration);
        }

        public void FadeTo(float toAlpha, float duration)
        {
            // A request for the same target is dropped even if a fade toward it is still running
            // or the alpha was changed elsewhere.
            if (toAlpha == lastTargetAlpha)
                return;

            if (isFading)
            {
                StopAllCoroutines();
            }
            if (duration != 0)
            {
                StartCoroutine(CR_Fade(canvasGroup.alpha, toAlpha, duration));
            }
            else
            {
                canvasGroup.alpha = toAlpha;
                lastTargetAlpha = toAlpha;
            }
            _canvasGroup.interactable = toAlpha != 0;
        }

        private IEnumerator CR_Fade(float fromAlpha, float toAlpha, float duration)
        {
            isFading = true;
            lastTargetAlpha = toAlpha;
            float speed = 1f / duration;
            // Example: duration 0.2 gives speed 5; at 60 frames per second t rises about 0.083 per
            // frame, so the fade takes about 12 frames before the final snap below.
            for (float t = 0f; t < 1f; t += Time.deltaTime * speed)
            {
                canvasGroup.alpha = Mathf.Lerp(fromAlpha, toAlpha, t);
                yield return null;
            }
            canvasGroup.alpha = toAlpha;
            isFading = false;
            if (fromAlpha > toAlpha)
            {
                if (OnFadeOut != null) OnFadeOut();
            }
            else
            {
                if (OnFadeIn != null) OnFadeIn();
            }
        }
    }
}
