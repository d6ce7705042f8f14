// Stand-in for the Unity engine's coroutines and yield instructions (Coroutine, WaitForSeconds,
// WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, WaitUntil, WaitWhile). The player
// loop in Host.cs resumes them at the points of the frame Unity does.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { NextFrame, Seconds, EndOfFrame, FixedUpdate, Child }

        internal static readonly List<Coroutine> running = new List<Coroutine>();
        private readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private Coroutine parent, child;
        private Wait wait;
        private float resumeTime;
        private int yieldFrame;
        internal bool done;

        private Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; this.routine = routine; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, Coroutine parent)
        {
            var c = new Coroutine(owner, routine) { parent = parent };
            running.Add(c);
            c.Advance();
            return c;
        }

        internal void Stop()
        {
            if (done) return;
            done = true;
            running.Remove(this);
            if (wait == Wait.Child && child != null && child.parent == this) child.Stop();
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.ToArray())
                if (c.owner == (object)owner) c.Stop();
        }

        /// <summary>Runs the routine to its next yield and records what it waits for.</summary>
        private void Advance()
        {
            bool more;
            try { more = routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (done) return;
            if (!more) { Finish(); return; }
            object y = routine.Current;
            yieldFrame = Time.frameCount;
            child = null;
            switch (y)
            {
                case WaitForSeconds s: wait = Wait.Seconds; resumeTime = Time.time + s.seconds; break;
                case WaitForEndOfFrame _: wait = Wait.EndOfFrame; break;
                case WaitForFixedUpdate _: wait = Wait.FixedUpdate; break;
                case Coroutine c: wait = Wait.Child; child = c; if (c.done) wait = Wait.NextFrame; break;
                case IEnumerator e: wait = Wait.Child; child = Start(owner, e, this); if (child.done) wait = Wait.NextFrame; break;
                default: wait = Wait.NextFrame; break;
            }
        }

        private void Finish()
        {
            done = true;
            running.Remove(this);
            foreach (Coroutine c in running.ToArray())
                if (c.wait == Wait.Child && c.child == this && !c.done) c.Advance();
        }

        /// <summary>Resumes every coroutine waiting for this point of the frame.</summary>
        internal static void Resume(Wait point)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done || c.wait == Wait.Child) continue;
                bool due = point == Wait.NextFrame
                    ? (c.wait == Wait.NextFrame && c.yieldFrame < Time.frameCount) || (c.wait == Wait.Seconds && Time.time >= c.resumeTime - 1e-5f)
                    : c.wait == point && (point != Wait.EndOfFrame || c.yieldFrame <= Time.frameCount);
                if (due) c.Advance();
            }
        }
    }
}
