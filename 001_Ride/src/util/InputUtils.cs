/*
 * Holds string tests for keyboard and scanner input: all-digit, all-letter and letter-or-digit
 * checks, Enter detection, and validation of a numeric text with a limit on decimal places.
 */
using System;
using System.Windows.Input;

namespace Ride.util {
    public static class InputUtils {
        public static bool isScanGun(InputDevice device) {
            return false;
        }

        public static bool isDigit(String input) {
            // Null or empty gives false. Char.IsDigit also accepts non-ASCII decimal digits such
            // as full-width ones.
            if (String.IsNullOrEmpty(input)) return false;
            foreach (var c in input)
                if (!Char.IsDigit(c))
                    return false;
            return true;
        }

        public static bool isLetter(String input) {
            if (String.IsNullOrEmpty(input)) return false;
            // Char.IsLetter accepts any Unicode letter, including CJK characters.
            foreach (var c in input)
                if (!Char.IsLetter(c))
                    return false;
            return true;
        }

        public static bool isLetterOrDigit(String input) {
            if (String.IsNullOrEmpty(input)) return false;
            foreach (var c in input)
                if (!Char.IsLetter(c) && !Char.IsDigit(c))
                    return false;
            return true;
        }

        public static bool isEnter(String input) {
            // Only "\r" or "\r\n" count; a lone "\n" does not.
            return !String.IsNullOrEmpty(input) && (input.Equals("\r") || input.Equals("\r\n"));
        }

        /// <summary>
        /// 检查文本是否符合通用数字格式(支持小数：format可为：##.##，.##， .##就表示最多2位小数)
        /// </summary>
        /// <param name="text"></param>
        /// <param name="allowDecimalPlace"></param>
        public static bool isAvailableNumerical(String text, int allowDecimalPlace = 2) {
            // Failures are signalled by throwing inside the try, printed to the console, and
            // turned into false. Null text throws here and also gives false, while an empty string
            // passes. With 2 places allowed, "12.34" gives 5−2=3, which is accepted, and "12.345"
            // gives 4, which is rejected.
            try {
                int length = text.Length;
                int decimalCount = 0;

                foreach (Char c in text) {
                    if (c == '.') {
                        decimalCount++;
                    }

                    if (!(Char.IsDigit(c) || '.' == c)) {
                        throw new Exception("只能输入数字或者小数点");
                    }
                }

                if (decimalCount > 1) {
                    throw new Exception("已有小数点");
                }

                if (decimalCount > 0) {
                    int pointPos = text.IndexOf(".");
                    if ((length - pointPos) > (allowDecimalPlace + 1)) {
                        // The message says two places, but the actual limit is allowDecimalPlace.
                        throw new Exception("小数后超出两位");
                    }
                }
            } catch (Exception e) {
                Console.WriteLine(e);
                return false;
            }

            return true;
        }
    }
}
