using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// Methods that extend DOTween settings when used in conjunction with other Unity Classes,
    /// and YieldInstructions used when working with coroutines
    /// </summary>
    public static class DOTweenCYInstruction
    {
        /// <summary>
        /// Waits until the tween has finished<para></para>
        /// Used in Unity coroutines as <code>yield return tween.WaitForCompletion();</code>.<para></para>
        /// If the tween is killed before WaitForCompletion is over, the wait is exited (so you don't get stuck waiting for an invalid tween)
        /// </summary>
        public class WaitForCompletion : CustomYieldInstruction
        {
            private readonly Tween t;
            
            #pragma warning disable 1591
            public override bool keepWaiting
            {
                get { return t.active && !t.IsComplete(); }
            }
            #pragma warning restore 1591
            public WaitForCompletion(Tween tween)
            {
                // The tween must be non-null; keepWaiting reads it on every check.
                t = tween;
            }
        }

        /// <summary>
        /// Waits until the tween has been rewinded<para></para>
        /// Used in Unity coroutines as <code>yield return tween.WaitForRewind();</code>.<para></para>
        /// If the tween is killed before WaitForRewind is over, the wait is exited (so you don't get stuck waiting for an invalid tween)
        /// </summary>
        public class WaitForRewind : CustomYieldInstruction
        {
            private readonly Tween t;
            
            #pragma warning disable 1591
            public override bool keepWaiting
            {
                // Keeps waiting until played once and back at position 0; e.g. position 0.5 with
                // no completed loops gives 0.5 > 0.
                get { return t.active && (!t.playedOnce || t.position*(t.CompletedLoops() + 1) > 0); }
            }
            #pragma warning restore 1591
            public WaitForRewind(Tween tween)
            {
                t = tween;
            }
        }

        /// <summary>
        /// Waits until the tween has been killed.<para></para>
        /// Used in Unity coroutines as <code>yield return tween.WaitForKill();</code>
        /// </summary>
        public class WaitForKill : CustomYieldInstruction
        {
            private readonly Tween t;
            
            #pragma warning disable 1591
            public override bool keepWaiting
            {
                get { return t.active; }
            }
            #pragma warning restore 1591
            public WaitForKill(Tween tween)
            {
                t = tween;
            }
        }

        /// <summary>
        /// Waits until the tween has elapsed the given amount of loops<para></para>
        /// Used in Unity coroutines as <code>yield return tween.WaitForElapsedLoops(loops);</code>.<para></para>
        /// If the tween is killed before WaitForElapsedLoops is over, the wait is exited (so you don't get stuck waiting for an invalid tween)
        /// </summary>
        public class WaitForElapsedLoops : CustomYieldInstruction
        {
            private readonly Tween t;
            private readonly int elapsedLoops;
            
            #pragma warning disable 1591
            public override bool keepWaiting
            {
                // An elapsedLoops of 0 or less ends the wait at once.
                get { return t.active && t.CompletedLoops() < elapsedLoops; }
            }
            #pragma warning restore 1591
            public WaitForElapsedLoops(Tween tween, int elapsedLoops)
            {
                t = tween;
                this.elapsedLoops = elapsedLoops;
            }
        }

        /// <summary>
        /// Waits until the tween is at the given position (loop excluded)<para></para>
        /// Used in Unity coroutines as <code>yield return tween.WaitForPosition(position);</code>.<para></para>
        /// If the tween is killed before WaitForPosition is over, the wait is exited (so you don't get stuck waiting for an invalid tween)
        /// </summary>
        public class WaitForPosition : CustomYieldInstruction
        {
            private readonly Tween t;
            private readonly float position;
            
            #pragma warning disable 1591
            public override bool keepWaiting
            {
                // Position is scaled by completed loops + 1: a target of 1.0 with position 0.6
                // still waits at 0 loops (0.6) and ends after one loop (1.2).
                get { return t.active && (t.position * (t.CompletedLoops() + 1)) < position; }
            }
            #pragma warning restore 1591
            public WaitForPosition(Tween tween, float position)
            {
                t = tween;
                this.position = position;
            }
        }

        /// <summary>
        /// Waits until the tween has started<para></para>
        /// Used in Unity coroutines as <code>yield return tween.WaitForStart();</code><para></para>
        /// (Even if the tween has a delay, the WaitForStart will return AFTER that delay has elapsed)
        /// </summary>
        public class WaitForStart : CustomYieldInstruction
        {
            private readonly Tween t;
            
            #pragma warning disable 1591
            public override bool keepWaiting
            {
                get { return t.active && !t.playedOnce; }
            }
            #pragma warning restore 1591

            public WaitForStart(Tween tween)
            {
                t = tween;
            }
        }
    }
}
