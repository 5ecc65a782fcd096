namespace Ride.hardware.bankpos.hmg
{
    using System;
    using System.Text;
    using Ride.module.order.model;
    using Ride.util;

    /// <summary>
    /// 好买购银行卡终端. Each call builds one fixed-width request for HmgDll.CreditTrans and
    /// reads the fixed-width answer by byte offsets in the ANSI code page:
    /// request  收银机号8 操作员号8 交易类型2 金额12(分) 原交易日期8 原交易参考号12 原凭证号6 LRC3 付款码50;
    /// response 返回码2 银行行号4 卡号20 凭证号6 金额12(分) 错误说明40 商户号15 终端号8 批次号6
    ///          交易日期4 交易时间6 交易参考号12 授权号6 清算日期4 LRC3.
    /// 返回码 "00" is success. The 交易参考号 is kept as pay_no and names the sale for a refund.
    /// The code names no specification of the terminal: this layout is assumed, unchecked.
    /// </summary>
    public static class HmgPos
    {
        private const string TRANS_PAY = "00";     //消费
        private const string TRANS_REFUND = "02";  //退货
        private const string TRANS_QUERY = "04";   //重打印上一笔，终端返回上一笔交易

        private const string PAY_NAME = "好买购支付";

        /// <summary>
        /// Never returns null: on any failure pay_no is left empty, which the caller takes as a
        /// failed payment.
        /// </summary>
        public static PayMethod GotoPay(string price, string code)
        {
            var result = new PayMethod();
            var answer = Trans(TRANS_PAY, price, "", code);
            if (answer == null) return result;

            result.pay_no = answer.refNo;
            result.price = answer.price;
            return result;
        }

        /// <summary>
        /// Takes the terminal's last transaction as a paid 好买购 payment; null when the terminal
        /// reports none.
        /// </summary>
        public static PayMethod QueryPay()
        {
            var answer = Trans(TRANS_QUERY, "0", "", "");
            if (answer == null || answer.refNo.IsEmpty()) return null;

            return new PayMethod(PAY_NAME, answer.price, 0)
            {
                pay_no = answer.refNo,
                paid = true
            };
        }

        public static bool HMGRefund(string price, string payNo)
        {
            return Trans(TRANS_REFUND, price, payNo, "") != null;
        }

        private class Answer
        {
            public string refNo;
            public float price;
        }

        /// <summary>
        /// Returns null when the library can't be called or the terminal answers other than "00".
        /// </summary>
        private static Answer Trans(string transType, string price, string origRefNo, string code)
        {
            var strout = new StringBuilder(2048);
            try
            {
                // The amount comes from float.Format, which writes in the current culture.
                var cent = Math.Round(decimal.Parse(price) * 100);
                var request = Field("", 8) + Field("", 8) + transType + cent.ToString("0").PadLeft(12, '0') +
                              Field("", 8) + Field(origRefNo, 12) + Field("", 6) + Field("", 3) + Field(code, 50);
                LogHelper.Info("好买购请求：" + request);
                HmgDll.CreditTrans(new StringBuilder(request), strout);
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "好买购调用失败");
                return null;
            }

            var response = strout.ToString();
            LogHelper.Info("好买购返回：" + response);
            var bytes = Encoding.Default.GetBytes(response);
            var retCode = Cut(bytes, 0, 2);
            if (retCode != "00")
            {
                LogHelper.Info($"好买购交易失败：{retCode} {Cut(bytes, 44, 40)}");
                return null;
            }

            return new Answer
            {
                refNo = Cut(bytes, 123, 12),
                price = DecimalUtils.ParseInt(Cut(bytes, 32, 12)) / 100f
            };
        }

        private static string Field(string value, int width)
        {
            return (value ?? "").PadRight(width).Substring(0, width);
        }

        private static string Cut(byte[] bytes, int start, int length)
        {
            if (bytes.Length <= start) return "";
            return Encoding.Default.GetString(bytes, start, Math.Min(length, bytes.Length - start)).Trim();
        }
    }
}
