// Stand-in for UnityEngine.Events: UnityEvent with runtime listeners and persistent listeners
// (a target object and a method name, as a scene file stores them; Instantiate remaps the targets).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    /// <summary>
    /// Raising an event calls each persistent listener by reflection on its target's type. The
    /// search walks base types for a method with that name whose parameters fit the arguments, and
    /// retries with no arguments. Runtime delegates run after that. An exception thrown by a
    /// listener is logged through Debug.LogException, and the remaining listeners still run.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        /// <summary>A listener wired in the inspector; fixed arguments, if any, replace the event's.</summary>
        [Serializable]
        public sealed class PersistentCall
        {
            public Object target;
            public string methodName;
            public object[] arguments;
        }

        internal List<PersistentCall> persistent = new List<PersistentCall>();
        protected readonly List<Delegate> runtime = new List<Delegate>();

        /// <summary>Not Unity API: wires a persistent listener, as the scene file would.</summary>
        public void AddPersistentListener(Object target, string methodName, params object[] arguments) =>
            persistent.Add(new PersistentCall { target = target, methodName = methodName, arguments = arguments.Length > 0 ? arguments : null });

        /// <summary>Not Unity API: whether a persistent listener calls that method on that target.</summary>
        public bool IsWiredTo(Object target, string methodName) =>
            persistent.Any(p => p.target == target && p.methodName == methodName);

        public void RemoveAllListeners() => runtime.Clear();

        protected void InvokeAll(params object[] args)
        {
            foreach (PersistentCall call in persistent.ToArray())
            {
                if (call.target == null) continue;
                object[] callArgs = call.arguments ?? args;
                MethodInfo m = FindMethod(call.target.GetType(), call.methodName, callArgs)
                    ?? FindMethod(call.target.GetType(), call.methodName, callArgs = new object[0]);
                if (m == null) throw new MissingMethodException(call.target.GetType().Name, call.methodName);
                Call(() => m.Invoke(call.target, callArgs));
            }
            foreach (Delegate d in runtime.ToArray()) Call(() => d.DynamicInvoke(args));
        }

        private static void Call(Action invoke)
        {
            try { invoke(); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }

        private static MethodInfo FindMethod(Type t, string name, object[] args)
        {
            for (; t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args.Length &&
                        x.GetParameters().Zip(args, (p, a) => a == null || p.ParameterType.IsInstanceOfType(a)).All(ok => ok));
                if (m != null) return m;
            }
            return null;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => runtime.Add(call);
        public void RemoveListener(UnityAction call) => runtime.Remove(call);
        public void Invoke() => InvokeAll();
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => runtime.Add(call);
        public void RemoveListener(UnityAction<T0> call) => runtime.Remove(call);
        public void Invoke(T0 arg0) => InvokeAll(arg0);
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => runtime.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => runtime.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) => InvokeAll(arg0, arg1);
    }
}
