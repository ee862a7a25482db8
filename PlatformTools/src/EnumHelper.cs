/*
 * Reflection helpers over enum members that read names, DescriptionAttribute and
 * DefaultValueAttribute text, list all values and test flag bits. T is expected to be an enum
 * type; each lookup resolves the member's FieldInfo through its name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;

namespace PlatformTools {
    public class EnumHelper<T> {
        public static string Name(T value) {
            return Enum.GetName(typeof(T), value);
        }

        /// <summary>
        /// Returns null when the member has no attribute of type A.
        /// </summary>
        public static A GetAttribute<A>(T value) where A : Attribute {
            FieldInfo fi = typeof(T).GetField(Name(value));
            Attribute at = Attribute.GetCustomAttribute(fi, typeof(A));
            return (A)at;
        }

        public static string FriendlyName(T value) {
            FieldInfo fi = typeof(T).GetField(Name(value));
            DescriptionAttribute da = Attribute.GetCustomAttribute(fi, typeof(DescriptionAttribute)) as DescriptionAttribute;
            if (da != null)
                return da.Description;
            return Name(value);
        }

        /// <summary>
        /// Falls back to FriendlyName, and from there to the plain name, when DefaultValue is
        /// missing or blank.
        /// </summary>
        public static string DefaultName(T value) {
            FieldInfo fi = typeof(T).GetField(Name(value));
            DefaultValueAttribute da = Attribute.GetCustomAttribute(fi, typeof(DefaultValueAttribute)) as DefaultValueAttribute;
            if (da == null || string.IsNullOrWhiteSpace(da.Value.ToString()))
                return FriendlyName(value);
            return da.Value.ToString();
        }

        public static bool HasAttribute<A>(T value) where A : Attribute {
            return GetAttribute<A>(value) != null;
        }

        public static IEnumerable<T> Values() {
            return (T[])Enum.GetValues(typeof(T));
        }

        /// <param name="value">Значение</param>
        /// <param name="flag">Флаг</param>
        public static bool CheckFlag(T value, T flag) {
            // True only when every bit of flag is set in value, e.g. value 6 with flag 2 gives
            // true and with flag 1 gives false; a zero flag is always true.
            int iValue = Convert.ToInt32(value);
            int iFlag = Convert.ToInt32(flag);
            return ((iValue & iFlag) == iFlag);
        }
    }
}
