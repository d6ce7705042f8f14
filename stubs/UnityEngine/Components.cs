// Stand-in for the Unity engine's built-in components: Animator (parameters, and named states from
// a controller given as data), Camera (orthographic), SpriteRenderer, 2D physics (BoxCollider2D
// picked by Physics2D.OverlapPointAll, Rigidbody2D moving its transform; no collisions), 3D
// Rigidbody and BoxCollider for Physics.Raycast, HingeJoint holding its connected body, and the
// Android bridge of a device with no soft keyboard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Not Unity API: an animator controller given as data. Each layer has states, each reached
    /// while a parameter holds a value (bool or float) or once a trigger is set.
    /// </summary>
    public sealed class AnimatorController : Object
    {
        public sealed class State
        {
            public string name, parameter;
            public object value;
            public bool IsTrigger => value == null;
        }

        public readonly List<string> layers = new List<string>();
        public readonly List<List<State>> states = new List<List<State>>();

        public AnimatorController Layer(string layerName)
        {
            layers.Add(layerName);
            states.Add(new List<State>());
            return this;
        }

        /// <summary>Adds a state to the last layer; a null value means the parameter is a trigger.</summary>
        public AnimatorController AddState(string stateName, string parameter, object value = null)
        {
            states[states.Count - 1].Add(new State { name = stateName, parameter = parameter, value = value });
            return this;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string stateName;
        /// <summary>
        /// Only the bare state name matches here; Unity's IsName also accepts the layer-qualified
        /// path.
        /// </summary>
        public bool IsName(string name) => stateName != null && stateName == name;
    }

    public class Animator : Behaviour
    {
        public AnimatorController controller;
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        private readonly Dictionary<int, string> hashes = new Dictionary<int, string>();
        private readonly Dictionary<int, string> reachedByTrigger = new Dictionary<int, string>();

        /// <summary>
        /// The hash values are not Unity's; they only need to agree with the ids passed back to the
        /// int overloads, which Name turns into the parameter name remembered by a Set call.
        /// </summary>
        public static int StringToHash(string name)
        {
            unchecked
            {
                int h = 17;
                foreach (char c in name) h = h * 31 + c;
                return h;
            }
        }

        private string Name(int hash) => hashes.TryGetValue(hash, out string n) ? n : hash.ToString();
        private void Remember(string name) => hashes[StringToHash(name)] = name;

        /// <summary>Not Unity API: whether a bool parameter has been set, and its value (for the host's printer).</summary>
        public bool TryGetBool(string name, out bool value)
        {
            value = parameters.TryGetValue(name, out object v) && v is bool b && b;
            return v is bool;
        }

        public bool GetBool(string name) => parameters.TryGetValue(name, out object v) && v is bool b && b;
        public bool GetBool(int id) => GetBool(Name(id));
        public float GetFloat(string name) => parameters.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetBool(string name, bool value) { Remember(name); parameters[name] = value; }
        public void SetBool(int id, bool value) => SetBool(Name(id), value);
        public void SetFloat(string name, float value) { Remember(name); parameters[name] = value; }
        /// <summary>
        /// Always false here, because state changes take effect at once, while Unity reports true
        /// while a transition plays.
        /// </summary>
        public bool IsInTransition(int layerIndex) => false;
        public int GetLayerIndex(string layerName) => controller == null ? -1 : controller.layers.IndexOf(layerName);

        public void SetTrigger(string name)
        {
            Remember(name);
            bool used = false;
            for (int i = 0; controller != null && i < controller.states.Count; i++)
            {
                var s = controller.states[i].FirstOrDefault(x => x.IsTrigger && x.parameter == name);
                if (s != null) { reachedByTrigger[i] = s.name; used = true; }
            }
            if (!used) parameters[name] = true;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (controller == null || layerIndex < 0 || layerIndex >= controller.states.Count) return default;
            // The state follows the parameters at once, with no transition and no wait for the
            // next animator update as in Unity.
            var held = controller.states[layerIndex].FirstOrDefault(s => !s.IsTrigger && parameters.TryGetValue(s.parameter, out object v) && v.Equals(s.value));
            if (held != null) return new AnimatorStateInfo { stateName = held.name };
            reachedByTrigger.TryGetValue(layerIndex, out string reached);
            return new AnimatorStateInfo { stateName = reached };
        }

        /// <summary>Back to the entry states when the object is deactivated, as Unity does.</summary>
        internal void Rebind() => reachedByTrigger.Clear();
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main =>
            Host.FindAll<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera"));

        /// <summary>
        /// The camera is treated as orthographic and unrotated; Unity also applies the camera's
        /// rotation and, for a perspective camera, its projection.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2, w = h * aspect;
            return new Vector3(c.x + (p.x / Screen.width - 0.5f) * w, c.y + (p.y / Screen.height - 0.5f) * h, c.z + p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            float h = orthographicSize * 2, w = h * aspect;
            return new Vector3(((p.x - c.x) / w + 0.5f) * Screen.width, ((p.y - c.y) / h + 0.5f) * Screen.height, p.z - c.z);
        }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger;
        public Vector2 offset;
        internal virtual bool OverlapPoint(Vector2 p) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;

        internal override bool OverlapPoint(Vector2 p)
        {
            Vector3 local = transform.InverseTransformPoint(new Vector3(p.x, p.y, transform.position.z)) - (Vector3)offset;
            return Math.Abs(local.x) <= size.x / 2 && Math.Abs(local.y) <= size.y / 2;
        }
    }

    public class Collision2D
    {
        public GameObject gameObject { get; set; }
    }

    public enum RigidbodyType2D { Dynamic = 0, Kinematic = 1, Static = 2 }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float angularVelocity;
        public RigidbodyType2D bodyType = RigidbodyType2D.Dynamic;
        /// <summary>Linear and angular damping per second.</summary>
        public float drag, angularDrag = 0.05f;
        private Vector2? moveTo;
        private float? rotateTo;

        public void MovePosition(Vector2 position) { moveTo = position; }
        public void MoveRotation(float angle) { rotateTo = angle; }

        /// <summary>
        /// No gravity acts and no collisions happen here, unlike Unity's 2D physics, where a
        /// Dynamic body falls by its gravity scale.
        /// </summary>
        internal void Simulate(float dt)
        {
            Vector3 p = transform.position;
            if (moveTo.HasValue) { p = new Vector3(moveTo.Value.x, moveTo.Value.y, p.z); moveTo = null; }
            else if (bodyType != RigidbodyType2D.Static) p += (Vector3)(velocity * dt);
            transform.position = p;
            if (rotateTo.HasValue) { transform.eulerAngles = new Vector3(0, 0, rotateTo.Value); rotateTo = null; }
            else if (angularVelocity != 0 && bodyType != RigidbodyType2D.Static) transform.Rotate(new Vector3(0, 0, angularVelocity * dt));
            if (bodyType == RigidbodyType2D.Dynamic)
            {
                velocity *= 1f / (1f + dt * drag);
                angularVelocity *= 1f / (1f + dt * angularDrag);
            }
        }
    }

    public static class Physics2D
    {
        public static Collider2D[] OverlapPointAll(Vector2 point) =>
            Host.FindAll<BoxCollider2D>().Where(c => c.enabled && c.OverlapPoint(point)).ToArray<Collider2D>();

        internal static void Simulate(float dt)
        {
            foreach (Rigidbody2D body in Host.FindAll<Rigidbody2D>()) body.Simulate(dt);
        }
    }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Nothing ever applies these velocities here and there is no gravity, while Unity's
        /// physics step moves a non-kinematic body by them.
        /// </summary>
        public Vector3 velocity, angularVelocity;
        public bool freezeRotation, isKinematic;
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public void MovePosition(Vector3 p) { transform.position = p; }
        public void MoveRotation(Quaternion q) { transform.rotation = q; }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual bool Raycast(Ray ray, out float distance) { distance = 0; return false; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        internal override bool Raycast(Ray ray, out float distance)
        {
            // Slab test in the collider's local space.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            float tMin = 0, tMax = float.MaxValue;
            float[] os = { o.x, o.y, o.z }, ds = { d.x, d.y, d.z }, hs = { size.x / 2, size.y / 2, size.z / 2 };
            distance = 0;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(ds[i]) < 1e-8f) { if (Math.Abs(os[i]) > hs[i]) return false; continue; }
                float t1 = (-hs[i] - os[i]) / ds[i], t2 = (hs[i] - os[i]) / ds[i];
                tMin = Math.Max(tMin, Math.Min(t1, t2));
                tMax = Math.Min(tMax, Math.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            // A ray starting inside the box hits here at distance 0, while Unity's Raycast does
            // not detect a collider that contains the ray's origin.
            distance = tMin;
            return true;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
        public Rigidbody rigidbody => collider?.attachedRigidbody;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = default;
            float best = float.MaxValue;
            // Every enabled collider is tested with no length limit or layer mask, while Unity's
            // default mask skips the Ignore Raycast layer.
            foreach (Collider c in Host.FindAll<Collider>())
            {
                if (c.enabled && c.Raycast(ray, out float d) && d < best)
                {
                    best = d;
                    hit = new RaycastHit { point = ray.origin + ray.direction * d, collider = c };
                }
            }
            return hit.collider != null;
        }

        /// <summary>The 3D physics step: joints hold their connected bodies (there is no other simulation).</summary>
        internal static void Simulate(float dt)
        {
            foreach (Joint joint in Host.FindAll<Joint>()) joint.Hold(dt);
        }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody;
        public Vector3 anchor, connectedAnchor;

        /// <summary>A physics step: a non-kinematic connected body is moved so its connected anchor lies on this
        /// joint's anchor, and its velocity is that move over the step.</summary>
        internal void Hold(float dt)
        {
            if (connectedBody == null || connectedBody.isKinematic) return;
            Vector3 move = transform.TransformPoint(anchor) - connectedBody.transform.TransformPoint(connectedAnchor);
            connectedBody.position += move;
            connectedBody.velocity = move / dt;
        }
    }

    public class HingeJoint : Joint { }

    /// <summary>The Android bridge of a device whose visible frame is the whole screen.</summary>
    public class AndroidJavaObject : IDisposable
    {
        private int height;
        public AndroidJavaObject(string className, params object[] args) { }

        public void Call(string methodName, params object[] args)
        {
            if (methodName == "getWindowVisibleDisplayFrame" && args.Length == 1 && args[0] is AndroidJavaObject rect)
                rect.height = Screen.height;
        }

        public ReturnType Call<ReturnType>(string methodName, params object[] args) =>
            methodName == "height" ? (ReturnType)(object)height : (ReturnType)(object)new AndroidJavaObject(methodName);

        public FieldType Get<FieldType>(string fieldName) => (FieldType)(object)new AndroidJavaObject(fieldName);
        public FieldType GetStatic<FieldType>(string fieldName) => (FieldType)(object)new AndroidJavaObject(fieldName);
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
