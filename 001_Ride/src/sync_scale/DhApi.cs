/*
 * Uploads products to a scale over one TCP connection on port 4001, sending one ASCII text record
 * per product. importProduct first moves unusable products from the caller's list into
 * mFailProductList, then connects with a 4-second limit. For each remaining product it builds a
 * record from the PLU, the bar code, the price from PriceOfKg, the WeightCode, the shelf life and
 * the CnToCoding name, sends it and waits for an echo. The results are counted into the returned
 * ImportResult, and progressAction is called after every sent product.
 */
using Ride.module.product.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Ride.sync_scale
{
    static class DhApi
    {
        /// <summary>
        /// Products of the current call that have no PLU or a bar_code shorter than 7 characters;
        /// emptied at the start of each call.
        /// </summary>
        private static List<SyncProduct> mFailProductList = new List<SyncProduct>();
        public static ImportResult importProduct(SyncScale scale, List<SyncProduct> prolist,
            SyncProgressAction progressAction = null)
        {
            var result = new ImportResult();
            mFailProductList.Clear();
            // Items without a PLU or with a bar_code shorter than 7 characters are removed from the
            // caller's list itself, which the caller will see afterwards.
            for (int i = 0; i < prolist.Count;)
            {
                var pro = prolist[i];
                if (string.IsNullOrEmpty(pro.plu) || !(pro.bar_code?.Length >= 7))
                {
                    mFailProductList.Add(pro);
                    prolist.RemoveAt(i--);
                }

                i++;
            }

            var ep = new IPEndPoint(IPAddress.Parse(scale.ip), 4001);
            var sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
            { ReceiveTimeout = 1000 };
            var result2 = sock.BeginConnect(ep, null, null);
            result2.AsyncWaitHandle.WaitOne(4000, true);
            if (!result2.IsCompleted)
            {
                sock.Close();
                sock.Dispose();
                throw new Exception("无法连接电子秤，请核实ip地址是否正确，或者电子秤是否开机");
            }

            // scale.succCount is reset and advanced alongside result.succCount, so the caller's
            // scale object carries this call's success count afterwards.
            scale.succCount = 0;

            var total = prolist.Count;
            // A single timestamp is used for the whole batch, so every product's promotion is
            // checked against the same moment, with the same zero-padded format ComUtils relies
            // on.
            var date = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (var product in prolist)
            {
                // Keeps the last four characters of a longer PLU and writes them back to the
                // caller's product, so "12345" becomes "2345". pluIndex then pads short values, so
                // "7" becomes "0007".
                if (product.plu.Length > 4) product.plu = product.plu.Substring(product.plu.Length - 4, 4);
                var price = product.price;
                if (product.promotion_price != null)
                {
                    if (string.Compare(date, product.promotion_start_time, System.StringComparison.Ordinal) > 0 &&
                        string.Compare(date, product.promotion_end_time, System.StringComparison.Ordinal) < 0)
                    {
                        price = product.promotion_price;
                    }
                }

                var pluIndex = product.plu.PadLeft(4, '0');
                var qgpStr = "";
                // Shelf life is clamped to 999 and padded to three digits, so 5 days is sent as
                // "005".
                var qgp = DecimalUtils.ParseInt(product.qgp);
                //只允许999天
                if (qgp > 999) qgp = 999;
                qgpStr = qgp.ToString().PadLeft(3, '0');

                // The Substring(1, 6) and Substring(0, 2) calls stay in range because the filter
                // above kept only bar codes of 7 or more characters.
                var tmp = "!0W" +
                                                pluIndex +
                                                "A" + product.bar_code.Substring(1, 6) +
                                                "B" + PriceOfKg(price, product.unit_name) +
                                                "C" + WeightCode(product.unit_name) +
                                                "D" + qgpStr +
                                                "E" + product.bar_code.Substring(0, 2) +
                                                "F00000G0H" + CnToCoding(product.name) +
                                                "00I00J\r\n";

                var data = Encoding.ASCII.GetBytes(tmp);
                var buf = new byte[64];
                var chk = "";
                sock.Send(data);
                // There is one send, then at most two receive attempts. Each Receive may wait up
                // to the 1000 ms ReceiveTimeout, a timeout exception is swallowed, and text from
                // both attempts accumulates in chk.
                var sendCount = 2;
                while (true)
                {
                    sendCount--;
                    try
                    {
                        var k = sock.Receive(buf);
                        chk += Encoding.Default.GetString(buf, 0, k);
                    }
                    catch (Exception)
                    {
                    }

                    // The reply counts as an acknowledgement when it contains lowercase 0w
                    // followed by the same four-digit PLU.
                    if (chk.Contains("0w" + pluIndex))
                    {
                        result.succCount++;
                        scale.succCount++;
                        progressAction?.Invoke(result.succCount, result.failCount, total);
                        break;
                    }

                    if (sendCount > 0)
                    {
                    }
                    else
                    {
                        result.failCount++;
                        progressAction?.Invoke(result.succCount, result.failCount, total);
                        result.failInfo = result.failInfo += product.bar_code + "失败,";
                        break;
                    }
                }
            }

            sock.Close();
            sock.Dispose();
            // Items filtered out before connecting are added to failCount and failInfo only after
            // all sends, so progressAction never reported them.
            if (mFailProductList?.Count > 0)
            {
                result.failCount += mFailProductList.Count;
                foreach (var p in mFailProductList)
                {
                    result.failInfo += $"商品：{p?.name},条码：{p?.bar_code}失败 ";
                }
            }
            return result;
        }

        /// <summary>
        ///     中文编码
        /// </summary>
        /// <param name="character"></param>
        /// <returns></returns>
        private static string CnToCoding(string character)
        {
            // Encodes at most nine characters as four digits each, using Encoding.Default bytes.
            // For a two-byte character each byte minus 160 is padded to two digits, so bytes 176
            // and 161 give "1601". For a one-byte character the result is "03" plus the byte minus
            // 32, so "A" (65) gives "0333".
            if (character.Length > 9)
            {
                character = character.Substring(0, 9);
            }

            var blank = "　";
            var returnString = string.Empty;
            //将字符串中的空格替换为全角空格
            character = character.Replace(" ", blank);
            try
            {
                for (var i = 0; i < character.Length; i++)
                {
                    var byteChar = Encoding.Default.GetBytes(character.Substring(i, 1));
                    if (byteChar.Length == 2)
                    {
                        var a = (byteChar[0] - 160).ToString().PadLeft(2, '0') + (byteChar[1] - 160).ToString().PadLeft(2, '0');
                        // A pair whose text exceeds four digits, as when a byte difference passes
                        // 99, is replaced by "0379".
                        if (a.Length > 4)
                        {
                            a = "0379";
                        }
                        returnString += a;
                    }
                    else
                    {
                        returnString += "03" + (byteChar[0] - 32).ToString().PadLeft(2, '0');
                    }
                }

                return returnString;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        ///     重量代码
        /// </summary>
        /// <param name="unit"></param>
        /// <returns></returns>
        private static int WeightCode(string unit)
        {
            var ks = new[] { "kg", "KG", "Kg", "kG", "千克", "公斤", "斤", "500g", "g", "G", "克", "两" };
            return ks.Contains(unit) ? 0 : 1;
        }

        /// <summary>
        /// Gives the price in hundredths per kilogram, rounded and left-padded to five digits. For
        /// example, 12.5 per 斤 gives 12.5 × 2 × 100 = 2500, sent as "02500"; a value above 99999
        /// keeps all its digits.
        /// </summary>
        private static string PriceOfKg(string price, string unit)
        {
            double doublePrice = 0;
            switch (unit)
            {
                case "kg":
                case "KG":
                case "Kg":
                case "kG":
                case "千克":
                case "公斤":
                    doublePrice = double.Parse(price) * 100;
                    break;
                case "斤":
                case "500g":
                    doublePrice = double.Parse(price) * 2 * 100;
                    break;
                case "g":
                case "G":
                case "克":
                    doublePrice = double.Parse(price) * 1000 * 100;
                    break;
                case "两":
                    doublePrice = double.Parse(price) * 20 * 100;
                    break;
                default:
                    doublePrice = double.Parse(price) * 100;
                    break;
            }

            return Math.Round(doublePrice).ToString(CultureInfo.InvariantCulture).PadLeft(5, '0');
        }
    }
}
