// Stand-in for DOTween's core (DG.Tweening): Tween, Tweener, TweenCallback, Ease, RotateMode, the
// DOTween manager and the chain methods. Tweens run on the engine's frames (Host.Tweens): after its
// delay a tween reads its start value, then eases towards its end over its duration.
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace DG.Tweening.Plugins.Options { }

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public enum Ease { Linear, OutQuad, InOutCubic, OutExpo }

    public enum RotateMode { Fast, LocalAxisAdd }

    public abstract class Tween
    {
        public TweenCallback onStepComplete;
        internal TweenCallback onComplete;
        internal Object target;
        internal Func<Action<float>> begin; // reads the start value, returns the setter of an eased fraction
        internal Action<float> apply;
        internal float delay, duration, waited;
        internal Ease ease = Ease.OutQuad;
        internal bool complete;
        public bool active { get; internal set; } = true;
        public bool playedOnce { get; internal set; }
        public float position { get; internal set; }

        internal void Start() { playedOnce = true; apply = begin(); }

        internal void Update(float dt)
        {
            if (target == null) { active = false; return; } // destroyed target: killed silently (safe mode)
            if (!playedOnce)
            {
                waited += dt;
                if (waited < delay - 1e-4f) return;
                dt = waited - delay;
                Start();
            }
            position = Math.Min(position + dt, duration);
            bool end = position >= duration - 1e-4f;
            apply(end ? 1 : Eased(ease, position / duration));
            if (end) Finish();
        }

        internal void Finish()
        {
            position = duration; complete = true; active = false;
            DOTween.Call(onStepComplete);
            DOTween.Call(onComplete);
        }

        internal void Stop(bool finish)
        {
            if (!active) return;
            if (!finish) { active = false; return; }
            if (!playedOnce) Start();
            apply(1);
            Finish();
        }

        private static float Eased(Ease e, float x) =>
            e == Ease.Linear ? x
            : e == Ease.OutQuad ? 1 - (1 - x) * (1 - x)
            : e == Ease.InOutCubic ? (x < 0.5f ? 4 * x * x * x : 1 - Mathf.Pow(2 - 2 * x, 3) / 2)
            : x >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * x);
    }

    public abstract class Tweener : Tween { }
    internal sealed class ValueTweener : Tweener { }

    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();

        static DOTween() { Host.Tweens += Update; }

        internal static Tweener To(Object target, float duration, Func<Action<float>> begin, Ease ease = Ease.OutQuad)
        {
            var t = new ValueTweener { target = target, duration = duration, begin = begin, ease = ease };
            tweens.Add(t);
            if (duration <= 0) { t.Start(); t.apply(1); } // shown at once; completes (callbacks) on the next update
            return t;
        }

        internal static int Kill(Object target, bool complete)
        {
            int n = 0;
            foreach (Tween t in tweens.ToArray())
                if (t.active && ReferenceEquals(t.target, target)) { t.Stop(complete); n++; }
            return n;
        }

        /// <summary>Kills every tween (a new scene).</summary>
        public static void KillAll()
        {
            foreach (Tween t in tweens) t.active = false;
            tweens.Clear();
        }

        internal static void Call(TweenCallback callback)
        {
            try { callback?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static void Update()
        {
            foreach (Tween t in tweens.ToArray())
            {
                if (!t.active) continue;
                try { t.Update(Time.deltaTime); }
                catch (Exception e) { t.active = false; Debug.LogException(e); }
            }
            tweens.RemoveAll(t => !t.active);
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.ease = ease; return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween => t; // tweens play as soon as they are made
        public static void Kill(this Tween t, bool complete = false) => t.Stop(complete);
        public static bool IsComplete(this Tween t) => t.complete;
        /// <summary>
        /// Gives 1 once complete and 0 before, since tweens in this stub never loop; DOTween counts
        /// each finished loop.
        /// </summary>
        public static int CompletedLoops(this Tween t) => t.complete ? 1 : 0;
    }
}
