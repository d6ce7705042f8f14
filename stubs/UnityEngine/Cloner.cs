// Stand-in for the Unity engine's Instantiate: clones a GameObject tree with new component
// instances whose serialized fields (public or [SerializeField]) are copied, references into the
// cloned tree remapped to the clones, lists, arrays, [Serializable] classes and UnityEvent
// persistent listeners too; then Awake and OnEnable run when the clone lands active in the scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                CopyFields(so, copy, new Dictionary<Object, Object>(), typeof(ScriptableObject));
                copy.name = so.name + "(Clone)";
                return (T)(object)copy;
            }
            GameObject source = original is Component c ? c.gameObject : (GameObject)(object)original;
            var map = new Dictionary<Object, Object>();
            GameObject clone;
            bool wasCreating = Host.CreatingAssets;
            Host.CreatingAssets = false;
            try { clone = CloneTree(source, map); }
            finally { Host.CreatingAssets = wasCreating; }
            clone.name = source.name + "(Clone)";
            foreach (var pair in map.ToArray())
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map, typeof(Component));

            Transform t = clone.transform, s = source.transform;
            if (parent != null)
            {
                if (worldPositionStays) { t.SetParentQuiet(parent); t.position = s.position; t.rotation = s.rotation; }
                else t.SetParentQuiet(parent);
            }
            else { t.position = s.position; t.rotation = s.rotation; }
            if (!Host.Loading && clone.activeInHierarchy) Host.Activate(clone);
            return original is Component ? (T)(object)map[original] : (T)(object)clone;
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            bool rect = source.transform is RectTransform;
            var go = new GameObject(source.name, rect ? new[] { typeof(RectTransform) } : new Type[0]);
            go.tag = source.tag;
            go.layer = source.layer;
            if (!source.activeSelf) go.SetActiveQuiet(false);
            map[source] = go;
            map[source.transform] = go.transform;
            Transform st = source.transform, t = go.transform;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            if (st is RectTransform sr && t is RectTransform r)
            {
                r.sizeDelta = sr.sizeDelta; r.anchorMin = sr.anchorMin; r.anchorMax = sr.anchorMax; r.pivot = sr.pivot;
            }
            foreach (Component c in source.components.Skip(1))
            {
                if (c.destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.Attach(go);
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children)
                CloneTree(child.gameObject, map).transform.SetParentQuiet(t);
            foreach (Component copy in go.components.Skip(1)) Host.ComponentAddedQuiet(copy);
            return go;
        }

        internal static bool IsSerialized(FieldInfo f) =>
            !f.IsStatic && !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

        /// <summary>Copies the serialized fields declared between the object's type and <paramref name="stop"/>.</summary>
        private static void CopyFields(object from, object to, Dictionary<Object, Object> map, Type stop)
        {
            if (from is Behaviour fb && to is Behaviour tb) tb.enabledQuiet = fb.enabled;
            for (Type type = from.GetType(); type != null && type != stop && type != typeof(object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (IsSerialized(f) && Serializable(f.FieldType)) f.SetValue(to, CloneValue(f.GetValue(from), map));
        }

        /// <summary>
        /// A list or array whose elements are themselves lists or arrays passes this test and is
        /// deep-copied, while Unity does not serialize nested containers and leaves such a field
        /// out of the copy.
        /// </summary>
        private static bool Serializable(Type t) =>
            t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.IsValueType && t.IsSerializable
            || t.IsArray && t.GetArrayRank() == 1 && Serializable(t.GetElementType())
            || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0])
            || t.IsClass && t.IsSerializable && !t.IsGenericType && !t.IsAbstract && t.Namespace != "System" && !typeof(Delegate).IsAssignableFrom(t)
            || typeof(UnityEventBase).IsAssignableFrom(t);

        private static object CloneValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case string _: return value;
                case UnityEventBase e:
                    var ev = (UnityEventBase)Activator.CreateInstance(e.GetType(), true);
                    ev.persistent = e.persistent.Select(p => new UnityEventBase.PersistentCall
                        { target = (Object)CloneValue(p.target, map), methodName = p.methodName, arguments = p.arguments }).ToList();
                    return ev;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CloneValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CloneValue(item, map));
                    return copy;
                case AnimationCurve curve: return new AnimationCurve((Keyframe[])curve.keys.Clone());
            }
            Type t = value.GetType();
            if (t.IsValueType) return value;
            object obj = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(value, obj, map, typeof(object));
            return obj;
        }
    }
}
