/*
 * Static helpers for payment codes, phone masking and number generation. IsPayAuthCode accepts 18-
 * or 19-character codes that start with 6 or with one of the listed two-digit prefixes.
 * GetPayMethodByAuthCode labels an accepted code by its first character.
 */
using System;

namespace Ride.util{
	public class Utils{

		/// <summary>
		/// 是否授权码。
		/// 微信码以10、11、12、13、14、15开头，比如 140059674640583929。
		/// 支付宝码以25、26、27、28、29、30开头，比如 286217197598816668。
		/// 银联码以6开头。长度均为18或19位。
		/// </summary>
		/// <param name="code"></param>
		/// <returns></returns>
		public static bool IsPayAuthCode(string code){
			// Null, empty and one-character codes return false here, before Substring(0, 2) is
			// reached.
			if (string.IsNullOrEmpty(code) || code.Length < 2){
				return false;
			}

			var startsWith1 = code.Substring(0, 1);
			if (startsWith1.Equals("6")&&(code.Length == 18||code.Length == 19)){
				//银联支付
				return true;
			}

			var startsWith2 = code.Substring(0, 2);
			return startsWith2.EqualsAnyOne("10","11","12","13", "14", "15", "25", "26", "27", "28","29","30") && (code.Length == 18||code.Length == 19);
		}


		public static string GetPayMethodByAuthCode(string code){
			if (!IsPayAuthCode(code)){
				return "移动支付";
			}

			if (code.StartsWith("fp"))
				return "支付宝支付";
			var startsWith1 = code.Substring(0, 1);
			switch (startsWith1){
				case "1":
					return "微信支付";
				case "2":
					return "支付宝支付";
				case "6":
					return "银联支付";
				default:
					return "移动支付";
			}
		}


		public static string GetMaskTel(string tel){
			if (tel.Length >= 11)
				tel = tel.Substring(0, 3) + "****" + tel.Substring(7, 4);
			return tel;
		}

		public static string GenNo(string prefix=""){
			var random = new Random();
			// Random.Next excludes its upper bound, so the suffix runs from 10000 to 99998 and is
			// always five digits. With the 14-digit timestamp, the result is the prefix plus 19
			// digits.
			int integer = random.Next(10000, 99999);
			var format = $"{DateTime.Now:yyyyMMddHHmmss}";
			return prefix + format + integer;
		}
	}
}
