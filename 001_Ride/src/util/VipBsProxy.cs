/*
 * Lets a member pick gift products granted by their rights, adds them to the current order, and
 * verifies the gift with the server when the order is about to finish. vipGiftRights fetches gift
 * groups, resolves their barcodes to local products through a queued task and shows a selection
 * dialog. The dialog's choice reaches apply, which stores the lines, order number and card number
 * in static fields and registers one shared instance as an order event watcher. From then on its
 * callbacks keep that state in step: the pre-finish event sends the verification, while deletes,
 * logout and clear prune or reset it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.Result;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.view;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using Ride.view.window;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ride.module.product;

namespace Ride.util;

public class VipBsProxy : OrderEventWatcher
{
    /// <summary>
    /// These static fields hold the single pending set of gift lines for the whole process. A later
    /// apply replaces them, and setEmpty resets all three.
    /// </summary>
    private static List<OrderPro>? pros;
    private static string? no;
    private static string? cardNo;
    private static VipBsProxy? mSingletonWatcher;

    public static void vipGiftRights(Member member, Window window, Action<bool, string> ac)
    {
        // Members without valid rights are rejected through ac before any request is sent.
        if (!member.RightIsValid())
        {
            ac.Invoke(false, "该会员不享受商品赠送权益");
            return;
        }

        HttpRequester.Post<QueryRightsProductResult>(ApiClient.GET_RIGHTS_GIFT_PRODUCT_GROUP, null,
            new Success<QueryRightsProductResult>(data =>
            {
                if (data.IsSucceed())
                {
                    var resultStr = data.result;
                    Map<string, List<RightsProduct>>? group = null;
                    try
                    {
                        // An empty JSON array returns from the callback without invoking ac. A
                        // parse failure is logged and leaves group null, and the check below also
                        // returns for that case without calling ac.
                        if (resultStr.Equals("[]")) return;
                        group = JsonConvert.DeserializeObject<Map<string, List<RightsProduct>>>(resultStr);
                    }
                    catch (Exception e)
                    {
                        LogHelper.Error(e, "会员权益商品解析异常");
                    }

                    if (resultStr == null || group == null || group.Count == 0)
                    {
                        return;
                    }

                    // Barcodes from every group are gathered into one list, so a single lookup
                    // task resolves all of them.
                    var barcodes = new List<string>();
                    foreach (var value in group.Values)
                    {
                        if (value != null)
                        {
                            foreach (var rightsProduct in value)
                            {
                                barcodes.Add(rightsProduct.bar_code);
                            }
                        }
                    }

                    var mapGiftNum = new Map<string, float>();
                    TaskManager.Get().Enqueue(
                        new FetchProByBarcodeListTask(barcodes),
                        result =>
                        {
                            if (result.IsSucceed)
                            {
                                var mapProduct = result.Data;
                                var productGroups = new List<RightsProductGroup>();
                                foreach (var pair in group)
                                {
                                    var productGroup = new RightsProductGroup();
                                    productGroup.name = pair.Key;
                                    var rightsProducts = pair.Value;
                                    if (rightsProducts != null)
                                    {
                                        foreach (var rightsProduct in rightsProducts)
                                        {
                                            var barcode = rightsProduct.bar_code;
                                            var product = mapProduct.Get(barcode);
                                            // A barcode with no local product triggers a warning
                                            // toast and is skipped. Its group is still added,
                                            // possibly with no products.
                                            if (product == null)
                                            {
                                                Toast.WaringGlobal($"商品未找到，请刷新商品后重试，条码：{barcode}", 2);
                                                continue;
                                            }

                                            var groupId = rightsProduct.group_id;
                                            // The group id is overwritten by each resolved entry,
                                            // so the last one decides it. If no entry resolved, id
                                            // keeps its default.
                                            productGroup.id = groupId;
                                            // The key joins group id and barcode: group 7 and
                                            // barcode 690 give "7_690". The dialog action rebuilds
                                            // the same key to look up this quantity, which is
                                            // rounded to four decimals.
                                            mapGiftNum.Put($"{groupId}_{barcode}", DecimalUtils.Trim(rightsProduct.handsel_num, 4));
                                            productGroup.proList.Add(product);
                                        }
                                    }

                                    productGroups.Add(productGroup);
                                }

                                var dlg = new VipRightGoodsDialog(member, productGroups, mapGiftNum)
                                {
                                    Action = productGroup =>
                                    {
                                        // This local list shadows the static pros field; apply
                                        // copies it into that field.
                                        var pros = new List<OrderPro>();
                                        var proList = productGroup.proList;
                                        foreach (var product in proList)
                                        {
                                            var orderPro = new OrderPro(product);
                                            var joinId = productGroup.id + "_" + product.bar_code;
                                            if (mapGiftNum.ContainsKey(joinId))
                                            {
                                                // Without a matching key, the line keeps the
                                                // quantity the OrderPro constructor gave it.
                                                orderPro.Num = mapGiftNum.Get(joinId);
                                            }

                                            orderPro.SetGift(true, "普通赠送");
                                            pros.Add(orderPro);
                                        }

                                        var order = OrderManager.Get().GetOrder();
                                        apply(order.getNo(), member, pros);
                                    }
                                };
                                // ShowDialog blocks until the dialog closes, so ac reports success
                                // only after the member has chosen or dismissed it.
                                dlg.ShowDialog();
                                ac.Invoke(true, "");
                            }
                            else
                            {
                                ac.Invoke(false, result.ErrMsg);
                            }
                        }
                    );
                }
                else
                {
                    ac.Invoke(false, data.getErrMsg());
                }
            }), err => ac.Invoke(false, err));
    }

    private static void apply(string no, Member? vip, List<OrderPro> pros)
    {
        // Registering the shared watcher here ties the pending gift to the order's later
        // pre-finish, delete, logout and clear events.
        OrderEventBus.Get().Register(getSingletonWatcher());
        foreach (var pro in pros)
        {
            pro.isRights = true;
            pro.PutAttachValue("tip", "会员权益赠送商品");
        }

        VipBsProxy.pros = pros;
        VipBsProxy.no = no;
        cardNo = vip.getCardNo();
        OrderManager.Get().addPro(pros);
        OrderEventBus.Get().NotifyForOrderDataChanged();

        // The lines are also added to the touch-screen dialog's list, so OnMemberLogout can remove
        // the same objects from it.
        if (LoginWindow.IsTouchModel)
        {
            foreach (var orderPro in pros)
            {
                TouchScreenMainWindowDialog.mOrderPros.Add(orderPro);
            }
        }
        else
        {
            foreach (var orderPro in pros)
            {
                TouchScreenMainWindowDialog.mOrderPros.Add(orderPro);
            }
        }
    }

    private static VipBsProxy getSingletonWatcher()
    {
        return mSingletonWatcher ??= new VipBsProxy();
    }

    public static void LoginMember(Window window, Action<Member?> action)
    {
        // The shop configuration decides whether a member number may be typed or must be scanned.
        // Either dialog reports the chosen member through action.
        if (ShopConfigUtils.Get().AllowInputVipNoQueryVip())
        {
            var dialog = new QueryMemberDialog("", window);
            dialog.setOKAction(action);
            dialog.ShowDialog();
        }
        else
        {
            var dialog = new ScanLoginMemberDialog(window);
            dialog.setOKAction(action);
            dialog.ShowDialog();
        }
    }

    private void consumeRights(Order order)
    {
        // With no pending gift, this returns without any request.
        if (TextUtils.isEmpty(no) || pros == null || pros.Count == 0)
        {
            return;
        }

        var member = order.member;
        // If the order has no member, the pending gift is dropped without a server call.
        if (member == null)
        {
            setEmpty();
            return;
        }

        // The request uses the finishing order's own number and member card, not the values stored
        // by apply.
        var orderNo = order.getNo();
        var paramsMap = new Map<string, string>();
        paramsMap.Put("no", orderNo, KeyAlreadyExistAction.REPLACE);
        paramsMap.Put("vip_no", member.getCardNo(), KeyAlreadyExistAction.REPLACE);
        var proArray = new JArray();
        foreach (var pro in pros)
        {
            var proItem = new JObject
            {
                { "proid", pro.ProId },
                { "barcode", pro.Barcode },
                { "name", pro.Name },
                { "price", pro.Price },
                { "unit_name", pro.UnitName },
                { "cate_id", pro.CateId },
            };
            proArray.Add(proItem);
        }

        paramsMap.Put("products", JsonUtils.ToJson(proArray), KeyAlreadyExistAction.REPLACE);
        try
        {
            // The call is synchronous, so the thread raising the pre-finish event waits for the
            // server's answer.
            var result = HttpRequester.PostSync<BaseResult>(ApiClient.VIP_RIGHTS_VERIFICATION, paramsMap);
            if (result.IsSucceed())
            {
                setEmpty();
            }
            else
            {
                throw new Exception(result.getErrMsg());
            }
        }
        catch (Exception e)
        {
            // A server error and a transport failure both end here. They are rethrown with a fixed
            // prefix plus the original message, so the exception leaves OnPreFinish and the
            // pending state is kept.
            throw new Exception("会员权益赠送商品核销失败：" + e.Message);
        }
    }

    private void setEmpty()
    {
        pros = null;
        no = null;
        cardNo = null;
        LogHelper.Info("会员权益赠送商品清空");
    }

    public void OnMemberLogin(Member? member)
    {
    }

    public void OnMemberLogout(Member member)
    {
        if (!string.IsNullOrEmpty(no))
        {
            // Every line flagged isRights is removed from the order, not only the stored ones.
            // Only then is the discount recounted and listeners notified.
            OrderManager.Get().GetPros().RemoveAll(pro => pro.isRights);
            if (pros != null)
            {
                foreach (var orderPro in pros)
                {
                    TouchScreenMainWindowDialog.mOrderPros.Remove(orderPro);
                }
            }

            OrderManager.Get().GetOrder().recountDiscountPrice();
            OrderEventBus.Get().NotifyForOrderDataChanged();
        }

        // State is cleared even when nothing was pending.
        setEmpty();
    }

    public void OnAddedPro(OrderPro pro)
    {
    }

    public void OnDelPro(OrderPro pro)
    {
        if (pro.isRights)
        {
            // Removing the deleted line from the pending list keeps it out of the verification
            // request.
            pros?.RemoveAll(orderPro => orderPro.Equals(pro));
        }
    }

    public void OnEditPro(OrderPro pro)
    {
    }

    public void OnAddPayMethod(PayMethod payMethod)
    {
    }

    public void OnOrderDataChanged()
    {
    }

    public void OnPreFinish(Order order)
    {
        consumeRights(order);
    }

    public void OnFinish(Order order)
    {
    }

    public void OnClear(Order order)
    {
        // Clearing the order drops the pending gift without verifying it.
        setEmpty();
    }

    public void OnManualClear(Order order)
    {
    }

    public void OnPayError(PayMethod payMethod, string msg)
    {
    }

    public void OnUnregister(OrderEventWatcher watcher)
    {
    }
}
