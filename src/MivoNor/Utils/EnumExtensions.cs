using System;
using System.Reflection;

namespace MivoNor.Utils
{
    /// <summary>
    /// The value an enum member is stored as on the server.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ServerEnum : Attribute
    {
        public int ServerVal { get; private set; }

        public ServerEnum(int serverVal)
        {
            ServerVal = serverVal;
        }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// The attribute on the enum member's field, or null if it has none.
        /// </summary>
        public static T GetAttribute<T>(this Enum value) where T : Attribute
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return field == null ? null : field.GetCustomAttribute<T>();
        }
    }
}
