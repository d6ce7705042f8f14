/*
 * Maps enum members to integer codes taken from each member's ServerEnum attribute, and maps codes
 * back to members.
 */
using UnityEngine;
using System;

namespace MivoNor.Utils
{
    public static class ServerEnumExtensions
    {

        #region ENUM_TO_SERVER_METHODS

        public static int ToServer(this Enum val)
        {
            return val.GetAttribute<ServerEnum>().ServerVal;
        }

        public static Enum FromServer<T>(this int val) where T : IFormattable, IConvertible, IComparable
        {
            foreach (Enum t in Enum.GetValues(typeof(T)))
            {
                if (t.ToServer() == val)
                {
                    return t;
                }
            }
            // When no member carries the code, falls back to the first value Enum.GetValues
            // returns.
            return (Enum)Enum.GetValues(typeof(T)).GetValue(0);
        }
        #endregion
    }
}
