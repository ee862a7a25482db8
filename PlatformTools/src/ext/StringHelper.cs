/*
 * Static string helpers: a prefix with a date suffix, byte counts with Cyrillic unit labels, a
 * choice among three noun endings by count, lower-casing of the first character, a full dump of an
 * exception chain, yes/no text and zero-padded addresses.
 */
using System;
using System.Text;

namespace PlatformTools.ext
{
    public static class StringHelper
    {
        public static string GetMagicFileName(this string preffix)
        {
            // The day and month are not zero-padded, and the year is written as the year minus
            // 2000.
            return string.Format("{0}_{1}.{2}.{3}", preffix, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year - 2000);
        }

        public static string ToTrafficString(int bytes)
        {
            // The limits are 1024 and 1024²; for example, 1536 gives "1.50 кБ". F2 uses the
            // current culture's decimal separator.
            if (bytes < 1024) return string.Format("{0} Б", bytes);
            if (bytes < 1048576) return string.Format("{0} кБ", (bytes / 1024.0).ToString("F2"));
            return string.Format("{0} мБ", (bytes / 1048576.0).ToString("F2"));
        }

        public static string GetNumEnding(int n, string[] endings)
        {
            // Only the last two digits matter. 11–19 take endings[2]; otherwise a last digit of 1
            // takes [0] and 2–4 take [1]. For example, 112 gives [2], 22 gives [1] and 101 gives
            // [0]. Any negative n returns [2].
            n = n % 100;
            if (n >= 11 && n <= 19) return endings[2];
            int i = n % 10;
            switch (i)
            {
                case 1:
                    return endings[0];
                case 2:
                case 3:
                case 4:
                    return endings[1];
            }
            return endings[2];
        }

        public static string LowerFirstChar(this string value)
        {
            if (value == null || value.Length <= 0) return value;
            return new StringBuilder(value.Length).Append(char.ToLowerInvariant(value[0])).Append(value, 1, value.Length - 1).ToString();
        }

        public static string ExceptionToString(Exception e)
        {
            if (e == null) throw new ArgumentNullException("e");

            var result = string.Format("Exception: {1}{0}Message: {2}{0}Stack:{0}{3}", Environment.NewLine, e.GetType().FullName, e.Message, e.StackTrace);

            // The recursion appends each inner exception below its outer one, so the whole chain
            // is printed with the outermost first.
            if (e.InnerException != null) result += string.Format("{0}Inner:{0}{1}", Environment.NewLine, ExceptionToString(e.InnerException));

            return result;
        }

        public static string ConditionToString(bool condition, string yes = "yes", string no = "no")
        {
            return condition ? yes : no;
        }

        public static string NetworkAddressToString(uint address)
        {
            // D8 zero-pads the decimal value to at least eight digits, so 42 becomes "00000042".
            return address.ToString("D8");
        }
    }
}
