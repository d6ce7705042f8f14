/*
 * Extension methods that collect transforms carrying any of the given tags by walking the
 * hierarchy depth-first, each parent before its children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MivoNor.Utils
{
    public static class TransformExtensions
    {
        public static List<Transform> FindChildrenByTag(this Transform trans, bool includeSelf, params string[] tags)
        {
            Func<Transform, bool> hasTag = delegate (Transform t)
            {
                return tags.Any(tag => t.tag.Equals(tag));
            };

            List<Transform> toRet = new List<Transform>();
            Action<Transform> recurseIntoChild = null;
            // The delegate is declared first and assigned after so it can call itself for each
            // child.
            recurseIntoChild = delegate (Transform t)
            {
                if (hasTag(t)) toRet.Add(t);
                foreach (Transform child in t) recurseIntoChild(child);
            };

            // Starting the search from root
            if (trans)
                //Search children recursively - (only self and children)
            {
                if (includeSelf)
                    recurseIntoChild(trans);
                else
                    foreach (Transform child in trans)
                        recurseIntoChild(child);
            }
            return toRet;
        }

        public static List<Transform> FindChildrenByTag(this Transform trans, params string[] tags)
        {
             // The shorter overload includes the starting transform itself in the search.
             return FindChildrenByTag(trans, true, tags);
        }
    }
}
