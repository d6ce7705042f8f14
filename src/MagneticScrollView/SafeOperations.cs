/*
 * Thin static wrappers around Unity object creation, cloning, destruction and AddComponent. Every
 * NewGameObject overload funnels into the four-argument one, which parents the new object without
 * keeping its world position.
 */
using UnityEngine;

namespace MagneticScrollView
{
    // Provide alternative method for accessing unity game object components and instantiating game objects
    public static class SafeOperations
    {
        // Instantiate new GameObject
        public static GameObject NewGameObject(string name)
        {
            // An empty type array is not null, so the main overload still calls the GameObject
            // constructor that takes a component list.
            return NewGameObject(name, null, new System.Type[0]);
        }

        public static GameObject NewGameObject(string name, Transform parent)
        {
            // A null components array makes the main overload use the name-only constructor.
            return NewGameObject(name, parent, (System.Type[])null);
        }

        public static GameObject NewGameObject(string name, params System.Type[] components)
        {
            return NewGameObject(name, null, components);
        }

        public static GameObject NewGameObject(string name, Transform parent, params System.Type[] components)
        {
            GameObject gameObject;
            if(components != null)
                gameObject = new GameObject(name, components);
            else
                gameObject = new GameObject(name);
            // With worldPositionStays false the local values are kept, so a new object sits at its
            // parent's origin; a null parent leaves it at the scene root.
            gameObject.transform.SetParent(parent, false);
            return gameObject;
        }

        // Clone an existing game object
        public static GameObject Instantiate(GameObject target, Transform parent)
        {
            // The clone is created at the root and then reparented with worldPositionStays false,
            // so its root-level position becomes its local position under parent.
            GameObject clone = Instantiate(target);
            clone.transform.SetParent(parent, false);
            return clone;
        }
        public static GameObject Instantiate(GameObject target)
        {
            return Object.Instantiate(target);
        }

        // Destroy an instantiated game object
        public static void Destroy(Object obj)
        {
            Object.Destroy(obj);
        }

        public static T SafeAddComponent<T>(this GameObject gameObject) where T : Component
        {
            return gameObject.AddComponent<T>();
        }

    }
}
