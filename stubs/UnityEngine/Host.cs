// Stand-in for the Unity player itself (not Unity API): the host program's side of the engine.
// It holds the scene's objects, sends the lifecycle messages by reflection as Unity does, runs the
// player loop one frame at a time, and carries the output channel that log lines, sounds, opened
// URLs and analytics are printed through.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Host
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Object> pendingDestroy = new List<Object>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> messages = new Dictionary<(Type, string, int), MethodInfo>();
        private static readonly object printLock = new object();
        private static int loadDepth;

        /// <summary>Every line the game printed (log, sound, url, analytics, haptic), as printed.</summary>
        public static event Action<string> Output;
        /// <summary>Per-frame work of outside libraries (tweens), run after coroutines and before LateUpdate.</summary>
        public static event Action Tweens;
        /// <summary>True while prefab assets are built: new objects stay out of the scene.</summary>
        public static bool CreatingAssets { get; set; }
        public static bool Loading => loadDepth > 0;
        public static LoopContext Context { get; private set; } = new LoopContext();

        public static void Print(string line)
        {
            lock (printLock) Output?.Invoke(line);
        }

        /// <summary>
        /// Builds a scene: objects made by <paramref name="build"/> get no messages until it returns;
        /// then every active object gets Awake and OnEnable, in the order the objects were made.
        /// </summary>
        public static void LoadScene(Action build)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            loadDepth++;
            try { build(); }
            finally { loadDepth--; CreatingAssets = false; }
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null && go.InScene && go.activeInHierarchy) Activate(go);
        }

        /// <summary>Makes a prefab asset: it and the objects made under it get no messages until instantiated.</summary>
        public static GameObject CreateAsset(string name, params Type[] components)
        {
            bool was = CreatingAssets;
            CreatingAssets = true;
            try { return new GameObject(name, components); }
            finally { CreatingAssets = was; }
        }

        /// <summary>Unloads the scene (OnDisable and OnDestroy, as Unity sends them) and clears the loop, for a new scene.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            foreach (GameObject go in objects) { go.destroyed = true; foreach (Component c in go.components) c.destroyed = true; }
            Coroutine.running.Clear();
            objects.Clear(); behaviours.Clear(); pendingDestroy.Clear();
            Time.Reset();
            Input.Reset();
            Context = new LoopContext();
            SynchronizationContext.SetSynchronizationContext(Context);
        }

        /// <summary>Every root object, prefab assets included.</summary>
        public static GameObject[] AllRoots() => objects.Where(o => o.transform.parent == null && !o.destroyed).ToArray();

        internal static void Register(GameObject go) => objects.Add(go);

        internal static IEnumerable<Component> SceneComponents() =>
            objects.Where(o => o.InScene).SelectMany(o => o.components).Where(c => !c.destroyed);

        /// <summary>Active objects of the scene, in the order they were made.</summary>
        public static IEnumerable<GameObject> SceneObjects => objects.Where(o => o.InScene && o.activeInHierarchy);

        public static T[] FindAll<T>(bool includeInactive = false) =>
            objects.Where(o => o.InScene && (includeInactive || o.activeInHierarchy)).SelectMany(o => o.GetComponents<T>()).ToArray();

        // ---- messages ----

        internal static MethodInfo FindMessage(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (messages.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == args);
                if (found != null) break;
            }
            return messages[key] = found;
        }

        internal static object Invoke(MonoBehaviour target, MethodInfo method, params object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
        }

        private static void Send(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMessage(mb.GetType(), name, 0);
            if (m != null) Invoke(mb, m);
        }

        /// <summary>Sends a message with arguments to every awake behaviour on an active object (OnApplicationPause, ...).</summary>
        public static void SendToAll(string name, params object[] args)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) continue;
                MethodInfo m = FindMessage(mb.GetType(), name, args.Length);
                if (m != null) Invoke(mb, m, args);
            }
        }

        private static bool Live(MonoBehaviour mb) => !mb.destroyed && mb.gameObject.InScene && mb.gameObject.activeInHierarchy;

        internal static void ComponentAdded(Component c)
        {
            if (!(c is MonoBehaviour mb)) return;
            behaviours.Add(mb);
            if (!Loading && Live(mb)) Wake(mb);
        }

        /// <summary>Registers a cloned behaviour; Instantiate wakes the whole clone once it is placed.</summary>
        internal static void ComponentAddedQuiet(Component c)
        {
            if (c is MonoBehaviour mb) behaviours.Add(mb);
        }

        private static void Wake(MonoBehaviour mb)
        {
            if (!mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (mb.enabled && !mb.onEnableSent && Live(mb))
            {
                mb.onEnableSent = true;
                Send(mb, "OnEnable");
            }
        }

        /// <summary>An object became active in the scene: Awake (first time) and OnEnable down its tree.</summary>
        internal static void Activate(GameObject go)
        {
            if (Loading || !go.InScene) return;
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
                if (go.activeInHierarchy) Wake(mb);
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            if (!go.InScene) return;
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) Deactivate(child.gameObject);
            foreach (MonoBehaviour mb in go.components.OfType<MonoBehaviour>().ToArray())
            {
                Coroutine.StopAll(mb);
                if (mb.onEnableSent) { mb.onEnableSent = false; Send(mb, "OnDisable"); }
            }
            foreach (Animator a in go.GetComponents<Animator>()) a.Rebind();
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (Loading || !Live(mb) || !mb.awoken) return;
            if (mb.enabled && !mb.onEnableSent) { mb.onEnableSent = true; Send(mb, "OnEnable"); }
            else if (!mb.enabled && mb.onEnableSent) { mb.onEnableSent = false; Send(mb, "OnDisable"); }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj)
        {
            if (obj is GameObject || obj is Component) { if (!pendingDestroy.Contains(obj)) pendingDestroy.Add(obj); }
            else obj.destroyed = true;
        }

        private static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parent?.children.Remove(go.transform);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb && mb.onEnableSent) { mb.onEnableSent = false; Send(mb, "OnDisable"); }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutine.StopAll(mb);
                if (mb.awoken) Send(mb, "OnDestroy");
                behaviours.Remove(mb);
            }
            c.destroyed = true;
        }

        // ---- the loop ----

        /// <summary>Runs one frame: Start, FixedUpdate and physics, Update, posted callbacks, coroutines,
        /// tweens, LateUpdate, end-of-frame resumes, then the pending Destroy calls.</summary>
        public static void Step()
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            Time.Advance();
            RunStarts();
            Dispatch("FixedUpdate");
            Physics2D.Simulate(Time.fixedDeltaTime);
            Physics.Simulate(Time.fixedDeltaTime);
            Coroutine.Resume(Coroutine.Wait.FixedUpdate);
            RunStarts();
            Dispatch("Update");
            Context.RunPosted();
            Coroutine.Resume(Coroutine.Wait.NextFrame);
            Tweens?.Invoke();
            Dispatch("LateUpdate");
            Coroutine.Resume(Coroutine.Wait.EndOfFrame);
            Input.EndFrame();
            foreach (Object o in pendingDestroy.ToArray()) DestroyNow(o);
            pendingDestroy.Clear();
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames; i++) Step();
        }

        /// <summary>Runs the frames of so many seconds of game time.</summary>
        public static void Run(float seconds) => Step(Math.Max(1, (int)Math.Ceiling(seconds / Time.deltaTime - 1e-3)));

        /// <summary>Steps frames until the condition holds, up to a limit in real seconds (for network replies).</summary>
        public static bool RunUntil(Func<bool> condition, float realSeconds = 10)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(realSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Step();
                Thread.Sleep(1);
            }
            return true;
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (mb.started || !mb.awoken || !mb.enabled || !Live(mb)) continue;
                mb.started = true;
                MethodInfo m = FindMessage(mb.GetType(), "Start", 0);
                if (m == null) continue;
                object r = Invoke(mb, m);
                if (r is System.Collections.IEnumerator e) mb.StartCoroutine(e);
            }
        }

        private static void Dispatch(string name)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
            {
                if (!mb.started || !mb.enabled || !Live(mb)) continue;
                MethodInfo m = FindMessage(mb.GetType(), name, 0);
                if (m != null) Invoke(mb, m);
            }
        }
    }

    /// <summary>The loop thread's SynchronizationContext: posted callbacks run on the loop each frame.</summary>
    public sealed class LoopContext : SynchronizationContext
    {
        private readonly ConcurrentQueue<(SendOrPostCallback, object)> posted = new ConcurrentQueue<(SendOrPostCallback, object)>();
        public override void Post(SendOrPostCallback d, object state) => posted.Enqueue((d, state));
        public override void Send(SendOrPostCallback d, object state) => d(state);
        public override SynchronizationContext CreateCopy() => this;

        internal void RunPosted()
        {
            int n = posted.Count;
            for (int i = 0; i < n && posted.TryDequeue(out var item); i++)
            {
                try { item.Item1(item.Item2); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
