/*
 * Support types for RSG promises: handler records that pair a callback with an IRejectable, the
 * three promise states, and the TimeData passed to timer predicates.
 */
using System;

namespace RSG
{
    public struct ProgressHandler
    {
        public Action<float> callback;
        public IRejectable rejectable;
    }

    public struct RejectHandler
    {
        public Action<Exception> callback;
        public IRejectable rejectable;
    }

    public enum PromiseState
    {
        Pending = 0,
        Rejected = 1,
        Resolved = 2
    }

    public struct TimeData
    {
        public float elapsedTime;
        public float deltaTime;
        public int elapsedUpdates;
    }
}
