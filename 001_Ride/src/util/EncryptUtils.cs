/*
 * Collects small checksum helpers: a lowercase hex MD5 digest, the EAN-13 check digit and its
 * 18-digit variant, and a two-digit coupon check code taken from a CRC-32 of the input plus a
 * constant key.
 */
using Force.Crc32;
using System;
using System.Security.Cryptography;
using System.Text;

namespace Ride.util {
    class EncryptUtils {
        /// <summary>
        /// Appended to every coupon input before hashing, so changing it changes every check code.
        /// </summary>
        private const string KEY = "YOUR_COUPON_KEY";

        private EncryptUtils() { }

        /// <summary>
        /// Returns 32 lowercase hex characters; if hashing throws, it logs the message and returns
        /// the input unchanged.
        /// </summary>
        public static string MD5(string data) {
            try {
                var md5 = new MD5CryptoServiceProvider();
                byte[] byteNew = System.Text.Encoding.UTF8.GetBytes(data);
                byte[] md5ByteNew = md5.ComputeHash(byteNew);
                md5.Clear();
                string md5str = "";
                foreach (byte b in md5ByteNew)
                    md5str += b.ToString("X").PadLeft(2, '0');
                data = md5str.ToLower();
            } catch (Exception ex) {
                Console.WriteLine(ex.Message);
            }

            return data;
        }

        // 校验EAN13 码 
        public static bool CheckEAN13Code(string code) {
            // Only null, empty and length are checked here; each character is then parsed by
            // DecimalUtils.ParseInt.
            if (String.IsNullOrEmpty(code) || code.Length != 13) {
                return false;
            } else {
                var checkCode = GetEAN13CheckCode(code);
                // 核对最后一位 
                return checkCode.Equals(code.Substring(12));
            }
        }

        /// <summary>
        /// 根据编码生成肖码前12位,如21345678901 最后一位1即为校验码
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public static string GetEAN13CheckCode(string code) {
            int n1 = 0; // 奇数位求和 
            int n2 = 0; // 偶数位求和 
            int i;
            // Odd positions weigh 1 and even positions weigh 3. For example, 400638133393 gives
            // odd 20 and even 23×3=69, a total of 89, so the check digit is 10−9=1.
            for (i = 1; i <= 12; i++) {
                int j = DecimalUtils.ParseInt(code.Substring(i - 1, 1)); // 取出所需的位 
                if (i % 2 == 1) {
                    n1 += j; // 奇数 
                } else {
                    n2 += j; // 偶数 
                }
            }

            n2 *= 3;
            i = 10 - (n1 + n2) % 10;
            // A total that is a multiple of 10 gives 10−0=10, which must become the digit 0.
            if (i == 10) {
                i = 0;
            }

            return i.ToString();
        }

        // 校验18码 
        public bool CheckLooseCode18(String code) {
            if (String.IsNullOrEmpty(code) || code.Length != 18) return false;
            else {
                int n1 = 0; // 奇数位求和 
                int n2 = 0; // 偶数位求和 
                int i;
                for (i = 1; i <= 17; i++) {
                    int j = DecimalUtils.ParseInt(code.Substring(i - 1, 1)); // 取出所需的位 
                    if (i % 2 == 1) {
                        n1 += j; // 奇数 
                    } else {
                        n2 += j; // 偶数 
                    }
                }

                n2 *= 3;
                i = 10 - (n1 + n2) % 10;
                if (i == 10) {
                    i = 0;
                }

                return i.ToString().Equals(code.Substring(17));
            }
        }

        public static String GenCouponCheckCode(String input) {
            var byteNew = Encoding.UTF8.GetBytes(input + KEY);
            var crc = new Crc32Algorithm();
            var hashValue = crc.ComputeHash(byteNew);

            // The four hash bytes are read as a UInt32 in machine byte order and written in
            // decimal; the last two digits ("00" to "99") are returned. A value below 10 would
            // make Substring throw.
            string str = BitConverter.ToUInt32(hashValue, 0).ToString();
            return str.Substring(str.Length - 2);
        }
    }
}
