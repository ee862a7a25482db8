using System;
using System.Collections.Generic;

namespace PlatformTools
{
    /// <summary>Позволяет разбирать массив args[] аргументов метода Main при старте приложения.</summary>
    public class BelriniaStartArgs
    {
        // словарь, куда будут сохранены все переданные аргументы
        private readonly Dictionary<string, string> values;

        /// <summary>Необходимо в начале метода Main создать интстанс класса, передав этому конструктору массив args</summary>
        /// <param name="startArgs">Аргументы метода Main</param>
        public BelriniaStartArgs(string[] startArgs)
        {
            if (startArgs == null) throw new ArgumentNullException("startArgs");
            values = new Dictionary<string, string>();
            foreach (var arg in startArgs)
            {
                if (string.IsNullOrWhiteSpace(arg)) continue;
                // Splitting on the first '=' only drops empty pieces, so "=x" yields key "x", and
                // the value keeps any further '=' ("a=b=c" gives "b=c").
                var parts = arg.Trim().Split("=".ToCharArray(), 2, StringSplitOptions.RemoveEmptyEntries);
                // Trimmed like the lookup key, so "key =v" is found as "key".
                var key = parts[0].Trim();
                if (string.IsNullOrWhiteSpace(key)) continue;
                // A key with no value is still stored, with an empty string rather than null, so
                // it counts as present.
                var val = parts.Length < 2 ? string.Empty : parts[1].Trim();
                // When a key is repeated, the last occurrence wins. Keys are compared
                // case-sensitively.
                if (values.ContainsKey(key)) values[key] = val;
                else values.Add(key, val);
            }
        }

        /// <summary>Возвращает строковое значение аргумента по его имени из массива аргементов:
        /// x.y.exe key1=value1 key2=value2 ... keyN=valueN
        /// где x.y.exe - имя приложения, key1 ... keyN - имена аргументов (пример, "login"), value1 ... valueN - значения аргументов (пример - "terminal13").</summary>
        /// <param name="key">Имя аргумента</param>
        /// <returns>Значение аргумета, или Null, если не найден.</returns>
        protected string this[string key]
        {
            get
            {
                string val;
                // The key must not be null. Surrounding spaces are ignored.
                return values.TryGetValue(key.Trim(), out val) ? val : null;
            }
        }

        /// <summary>Возвращает числовое значение аргумента по его имени из массива аргементов:
        /// x.y.exe login=...
        /// где x.y.exe - имя приложения, login - имя аргумента, ... - его значение.</summary>
        /// <param name="key">Имя аргумента</param>
        /// <returns>Числовое значение аргумета, или Null, если не найден.</returns>
        protected int? SafeGetInt(string key)
        {
            int value;
            // A value that is not an integer gives null, the same as a missing key.
            return this[key] == null || !int.TryParse(this[key], out value) ? (int?) null : value;
        }


        /// <summary>Возвращает логическое значение аргумента по его имени из массива аргементов:
        /// x.y.exe keyENABLEDORNOT=True
        /// где x.y.exe - имя приложения, key2 - имя аргумента, True - его значение.
        /// Если такой аргумент есть, но отличается от False - вернёт TRUE</summary>
        /// <param name="key">Имя аргумента</param>
        /// <returns>Истину, а если не передан в аргументах - ложь, независимо от содержимого.</returns>
        protected bool SafeGetBool(string key)
        {
            var val = this[key];
            // Any present value other than "false" in any case is true, including an empty value
            // ("flag=") and "no".
            return val != null && val.ToUpper() != "FALSE";
        }
    }
}
