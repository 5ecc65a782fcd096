/*
 * Keeps orders whose barcode payment outcome is uncertain in a local table and later resolves them
 * against the server. SaveExceptionOrder stores the order JSON with its payment number. Each
 * CheckExceptionOrderDao call takes the first stored record and queries its payment. If the
 * payment was made and covers the order, it adds the payment, stores the order as an offline order
 * and syncs it. A record is removed when its payment is refused or falls short, when its sync
 * succeeds, or when it has been tried more than five times.
 */
using Ride.hardware.printer;
using Ride.hardware.printer.model;
using Ride.module.database.dbhelper;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ride.util
{
    /// <summary>
    /// 异常处理工具类
    /// </summary>
    public static class ExceptionOrdersUtils
    {
        /// <summary>
        /// 检查是否有异常订单
        /// </summary>
        public static void CheckExceptionOrderDao()
        {
            // Only the first stored record is handled per call, so several pending orders are
            // worked through over repeated calls.
            var exceptionOrders = DaoManager.Get().exceptionOrdersDao().QueryAll();
            if (exceptionOrders == null || exceptionOrders.Count <= 0)
                return;

            var exceptionOrder = exceptionOrders[0];
            var payno = exceptionOrder.payNo;
            var date = exceptionOrder.date;
            var orderNo = exceptionOrder.no;
            var order = JsonUtils.FromJson<Order>(exceptionOrder.content);

            // _mapCount counts calls per order number. The sixth call for the same number deletes
            // the record without querying.
            if (!_mapCount.ContainsKey(orderNo))
            {
                _mapCount.Put(orderNo, 1, KeyAlreadyExistAction.REPLACE);
            }
            else
            {
                var v = _mapCount.Get(orderNo) + 1;
                _mapCount.Put(orderNo, v, KeyAlreadyExistAction.REPLACE);
            }

            if (_mapCount.Get(orderNo) > 5)
            {
                DeletedExceptionOrderByNo(orderNo);
                return;
            }

            try
            {
                // The result is handled in callbacks. The outer catch logs exceptions thrown while
                // issuing the request.
                HttpRequester.Post<MicroPayResult>(ApiClient.OFF_LINE_QUERY,
                    new ParamsMap().Put("pay_no", payno),
                    new Success<MicroPayResult>((result =>
                    {
                        // A null result, or one that still needs a query, leaves the record in
                        // place for the next check.
                        if (result == null)
                            return;
                        if (result.NeedQuery())
                            return;

                        if (result.IsSucceed())
                        {
                            // The confirmed payment becomes a paid barcode entry. Its fee fills
                            // both fee and fee_back_price, and the price is only set when the
                            // server returns one.
                            var payMethod = new PayMethod()
                            {
                                name = result.pay_method,
                                pay_no = result.pay_no,
                                is_barcode_pay = true,
                                paid = true
                            };

                            var fee_info = result.fee_info;
                            if (fee_info != null)
                            {
                                payMethod.fee = payMethod.fee_back_price = DecimalUtils.Parse(fee_info.fee);
                            }

                            if (!string.IsNullOrEmpty(result.price))
                                payMethod.price = DecimalUtils.Trim(result.price);

                            order.pay_list.Add(payMethod);
                            // If the confirmed payment still leaves the order unpaid, the record
                            // is dropped instead of syncing a partial order.
                            var payup = order.isPayup();
                            var logMsg = string.Format("异常订单查询上报成功{0}，单号{1}，金额：{2} ", payMethod.name, payno, payMethod.price);
                            LogHelper.Info(logMsg);
                            if (!payup)
                            {
                                LogHelper.Info("异常订单查询成功,但支付金额未全部支付，删除本地该订单");
                                DeletedExceptionOrderByNo(orderNo);
                                return;
                            }

                            // This write-back must happen before SetSyncOrderInfo, which reads the
                            // order from exceptionOrder.content. The change stays in memory and is
                            // not written to the table.
                            exceptionOrder.content = JsonUtils.ToJson(order);
                            var order_list = SetSyncOrderInfo(exceptionOrder);
                            var offLineOrder = new OffLineOrder(order_list, orderNo);
                            // The offline copy is inserted before the upload. A failed insert is
                            // only logged, and the upload still runs.
                            OfflineOrderDao dao = DaoManager.Get().OfflineOrderDao();
                            try
                            {
                                dao.Insert(offLineOrder);
                            }
                            catch (Exception exception)
                            {
                                LogHelper.Error(exception, "离线订单插入失败");
                            }

                            //上传服务器
                            var ParamsMap = new Map<string, string>();
                            ParamsMap.Put("order_list", order_list);
                            HttpRequester.Post<BaseResult>(ApiClient.SYNC_ORDER, ParamsMap,
                                new Success<BaseResult>((res =>
                                    {
                                        // On success, both the offline copy and the exception
                                        // record are removed. On a failed response or network
                                        // error, both stay, and the exception record is queried
                                        // again on a later check.
                                        if (res.IsSucceed())
                                        {
                                            dao.DeleteByNo(new[] { orderNo });
                                            DeletedExceptionOrderByNo(orderNo);
                                        }
                                        else
                                        {
                                            LogHelper.Warn($"同步订单失败：单号{orderNo}，返回数据：{JsonUtils.ToJson(res)}");
                                        }
                                    })),
                                new Error((err =>
                                {
                                    LogHelper.Warn($"同步订单失败：单号{orderNo}，可能是网络原因");
                                })));
                        }
                        else
                        {
                            // Any other query outcome is treated as unpaid, and the record is
                            // deleted.
                            LogHelper.Info("异常订单查询失败,删除本地该订单" + orderNo + "，支付单号" + payno);
                            DeletedExceptionOrderByNo(orderNo);
                        }
                    })));
            }
            catch (Exception e)
            {
                LogHelper.Error("异常订单查询上报异常:" + e.Message);
            }
        }

        /// <summary>
        /// Builds the upload payload: a one-element JSON list holding the sync model. The stored
        /// timestamp becomes the create and finish time. Member bonus info is included when the
        /// order has a member, and the ticket formatted for the inner printer is attached as print
        /// data.
        /// </summary>
        private static string SetSyncOrderInfo(ExceptionOrder exceptionOrder)
        {
            var date = exceptionOrder.date;
            var orderNo = exceptionOrder.no;
            var order = JsonUtils.FromJson<Order>(exceptionOrder.content, false);
            order.setNo(orderNo);
            order.finish_time = order.create_time = date ?? "";
            VipPayInfoModel memberPayinfo = null;
            if (order.member != null)
            {
                var _totalPrice = order.getPayTypePrice().ToString() ?? "";
                memberPayinfo = new VipPayInfoModel(order, ShopConfigUtils.Get().GetShop().id,
                    _totalPrice);
            }

            var send = TicketFormatV2.Format(order, Printer.getInnerPrinter());
            var syncOrderModel = new SyncOrderModel(order);
            syncOrderModel.SetPrintData(JsonUtils.ToJson(send));
            syncOrderModel.setUpdateBonusInfo(memberPayinfo);
            var list = new List<SyncOrderModel>() { syncOrderModel };
            return JsonUtils.ToJson(list);
        }

        /// <summary>
        /// 保存异常订单
        /// </summary>
        /// <param name="order"></param>
        /// <param name="payno"></param>
        public static void SaveExceptionOrder(Order order, string payno)
        {
            // Orders without a number or payment number are not stored. date is the current Unix
            // time in seconds, as a string.
            var no = order.getNo();
            if (no.IsEmpty() || payno.IsEmpty())
                return;

            var date = DateUtils.getTimeStampSeconds() + ""; //当前时间
            var content = JsonUtils.ToJson(order);
            var exceptionOrder = new ExceptionOrder
            {
                no = no,
                payNo = payno,
                content = content,
                date = date
            };
            var list = new List<ExceptionOrder>()
            {
                exceptionOrder
            };
            DaoManager.Get().exceptionOrdersDao().Insert(list);
        }

        /// <summary>
        /// 删除本地异常订单
        /// </summary>
        /// <param name="no"></param>
        public static void DeletedExceptionOrderByNo(string no)
        {
            if (no.IsEmpty())
                return;
            DaoManager.Get().exceptionOrdersDao().DeleteByNo(no);
        }


        /// <summary>
        /// Held in memory only, so attempt counts start again from zero when the process restarts.
        /// Nothing in this class removes entries.
        /// </summary>
        private static Map<string, int> _mapCount = new Map<string, int>();
    }
}
