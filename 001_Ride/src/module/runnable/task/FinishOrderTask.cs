/*
 * Finalizes a checkout. It stamps the order with its finish time, staff and an optional shoppe
 * barcode, opens the cash box depending on the payment types, and caches a summary of the receipt
 * as the last order. Practice-mode orders are only stored in a practice table and printed. Real
 * orders are saved as offline records, posted to the server asynchronously and announced to
 * order-finish listeners. A queued background task then reports the member payment, registers
 * promotion coupons, and rebuilds and prints the receipt from the same copy of the order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.abcp;
using Ride.hardware;
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.@global;
using Ride.module.coupon;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.promotion.promotionactivity;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;
using Ride.view.window;

namespace Ride.module.runnable.task
{
    /// <summary>
    /// Runs as a BaseTask whose bool result is true for practice orders and false for real ones.
    /// </summary>
    public class FinishOrderTask : BaseTask<bool>
    {
        /// <summary>
        /// The order being finished. Go writes the finish time, create time, staff and shoppe code
        /// into it before taking the copy that the rest of the work reads.
        /// </summary>
        private Order mOrder;

        public FinishOrderTask(Order order)
        {
            mOrder = order;
        }

        /// <summary>
        /// The steps run in a fixed order. Order fields are filled first so the copy, the receipt
        /// and the sync payload all carry them. The summary is cached before storage and upload.
        /// Printing for real orders waits for the background task so the receipt can include member
        /// balances and coupons.
        /// </summary>
        protected override bool Go()
        {
            mOrder.finish_time = DateUtils.getTimeStampSeconds() + "";
            // An order without a create time gets the finish time, so both hold the same seconds
            // timestamp string.
            if (mOrder.create_time.IsEmpty()) mOrder.create_time = mOrder.finish_time;
            mOrder.staff = ShopConfigUtils.Get().GetCurStaff();
            var no = mOrder.getNo();
            //java的线程池不会抛异常，所以下面需要try-catch
            try
            {
                //下面是专门生成专柜码的
                var post_code = ShopConfigUtils.Get().GetShoppeCode();
                // The shoppe code is made of the 7 configured digits, 5 digits of the amount in
                // fen and an EAN-13 check digit. Any exception here is logged and the order
                // finishes without a code.
                if (post_code.NotEmpty())
                {
                    if (post_code.Length != 7)
                        Error("专柜码长度异常:" + post_code.Length, "1");
                    var price = mOrder.getPayTypePrice();
                    // Example: a pay-type price of 12.34 becomes 1234 fen and is padded to
                    // "01234", so the code text has 12 digits before the check digit is appended.
                    var price_code = DecimalUtils.parse2fen(price).ToString().PadLeft(5, '0');
                    var code_txt = post_code + price_code;
                    var txt_append_check_code = code_txt + EncryptUtils.GetEAN13CheckCode(code_txt);
                    mOrder.shoppe_code = txt_append_check_code;
                }
            }
            catch (Exception err)
            {
                LogHelper.Error(err, "生成专柜码异常");
            }

            // Everything after this point reads the copy, except the pre-finish event and the sync
            // model, which use mOrder itself.
            var copy = mOrder.copy();
            // Any cash payment opens the cash box unconditionally. Without cash, the box opens
            // only when the setting allows it and a WeChat, Alipay or face payment is present.
            if (!copy.pay_list.Any(method => method.isCashPay()))
            {
                //当支付类型都不包含现金支付方式时，微信支付宝人脸支付开开钱箱
                if (GlobalSetting.Get().CashierSetting.MicroPayOpenCashBox &&
                    copy.pay_list.Any(method => method.isWeChatPay() || method.isAlipayPay() || method.isFacePay()))
                {
                    CashBoxUtils.OpenCashBox();
                }
            }
            else
            {
                //要找到现金支付方式
                CashBoxUtils.OpenCashBox();
            }

            // The discount shown on the summary is the sum of the payment entries of type "优惠",
            // not a value stored on the order.
            var discountPrice = copy.pay_list.Where(method => method.type.Equals("优惠")).Sum(method => method.price);
            var changePrice = DecimalUtils.Trim(copy.change_price, 2);
            var format = TicketFormatV2.Format(copy, Printer.getInnerPrinter());
            var pro_num = copy.pro_list.Count + "";
            // This first summary is available at once. The background task below rebuilds it after
            // member and coupon data have been added.
            var lastOrderModel = new LastOrderModel(
                copy.finish_time,
                DecimalUtils.Format(copy.getTotalPrice()),
                DecimalUtils.Format(changePrice),
                DecimalUtils.Format(discountPrice),
                pro_num,
                format,
                TicketFormat.Format(copy)
            );
            Global.sLastOrderModel = lastOrderModel;
            VipPayInfoModel vipPayResultModel = null;
            // Member payment info is only built for member orders, and the background task checks
            // it for null before reporting.
            if (copy.member != null)
            {
                var total = copy.getPayTypePrice() + "";
                vipPayResultModel =
                    new VipPayInfoModel(copy, ShopConfigUtils.Get().GetShopId(), total);
            }

            // Fired before SyncOrderModel is built from mOrder, so listener changes to mOrder
            // reach the synced data but not copy, which was taken earlier.
            OrderEventBus.Get().NotifyForOrderPreFinish(mOrder);

            var syncOrderModel = new SyncOrderModel(mOrder);
            var printData = JsonUtils.ToJson(format);
            syncOrderModel.SetPrintData(printData);
            syncOrderModel.setUpdateBonusInfo(vipPayResultModel);

            var syncOrderModelList = new List<SyncOrderModel>();
            syncOrderModelList.Add(syncOrderModel);
            var order_list = JsonUtils.ToJson(syncOrderModelList);
            // The same serialized list is stored offline and sent to the server, and the
            // manual-confirm flag travels with the offline record.
            var offLineOrder = new OffLineOrder(order_list, no, ManuallyAffirm(copy));

            // 本地数据库订单数据加流水号，默认是0
            var offLineOrderToLocal = new OffLineOrderToLocal(order_list, no, 0);

            var shopId = ShopConfigUtils.Get().GetShopId();
            // A per-shop counter kept in local data, incremented once per finished order, practice
            // or not. For example, a stored 41 becomes 42.
            var orderNoStore = JsonUtils.FromJson<string>(LocalData.Get("GET_ORDER_NO" + shopId));
            var orderNo = DecimalUtils.ParseInt(orderNoStore) + 1;
            LocalData.PutObj("GET_ORDER_NO" + shopId, orderNo);
            // Practice orders never reach the offline table, the server or the finish event, and
            // they are printed at once from the copy as it stands.
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                var dao = DaoManager.Get().OrderOfPracticeDao();
                try
                {
                    dao.Insert(offLineOrder);
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "练习订单插入失败");
                }

                if (GlobalSetting.Get().DeviceSetting.OrderFinishIsPrintReceive)
                    PrintManager.Get().PrintOrderTicket(copy);

                return true;
            }
            else
            {
                // Direct-payment orders are those with a "支付" entry whose direct_payment is
                // nonzero. They go to a separate sync endpoint, and their offline row is marked
                // with status 1.
                var isTQAisle =
                    copy.pay_list.Any(payMethod => payMethod.type.Equals("支付") && payMethod.direct_payment != 0);
                GetOnlineOrder(copy, printData, isTQAisle);
                var paramsMap = new Map<string, string>();
                paramsMap.Put("order_list", order_list);
                //手动确认订单入库
                if (ManuallyAffirm(copy))
                    paramsMap.Put("sync_type", "confirm");
                // The three inserts share one try block, so if the offline insert throws, the
                // status update and the local save with serial 0 are skipped as well.
                var dao = DaoManager.Get().OfflineOrderDao();
                try
                {
                    dao.Insert(offLineOrder);
                    if (isTQAisle)
                        dao.UpdataByNo(new[] { no }, 1);
                    DaoManager.Get().SaveOrderForUnusualDao().Insert(offLineOrderToLocal);
                }
                catch (Exception e)
                {
                    LogHelper.Error(e, "离线订单插入失败");
                }

                var url = isTQAisle ? ApiClient.OFFLINE_PAY_SYNC_ORDER : ApiClient.SYNC_ORDER;
                // In offline mode nothing is posted and the offline row stays for later syncing.
                // The post is asynchronous, so Go continues without waiting for it.
                if (!Global.sOfflineMode)
                {
                    HttpRequester.Post<BaseResult>(url, paramsMap, res =>
                    {
                        // 同步订单成功，删除订单流水
                        if (res.IsSucceed())
                        {
                            // Only a successful response removes the offline row. Failed or
                            // unreachable requests leave the row in place and are only logged.
                            dao.DeleteByNo(new[] { no });
                        }
                        else
                        {
                            LogHelper.Warn("同步订单失败：单号" + no + "，返回数据：" + JsonUtils.ToJson(res));
                        }
                    }, err => { LogHelper.Warn("同步订单失败：单号" + no + "，可能是网络原因"); });
                }

                //订单完成后通知关注该事件的模块
                try
                {
                    // Listener failures are logged as warnings so they cannot stop the background
                    // task from being queued.
                    OrderEventBus.Get().NotifyForOrderFinish(copy);
                }
                catch (Exception ex)
                {
                    LogHelper.Warn("NotifyForOrderFinish异常：" + ex.Message);
                }

                // Runs later on the task queue. It captures copy, paramsMap, format and
                // lastOrderModel, and it reassigns format and lastOrderModel.
                TaskManager.Get().Enqueue(new SimpleTask(() =>
                {
                    QtUtils.Get().reportTradeSuc(copy);

                    var member = copy.member;
                    if (member != null && vipPayResultModel != null)
                    {
                        // paramsMap still holds order_list, and sync_type for manual orders, from
                        // the order sync, so the member report carries them too.
                        paramsMap.Put("pay_info_json", JsonUtils.ToJson(vipPayResultModel));
                        paramsMap.Put("appid", "YOUR_APP_ID");
                        paramsMap.Put("vip_no", member.vip_no);

                        // When offline, the member report is stored locally. When online, it is
                        // sent synchronously and any exception is ignored, so coupon handling and
                        // printing still run.
                        if (Global.sOfflineMode)
                        {
                            var orderInfo = new OrderVipInfo
                            {
                                vip_no = member.vip_no, appid = "YOUR_APP_ID",
                                pay_info_json = JsonUtils.ToJson(vipPayResultModel)
                            };
                            DaoManager.Get().LocalOrderMemberInfoDao().Insert(orderInfo);
                        }
                        else
                        {
                            //会员支付订单结果反馈
                            try
                            {
                                var vipPayResult = HttpRequester.PostSync<VipPayInfoResult>(ApiClient.VIP_PAY_RESULT,
                                    paramsMap);
                                if (vipPayResult != null && vipPayResult.IsSucceed())
                                {
                                    var result = vipPayResult.result;
                                    member.update_bonus = result.update_bonus;
                                    member.bonus = result.vip.bonus;
                                    member.wallet = result.vip.wallet;
                                    // Example: deductions of -300 by "积分支付" and 200 by "积分换购" give
                                    // a total of 500. A zero total is shown as an empty string.
                                    var consumeBonus = copy.pay_list.Where(pay => pay.name.Equals("积分支付") || pay.name.Equals("积分换购"))
                                        .Sum(pay => Math.Abs(pay.deduct_bonus));
                                    member.consume_bonus =
                                        consumeBonus != 0 ? DecimalUtils.Format(consumeBonus) : "";
                                }
                            }
                            catch (Exception)
                            {
                                // ignored
                            }
                        }
                    }

                    // Coupons and member balances change what the receipt shows, so the ticket and
                    // the cached summary are formatted again before printing.
                    CheckCouponPromotion(copy);
                    format = TicketFormatV2.Format(copy, Printer.getInnerPrinter());
                    lastOrderModel = new LastOrderModel(
                        copy.finish_time,
                        DecimalUtils.Format(copy.getTotalPrice()),
                        DecimalUtils.Format(changePrice),
                        DecimalUtils.Format(discountPrice),
                        pro_num,
                        format,
                        TicketFormat.Format(copy)
                    );
                    Global.sLastOrderModel = lastOrderModel;
                    if (GlobalSetting.Get().DeviceSetting.OrderFinishIsPrintReceive)
                    {
                        PrintManager.Get().PrintOrderTicket(copy);
                    }
                }));
                return false;
            }
        }

        /// <summary>
        /// 手动确认订单
        /// </summary>
        private static bool ManuallyAffirm(Order order)
        {
            return order.isManuallyAffirm;
        }

        /// <summary>
        /// Registers the order's promotion coupons with the server and stores the returned coupons
        /// on copy.coupon_bundle. When there are no coupons, the bundle is left as it was.
        /// </summary>
        private void CheckCouponPromotion(Order copy)
        {
            var couponList = PromotionManager.Get().getCoupon(copy);
            if (!(couponList is { Count: > 0 })) return;

            var noStr = "";
            var couponBundle = new CouponBundle();
            var noLong = DateUtils.getTimeStamp();
            foreach (var coupon in couponList)
            {
                var ec = new Coupon
                {
                    id = coupon.coupon_id,
                    price = coupon.price,
                    name = coupon.name
                };
                var couponNo = "";
                //优惠券编码均转为16位
                if (!string.IsNullOrEmpty(ec.id))
                {
                    // Coupons with an id start with 1 followed by the id. Cash coupons start with
                    // 0 followed by six digits of the capped amount.
                    couponNo = 1 + ec.id;
                    ec.type = "Discount coupon";
                }
                else
                {
                    // Cash coupon values are capped at 999 so the amount in cents fits the
                    // six-digit field.
                    if (ec.price > 999f) ec.price = 999f;
                    ec.type = "现金券";
                    // The code holds the capped price in cents, e.g. 20.00 gives 002000.
                    var no = DecimalUtils.ParseLong((ec.price * 100f).ToString());
                    couponNo = 0 + string.Format("{0:D6}", no);
                }

                if (string.IsNullOrEmpty(ec.name))
                    ec.name = ec.type;
                // The timestamp is incremented per coupon, so the coupons of one order get
                // distinct suffixes even when their prefixes match.
                var no2 = noLong++ + "";
                couponNo += no2;
                var check_code = EncryptUtils.GenCouponCheckCode(couponNo);
                couponNo += check_code;
                ec.bar_code = couponNo;
                // Codes are joined with commas, and the trailing comma is removed after the loop.
                noStr = noStr + couponNo + ",";
            }

            if (noStr.Length > 0)
                noStr = noStr.Substring(0, noStr.Length - 1);

            var paramsMap = new Map<string, string> { { "noList", noStr }, { "appid", "YOUR_APP_ID" } };

            if (copy.member != null)
                paramsMap.Put("vip_no", copy.member.vip_no);
            var reportResult = HttpRequester.PostSync<ReportCouponResultV2>(ApiClient.REGISTER_COUPON_V2, paramsMap);
            // Any failed or empty response sets the bundle to null, which clears
            // copy.coupon_bundle for the receipt.
            if (reportResult?.result == null || !reportResult.IsSucceed())
            {
                couponBundle = null;
            }
            else if (reportResult.IsSucceed())
            {
                var list = reportResult.result.couponList;
                if (list != null)
                    foreach (var ec in list)
                    {
                        // The bundle is built from the server's list, not from the locally
                        // generated coupons. Bottom text, bar code and name are filled only when
                        // non-empty, while the URL and remark are copied as given.
                        var newCoupon = new Coupon();
                        if (!string.IsNullOrEmpty(ec.bottom_text))
                            newCoupon.bottom_text = ec.bottom_text;
                        if (!string.IsNullOrEmpty(ec.no))
                            newCoupon.bar_code = ec.no;
                        if (!string.IsNullOrEmpty(ec.name))
                            newCoupon.name = ec.name;
                        newCoupon.qr_code_url = ec.url;
                        newCoupon.remark = ec.remark;
                        couponBundle.couponList.Add(newCoupon);
                    }
            }

            copy.coupon_bundle = couponBundle;
        }

        /// <summary>
        /// Saves a local sales-order record of the finished order. Its create time is the moment of
        /// this call, not the order's own create time, and insert failures are logged together with
        /// the record's JSON.
        /// </summary>
        private static void GetOnlineOrder(Order order, string printdata = null, bool isTQAisle = false)
        {
            if (order == null) return;
            var onlineOrder =
                new OnlineOrder
                {
                    no = order.getNo(),
                    type = "销售单",
                    create_time = DateUtils.SimpleFormat(),
                    price = order.getRealPrice().Format(),
                    original_price = order.getProOriginalPrice().Format(),
                    staff_no = LoginWindow.staffid,
                    relation_no = "",
                    pro_list = order.pro_list,
                    paymethod_list = order.pay_list,
                    member = order.member,
                    remark = "",
                    shop_name = ShopConfigUtils.Get().GetShop().name,
                    PrintData = printdata,
                    change_price = order.change_price.Format(),
                    is_refund_order = 0,
                    direct_payment = isTQAisle ? 1 : 0
                };
            try
            {
                DaoManager.Get().OnlineOrderLocalDao().Insert(onlineOrder);
            }
            catch (Exception e)
            {
                LogHelper.Error("插入本地订单异常：" + e.Message + ",订单详情：" + JsonUtils.ToJson(onlineOrder));
            }
        }
    }
}
