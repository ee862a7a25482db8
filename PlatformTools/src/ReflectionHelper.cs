using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace PlatformTools
{
    public static class ReflectionHelper
    {
        /// <summary>
        /// Values of the type's public constants of type T, in declaration order.
        /// </summary>
        public static IEnumerable<T> GetAllPublicConstantValues<T>(Type type)
        {
            return type.GetFields(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                .Where(f => f.IsLiteral && !f.IsInitOnly && f.FieldType == typeof(T))
                .Select(f => (T)f.GetRawConstantValue());
        }
    }
}
