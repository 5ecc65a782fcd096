/*
 * isEmpty wraps string.IsNullOrEmpty. Equals is true only for two or more strings that all equal
 * the first, where a null first value matches only nulls. So ("a","a") is true, while ("a",null)
 * and a single argument are false.
 */
using System;

namespace Ride.util{
	public class TextUtils{
		public static bool isEmpty(string value) => string.IsNullOrEmpty(value);


		public static bool Equals(params string[] strArr){
			if (strArr.Length < 2){
				return false;
			}

			var str1 = strArr[0];
			var b = str1 == null;
			for (var i = 1; i < strArr.Length; i++){
				var s = strArr[i];
				if (b){
					if (s == null){
						continue;
					}
					else{
						return false;
					}
				}
				else{
					if (!str1.Equals(s)){
						return false;
					}
				}
			}

			return true;
		}
	}
}
