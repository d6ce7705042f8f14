// Stand-in for DOTween's shortcut extensions (ShortcutExtensions, DOTweenModuleUI,
// DOTweenModuleSprite and DOTween Pro's TMP_Text module): DOxxx methods on engine components.
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        /// <summary>Kills the tweens whose target is this component; returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false) => DOTween.Kill(target, complete);

        private static Tweener Float(Component c, float end, float dur, Func<float> get, Action<float> set) =>
            DOTween.To(c, dur, () => { float s = get(); return k => set(s + (end - s) * k); });

        private static Tweener Vec(Component c, Vector3 end, float dur, Func<Vector3> get, Action<Vector3> set) =>
            DOTween.To(c, dur, () => { Vector3 s = get(); return k => set(s + (end - s) * k); });

        public static Tweener DOMove(this Transform t, Vector3 end, float dur) => Vec(t, end, dur, () => t.position, v => t.position = v);
        public static Tweener DOScale(this Transform t, float end, float dur) => Vec(t, Vector3.one * end, dur, () => t.localScale, v => t.localScale = v);

        /// <summary>Scale swings around its start value, vibrato times over the duration, and ends at the start value.</summary>
        public static Tweener DOShakeScale(this Transform t, float dur, float strength, int vibrato, float randomness, bool fadeOut) =>
            DOTween.To(t, dur, () =>
            {
                Vector3 s = t.localScale;
                // The randomness argument is ignored in this stub, and all axes move together
                // along one sine. DOTween's shake uses randomness to vary the direction of each
                // shake.
                return k => t.localScale = k >= 1 ? s : s + Vector3.one * (strength * (fadeOut ? 1 - k : 1) * Mathf.Sin(k * vibrato * 2 * Mathf.PI));
            }, Ease.Linear);

        public static Tweener DOLocalRotate(this Transform t, Vector3 end, float dur, RotateMode mode = RotateMode.Fast) =>
            DOTween.To(t, dur, () =>
            {
                Quaternion s = t.localRotation;
                Vector3 e = s.eulerAngles;
                Vector3 d = new Vector3(Mathf.DeltaAngle(e.x, end.x), Mathf.DeltaAngle(e.y, end.y), Mathf.DeltaAngle(e.z, end.z));
                if (mode == RotateMode.LocalAxisAdd) return k => t.localRotation = s * Quaternion.Euler(end * k);
                return k => t.localRotation = Quaternion.Euler(e + d * k);
            });

        public static Tweener DOAnchorPos(this RectTransform r, Vector2 end, float dur) =>
            Vec(r, end, dur, () => r.anchoredPosition, v => r.anchoredPosition = v);
        public static Tweener DOAnchorPosY(this RectTransform r, float end, float dur) =>
            Float(r, end, dur, () => r.anchoredPosition.y, v => r.anchoredPosition = new Vector2(r.anchoredPosition.x, v));
        public static Tweener DOSizeDelta(this RectTransform r, Vector2 end, float dur) =>
            Vec(r, end, dur, () => r.sizeDelta, v => r.sizeDelta = v);

        public static Tweener DOFade(this CanvasGroup g, float end, float dur) => Float(g, end, dur, () => g.alpha, v => g.alpha = v);
        public static Tweener DOFade(this Image g, float end, float dur) => Float(g, end, dur, () => g.color.a, v => g.color.a = v);
        public static Tweener DOFade(this TMP_Text g, float end, float dur) => Float(g, end, dur, () => g.color.a, v => g.color.a = v);
        public static Tweener DOFade(this SpriteRenderer g, float end, float dur) => Float(g, end, dur, () => g.color.a, v => g.color.a = v);

        public static Tweener DOHorizontalNormalizedPos(this ScrollRect s, float end, float dur) =>
            Float(s, end, dur, () => s.horizontalNormalizedPosition, v => s.horizontalNormalizedPosition = v);
        public static Tweener DOVerticalNormalizedPos(this ScrollRect s, float end, float dur) =>
            Float(s, end, dur, () => s.verticalNormalizedPosition, v => s.verticalNormalizedPosition = v);
    }
}
