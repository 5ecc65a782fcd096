/*
 * Pulls pending shop orders from the server, accepts or prints them, and queues a voice
 * announcement for each. AutoAcceptOrder chooses which fetches to run from the order type and the
 * auto-accept settings. Mall orders go through an unprinted-numbers request and then a print-data
 * request. Delivery and in-store orders are confirmed through OrderOperate, whose response carries
 * the tickets to print. Every request is asynchronous and acts only inside its success callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ride.hardware.printer;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.net;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.RestCsharp;

namespace Ride.util;

public static class WaitDealOrderUtils
{
    public static void AutoAcceptOrder(string type = "", string deliveryType = "")
    {
        // A case matches only when its setting is on; otherwise control falls to default, which
        // runs every enabled kind. For example, "外送订单" with delivery auto-accept off still
        // triggers the mall and in-store fetches if those are enabled.
        switch (type)
        {
            case "线上商城订单" when GlobalSetting.Get().CommonSetting.StoreAutoAccept:
                PrintAutoMallData();
                break;
            case "外送订单" when GlobalSetting.Get().CommonSetting.DeliveryAutoAccept:
                // Only this path forwards deliveryType, so the default path's delivery fetch
                // announces with the generic text.
                PrintAutoAcceptDeliveryData(true, deliveryType);
                break;
            case "店内订单" when GlobalSetting.Get().CommonSetting.InStoreAutoAccept:
                PrintAutoAcceptDeliveryData();
                break;
            default:
                if (GlobalSetting.Get().CommonSetting.StoreAutoAccept) PrintAutoMallData();
                if (GlobalSetting.Get().CommonSetting.DeliveryAutoAccept) PrintAutoAcceptDeliveryData(true);
                if (GlobalSetting.Get().CommonSetting.InStoreAutoAccept) PrintAutoAcceptDeliveryData();
                break;
        }
    }
    
    public static void PrintAutoMallData()
    {
        HttpRequester.Post<MallUnprintNosResult>(ApiClient.GET_MALL_UNPRINT_NOS,
            Map(), new Success<MallUnprintNosResult>(data =>
            {
                if (!data.IsSucceed()) return;
                if (data.list is not { Count: > 0 }) return;
                // The numbers are joined with a trailing comma: A1 and A2 become "A1,A2,".
                var nos = data.list.Aggregate("", (current, no) => current + no + ",");
                HttpRequester.Post<OneClickToOrderResult>(ApiClient.GET_MALL_PRINT_DATA, Map("no", nos),
                    new Success<OneClickToOrderResult>(d =>
                    {
                        if (!d.IsSucceed()) return;
                        // Entries without a product list are skipped. Each remaining order prints
                        // one mall ticket and queues one announcement.
                        foreach (var td in d.delivery_detail.Where(td => td.product_list != null))
                        {
                            Print(null, true);
                            PrintManager.PrintMallDataTicket(td);
                            TaskManager.Get().Add2Stack(new VoiceBroadcastTask("您有新的线上商城订单，请注意查收"));
                        }
                    })
                );
            })
        );
    }

    public static void PrintAutoAcceptDeliveryData(bool isDelivery = false, string deliveryType = "")
    {
        HttpRequester.Post<WaitDealOrderNotifyResult>(ApiClient.MAIL_NOTIFY,
            Map(),
            new Success<WaitDealOrderNotifyResult>(data =>
            {
                if (!data.IsSucceed()) return;
                // The flag selects which list of numbers from the notification is confirmed:
                // delivery numbers when true, dinner numbers otherwise.
                var nos = isDelivery ? data.order_delivery_nos : data.order_dinner_nos;
                if (nos.IsEmpty()) return;
                OrderOperate(nos, "confirm", deliveryType);
            })
        );
    }

    public static void OrderOperate(string no, string op, string deliveryType = "")
    {
        var map = Map().Put("no", no).Put("op", op);
        HttpRequester.Post<OneClickToOrderResult>(ApiClient.ORDER_DELIVERY_OP, map,
            new Success<OneClickToOrderResult>(data =>
            {
                if (!data.IsSucceed()) return;
                // In-store details are formatted into print data, then printed and announced one
                // by one.
                if (data.dinner_detail.Count > 0)
                {
                    foreach (var paramsList in data.dinner_detail.Select(InStoreOrderFormat.PrintFormat))
                    {
                        PrintManager.Get().PrintPrintData(paramsList);
                        TaskManager.Get().Add2Stack(new VoiceBroadcastTask("您有新的店内订单，请注意查收"));
                    }
                }

                if (data.delivery_detail.Count <= 0 && !(data.third_detail.Count > 0)) return;
                var list = new List<ThirdOrDelivery>();
                // Delivery and third-party details are merged so they share one print-and-announce
                // loop.
                list.AddRange(data.delivery_detail);
                list.AddRange(data.third_detail);
                if (list.Count <= 0) return;
                foreach (var params1 in list)
                {
                    Print(params1.print_data, true);
                    // The voice text depends on deliveryType; any value not listed gives an empty
                    // announcement.
                    var str = deliveryType switch
                    {
                        "" => "您有新的订单，请注意查收",
                        "ws" => "您有新的外送订单，请注意查收",
                        "mt" => "您有新的美团订单，请注意查收",
                        "elm" => "您有新的饿了么订单，请注意查收",
                        _ => ""
                    };
                    TaskManager.Get().Add2Stack(new VoiceBroadcastTask(str));
                }
            })
        );
    }

    public static void Print(List<List<string>>? format, bool isThisClass = false)
    {
        if (format.IsEmpty())
        {
            LogHelper.Warn("订单打印异常，数据为空");
            return;
        }

        // Printer exceptions are logged as warnings instead of thrown, so a failing ticket does
        // not stop the loops that call Print.
        try
        {
            PrintManager.Get().PrintHandoverTicket(format);
        }
        catch (Exception e)
        {
            LogHelper.Warn($"接单打印失败,{e.Message}");
        }
    }

    public static ParamsMap Map()
    {
        // Each call returns a fresh map. The overload below puts one key and value into it, and
        // Put's return value allows chaining, as in OrderOperate.
        return new ParamsMap();
    }

    public static ParamsMap Map(string key, string value)
    {
        return new ParamsMap().Put(key, value);
    }
}
