using System;

namespace PlatformTools
{
	public static class StringHelper
	{
		/// <summary>
		/// Добавляет к строке preffix штамп в виде текущей даты
		/// </summary>
		public static string GetMagicFileName(this string preffix)
		{
			// Day and month are not zero-padded and the year is two digits, so a prefix "log" on 5
			// March 2024 gives "log_5.3.24"; DateTime.Now is read three times, so a call spanning
			// midnight can mix two dates.
			return string.Format("{0}_{1}.{2}.{3}", preffix, DateTime.Now.Day, DateTime.Now.Month, DateTime.Now.Year - 2000);
		}

		public static string ToTrafficString(int bytes)
		{
			if (bytes < 1024)
				return string.Format("{0} Б", bytes);

			if (bytes < 1024 * 1024)
				return string.Format("{0} кБ", (bytes / 1024.0).ToString("F2"));

			// Values use binary steps, so 1536 gives "1.50 кБ"; F2 follows the current culture's
			// decimal separator.
			return string.Format("{0} мБ", ( bytes / (1024.0 * 1024.0) ).ToString("F2"));
		}

		/// <summary>
		/// Возвращает окончание для существительного после числительного n
		/// endings -- варианты существительного для чисел(1, 4, 5) -- ("альбом", "альбома", "альбомов")
		/// </summary>
		public static string GetNumEnding(int n, string[] endings)
		{
			// Only the last two digits matter: 111 and 11 both take endings[2]; endings must hold
			// at least three forms in the order for 1, 4 and 5.
			n %= 100;
			if (n >= 11 && n <= 19)
			{
				return endings[2];
			}

			switch (n % 10)
			{
				case 1:
					return endings[0];
				case 2:
				case 3:
				case 4:
					return endings[1];
				default:
					return endings[2];
			}
		}

		/// <summary>
		/// Делает первый символ строки в нижнем регистре
		/// </summary>
		public static string LowerFirstChar(this string value)
		{
			if (value == null || value.Length <= 0)
			{
				return value;
			}

			return char.ToLowerInvariant(value[0]) + value.Substring(1);
		}

		public static string ExceptionToString(Exception e)
		{
			if (e == null)
				throw new ArgumentNullException("e");

			string res = string.Format(
				"Exception: {1}{0}Message: {2}{0}Stack:{0}{3}",
				Environment.NewLine,
				e.GetType().FullName, 
				e.Message, 
				e.StackTrace
			);

			if (e.InnerException != null)
			{
				// Recursion appends every nested inner exception in order, outermost first.
				res += string.Format("{0}Inner:{0}{1}", Environment.NewLine, ExceptionToString(e.InnerException));
			}
			
			return res;
		}

		public static string ConditionToString(bool condition, string yes = "yes", string no = "no")
		{
			if (!condition)
				return no;
			return yes;
		}

		/// <summary>
		/// Привести сетевой адрес к удобочитаемой строке
		/// </summary>
		public static string NetworkAddressToString(uint address)
		{
			// D8 pads with leading zeros to at least eight digits, so 42 gives "00000042"; larger
			// values are never truncated.
			return address.ToString("D8");
		}
	}
}
