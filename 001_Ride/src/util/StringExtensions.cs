/*
 * String extension methods, most of them forwarding to DecimalUtils, Utils or ProductUtils so
 * callers can write value.Format() or code.IsPayAuthCode().
 */
using System;
using System.Linq;
using System.Text;

namespace Ride.util{
	internal static class StringExtensions{
	

		public static bool EqualsIgnoreCase(this string str1, string str2){
			// The comparison is invariant-culture and case-insensitive. Two nulls compare equal.
			return string.Equals(str1, str2, StringComparison.InvariantCultureIgnoreCase);
		}

		public static bool EqualsAnyOne(this string source, params string[] strArr){
			// An empty argument list returns false. Otherwise the result is true when any element
			// equals source by ordinal comparison.
			return strArr.Length >= 1 && strArr.Any(source.Equals);
		}


		public static string Format2(this string value){
			return DecimalUtils.Format(value);
		}

		public static string Format(this string value) => DecimalUtils.Format(value);

		public static string Format3(this string value) => DecimalUtils.Format3(value);

		public static bool IsEmpty(this string value)=>string.IsNullOrEmpty(value);

		public static bool NotEmpty(this string value)=>!string.IsNullOrEmpty(value);


		public static float ToFloat(this string str){
			// Null becomes 0. Any other string, including an empty one, is passed to
			// DecimalUtils.Parse.
			return str == null ? 0 : DecimalUtils.Parse(str);
		}

		public static byte[] GetBytes(this string self, Encoding encoding = null){
			// When no encoding is given, Encoding.Default is used, so byte counts depend on the
			// platform's default encoding.
			if (encoding == null)
				encoding = Encoding.Default;

			return encoding.GetBytes(self);
		}


		public static int GetBytesLenght(this string self, Encoding encoding = null){
			return self.GetBytes(encoding).Length;
		}

		public static float Parse(this string value) => DecimalUtils.Parse(value);

		public static int ParseInt(this string value) => DecimalUtils.ParseInt(value);

		public static string GetMaskTel(this string tel) => Utils.GetMaskTel(tel);

		public static bool IsPayAuthCode(this string code) => Utils.IsPayAuthCode(code);

		public static bool isUnitOfWeight(this string unit) => ProductUtils.isUnitOfWeight(unit);

		public static string[] SplitString(this string value){
			char[] separator = { ',' };
			// Splits on commas and drops empty pieces, so "a,,b," gives a and b.
			return value.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		}
	}
}
