/*
 * Keeps the one shopping cart the till works on: product rows, gift rows and payments held in a
 * single Order, reached through the lazily built Get() instance. Building the instance loads the
 * cart saved for the current staff number, and edits that end in OnProEdited write the rows back
 * on a background task. Adding a row runs in this order: gift check, promotion setup, member price
 * and discount rules, discount recount, then merge and sort. Changes go out as OrderEventBus
 * events so other parts can follow each change.
 */
using System.Collections.Generic;
using System.Linq;
using Ride.module.database.dbhelper;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.promotion.promotionactivity;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.util;

namespace Ride.module.order
{
    public partial class OrderManager
    {
        /// <summary>
        /// Built on the first Get() and reset to null by SetEmpty(), so the next Get() builds a new
        /// manager that reloads the saved cart.
        /// </summary>
        private static OrderManager sInstance;
        /// <summary>
        /// The single order whose rows, gift rows and payments are handed out by GetPros,
        /// GetGiftPros, GetPays and GetOrder.
        /// </summary>
        private Order mOrder;

        private OrderManager()
        {
            // The order must exist before Init, because Init clears it and adds rows to it.
            mOrder = new Order();
            Init();
        }

        public static OrderManager Get()
        {
            return sInstance ?? (sInstance = new OrderManager());
        }

        public void Init()
        {
            // Reads the cart records stored under the current staff number; only the first one is
            // parsed back into rows.
            List<string> pros = Dao().QueryByStaffNo(StaffNo());
            if (pros != null && pros.Count > 0)
            {
                string cur = pros[0];
                List<OrderPro> proList = JsonUtils.FromJson<List<OrderPro>>(cur);
                // A record that does not parse leaves the current cart as it is, since clear and
                // add run only on a non-null list.
                if (proList != null)
                {
                    mOrder.clear();
                    // Goes through the list overload, so restored rows merge or stay apart by the
                    // cart's Overlay setting, and the load is saved again.
                    addPro(proList);
                }
            }

            if (pros != null && pros.Count > 1)
            {
                // With more than one record stored, all are deleted and the cart just loaded is
                // written back under the same staff number.
                Dao().DeleteByStaffNo(StaffNo());
                Save2db();
            }
        }

        public List<OrderPro> GetPros()
        {
            return mOrder.pro_list;
        }

        public List<OrderPro> GetGiftPros()
        {
            return mOrder.gift_pro_list;
        }

        public List<PayMethod> GetPays()
        {
            return mOrder.pay_list;
        }

        public List<PayMethod> CheckPays()
        {
            var payMethodList = mOrder.pay_list;
            if (payMethodList is { Count: > 0 })
            {
                // Drops at most one payment per call: the first that holds both an order number
                // and an auth code from an order other than the current one.
                foreach (var payMethod in payMethodList.Where(payMethod =>
                             payMethod.order_no.NotEmpty() && payMethod.auth_code.NotEmpty() &&
                             !payMethod.order_no.Equals(mOrder.getNo())))
                {
                    payMethodList.Remove(payMethod);
                    // Leaving at once matters, because removing from the list while the Where
                    // query still walks it would make the next step throw.
                    break;
                }
            }

            return payMethodList;
        }

        /// <summary>
        /// Unlike the two overloads below, this one does not read the cart setting; called without
        /// a second argument it takes the merging path.
        /// </summary>
        public void addPro(OrderPro pro, bool IsSplitPro = false)
        {
            AddPro(pro, IsSplitPro);
        }

        public void addPro(OrderPro pro, int index)
        {
            AddPro(pro, IsSplitPro(), index);
        }

        public void addPro(List<OrderPro> pros)
        {
            AddPro(pros, IsSplitPro());
        }

        /// <summary>
        /// The incoming object may not end up in the cart: a gift match adds a copy, and a barcode
        /// match adds its quantity to an existing row. insert_index is used only on the split or
        /// loose path.
        /// </summary>
        public void AddPro(OrderPro orderPro, bool split, int insert_index = -1)
        {
            // Set when the row carries a discount after pricing, so the order's discount totals
            // get recounted.
            bool flag = false;
            List<OrderPro> orderProList = GetPros();
            List<OrderPro> giftPros = GetGiftPros();
            if (giftPros is { Count: > 0 })
            {
                // A gift row for the same product with enough quantity left is used first.
                // Example: gift Num 3 and a scan of 1 adds a copy with Num 1 and leaves the gift
                // at 2; a scan of 4 matches no gift and goes on as a normal sale.
                foreach (var pro in giftPros.Where(pro => pro.ProId.Equals(orderPro.ProId) && pro.Num >= orderPro.Num))
                {
                    OrderPro copy = pro.Copy();
                    copy.Num = orderPro.Num;
                    orderProList.Add(copy);
                    orderPro.IsGift = true;
                    pro.Num -= orderPro.Num;
                    // A used-up gift row is removed, and the return straight after keeps that
                    // removal from disturbing the loop. This path runs no promotion setup, sends
                    // no event and does not save.
                    if (pro.Num <= 0f) giftPros.Remove(pro);
                    return;
                }
            }

            // Split mode or a loose row: the row is always a new cart row, never merged.
            if (split || orderPro.IsLoose)
            {
                if (insert_index >= 0)
                {
                    orderProList.Insert(insert_index, orderPro);
                }
                else
                {
                    orderProList.Add(orderPro);
                }

                // Promotion setup runs before member pricing; the checks below read PromotionId
                // and PromotionPlanNo as they stand after it.
                var setup1 = PromotionManager.Get().setup(orderPro);
                if (mOrder.isLogined())
                {
                    // Member price tiers apply only to rows outside any promotion and promotion
                    // plan.
                    if (ShopConfigUtils.Get().IsEnableVipPrice() && orderPro.PromotionId.IsEmpty() &&
                        orderPro.PromotionPlanNo.IsEmpty())
                        orderPro.SetVipPriceIndex(mOrder.member.getVipPriceIndex(), false);
                    
                    if (orderPro.PromotionPlanNo.IsEmpty() && ShopConfigUtils.Get().IsEnableDiscount())
                    {
                        // Special-price items at member level take the member rate on top of the
                        // row's own rate, keyed by ProId plus StyleId, or plus "0" with no style.
                        // Example: member rate 0.9 times row rate 0.8 gives 0.72, kept to 5
                        // decimals.
                        if (
                            ShopConfigUtils.Get().IsSpecialPriceOnVipLevel() &&
                            orderPro.PromotionId.NotEmpty() &&
                            PromotionManager.Get()
                                .IsParticipationSpecialPrice(orderPro.ProId +
                                                             (orderPro.StyleId.IsEmpty() ? "0" : orderPro.StyleId))
                        )
                        {
                            float rate = mOrder.member.getDiscountRate();
                            rate = DecimalUtils.Trim(rate * orderPro.DiscountRate, 5);
                            if (rate > 0 && orderPro.ProId.NotEmpty())
                                orderPro.SetDiscountRate(rate, "会员折扣");
                        }
                        else
                        {
                            // Otherwise only a row with no discount yet, not marked as
                            // undiscounted and in no promotion, takes the plain member rate.
                            if (!orderPro.IsDiscounted() && !orderPro.IsUnDiscount() && orderPro.PromotionId.IsEmpty())
                            {
                                float rate = mOrder.member.getDiscountRate();
                                if (rate > 0 && orderPro.ProId.NotEmpty())
                                    orderPro.SetDiscountRate(rate, "会员折扣");
                            }
                        }
                    }
                }

                if (orderPro.HasDiscounts()) flag = true;
                OrderEventBus.Get().NotifyForAddedPro(orderPro);
                // Both operands are bools already computed, so | and || give the same result:
                // recount when the row has discounts or setup returned true.
                if (flag | setup1) mOrder.recountDiscountPrice();
                // Saves without an edit event; the added-row event above is the only notice on
                // this path.
                OnProEdited();
            }
            else
            {
                if (orderPro.Barcode.NotEmpty())
                {
                    // Merging needs a barcode on both rows, an existing row not of type "散称", and
                    // Equals to hold between them.
                    foreach (var orderPro2 in orderProList.Where(pro2 =>
                                                     !pro2.Type.Equals("散称") &&
                                                     !pro2.Barcode.IsEmpty()).Where(pro2 =>
                                                     pro2.Equals(orderPro)))
                    {
                        // Quantity goes onto the existing line, and the promotion and member-price
                        // steps below act on that line.
                        orderPro2.AddNum(orderPro.Num);
                        // OriginalNum grows by the same quantity as Num.
                        orderPro2.OriginalNum += orderPro.Num;
                        orderPro = orderPro2;
                        var setup2 = PromotionManager.Get().setup(orderPro);
                        if (mOrder.isLogined())
                        {
                            if (ShopConfigUtils.Get().IsEnableVipPrice() && orderPro.PromotionId.IsEmpty() &&
                                orderPro.PromotionPlanNo.IsEmpty())
                                orderPro.SetVipPriceIndex(mOrder.member.getVipPriceIndex(), false);
                            if (orderPro.PromotionPlanNo.IsEmpty() && ShopConfigUtils.Get().IsEnableDiscount())
                            {
                                if (
                                    ShopConfigUtils.Get().IsSpecialPriceOnVipLevel() &&
                                    orderPro.PromotionId.NotEmpty() &&
                                    PromotionManager.Get()
                                        .IsParticipationSpecialPrice(orderPro.ProId +
                                                                     (orderPro.StyleId.IsEmpty()
                                                                         ? "0"
                                                                         : orderPro.StyleId))
                                )
                                {
                                    float rate = mOrder.member.getDiscountRate();
                                    rate = DecimalUtils.Trim(rate * orderPro.DiscountRate, 5);
                                    if (rate > 0 && orderPro.ProId.NotEmpty())
                                        orderPro.SetDiscountRate(rate, "会员折扣");
                                }
                                else
                                {
                                    if (!orderPro.IsDiscounted() && !orderPro.IsUnDiscount() &&
                                        orderPro.PromotionId.IsEmpty())
                                    {
                                        float rate = mOrder.member.getDiscountRate();
                                        if (rate > 0 && orderPro.ProId.NotEmpty())
                                            orderPro.SetDiscountRate(rate, "会员折扣");
                                    }
                                }
                            }
                        }

                        if (orderPro.HasDiscounts()) flag = true;
                        OrderEventBus.Get().NotifyForAddedPro(orderPro);
                        if (flag | setup2) mOrder.recountDiscountPrice();
                        // After pricing, the merge may still join the updated row with another
                        // equal row at the same unit price.
                        MergeAndResortPros();
                        // Passing the existing row makes listeners get an edit event for it as
                        // well as the add event.
                        OnProEdited(orderPro);
                        return;
                    }
                }

                // No barcode or no equal row: a new row is appended, which MergeAndResortPros
                // below may still join to an earlier row selling at the same unit price.
                orderProList.Add(orderPro);
                var setup = PromotionManager.Get().setup(orderPro);
                if (mOrder.isLogined())
                {
                    if (ShopConfigUtils.Get().IsEnableVipPrice() && orderPro.PromotionId.IsEmpty() &&
                        orderPro.PromotionPlanNo.IsEmpty())
                        orderPro.SetVipPriceIndex(mOrder.member.getVipPriceIndex(), false);
                    if (orderPro.PromotionPlanNo.IsEmpty() && ShopConfigUtils.Get().IsEnableDiscount())
                    {
                        if (
                            ShopConfigUtils.Get().IsSpecialPriceOnVipLevel() &&
                            orderPro.PromotionId.NotEmpty() &&
                            PromotionManager.Get()
                                .IsParticipationSpecialPrice(orderPro.ProId +
                                                             (orderPro.StyleId.IsEmpty() ? "0" : orderPro.StyleId))
                        )
                        {
                            float rate = mOrder.member.getDiscountRate();
                            rate = DecimalUtils.Trim(rate * orderPro.DiscountRate, 5);
                            if (rate > 0 && orderPro.ProId.NotEmpty())
                                orderPro.SetDiscountRate(rate, "会员折扣");
                        }
                        else
                        {
                            if (!orderPro.IsDiscounted() && !orderPro.IsUnDiscount() && orderPro.PromotionId.IsEmpty())
                            {
                                float rate = mOrder.member.getDiscountRate();
                                if (rate > 0 && orderPro.ProId.NotEmpty())
                                    orderPro.SetDiscountRate(rate, "会员折扣");
                            }
                        }
                    }
                }


                if (orderPro.HasDiscounts()) flag = true;
                OrderEventBus.Get().NotifyForAddedPro(orderPro);
                if (flag | setup) mOrder.recountDiscountPrice();
                MergeAndResortPros();
                OnProEdited();
            }
        }

        public void AddPro(List<OrderPro> pros, bool split)
        {
            // Worked out over all incoming rows before any are merged away, so a discounted row
            // that merges still triggers the recount. Unlike the single add, this path runs no
            // gift check, promotion setup or added-row event.
            bool flag = pros.Any(pro => pro.HasDiscounts());
            List<OrderPro> list = GetPros();
            if (split)
            {
                list.AddRange(pros);
                if (flag) mOrder.recountDiscountPrice();
                OnProEdited();
            }
            else
            {
                for (int j = 0; j < pros.Count; j++)
                {
                    OrderPro pro = pros[j];
                    foreach (var orderPro in list.Where(oPro => oPro.Equals(pro)))
                    {
                        orderPro.AddNum(pro.Num);
                        // Removes the merged entry from the caller's list; j-- makes the loop read
                        // the index the next row moved into. Example: with [A, B] and A merged, j
                        // drops to -1, then 0 reads B.
                        pros.RemoveAt(j--);
                        break;
                    }
                }

                if (pros.Count > 0)
                {
                    if (mOrder.isLogined())
                    {
                        foreach (var pro in pros)
                        {
                            // Rows kept as new ones get the member's price tier whenever someone
                            // is logged in, with no check on the VIP price setting or on
                            // promotions.
                            pro.SetVipPriceIndex(mOrder.member.getVipPriceIndex(), false);
                        }
                    }

                    list.AddRange(pros);
                }

                if (flag) mOrder.recountDiscountPrice();
                MergeAndResortPros();
                OnProEdited();
            }
        }

        /// <summary>
        /// Joins lines that Equals takes for the same item into the first of them, as AddPro joins a
        /// scan into a line (never loose or barcode-less lines, never in split mode), as long as both
        /// sell at the same unit price (so a promotion's split keeps its reduced units apart), then
        /// sorts the cart so the lines of one product stand together, in the order each product
        /// first appears.
        /// </summary>
        public void MergeAndResortPros(bool merge = true, bool resort = true)
        {
            List<OrderPro> list = GetPros();
            if (merge && !IsSplitPro())
            {
                // list.Count is read again on each pass, since the inner loop shortens the list.
                for (int i = 0; i < list.Count; i++)
                {
                    OrderPro pro = list[i];
                    if (!CanMerge(pro)) continue;
                    // Walks from the end so RemoveAt(j) only shifts rows already visited. Example:
                    // [A(1), B, A(2)] at equal unit prices becomes [A(3), B].
                    for (int j = list.Count - 1; j > i; j--)
                    {
                        if (!CanMerge(list[j]) || !list[j].Equals(pro) || list[j].GetSingleRealPrice() != pro.GetSingleRealPrice()) continue;
                        pro.AddNum(list[j].Num);
                        list.RemoveAt(j);
                    }
                }
            }

            if (resort)
            {
                // GroupBy keeps groups in order of each ProId's first appearance and rows in their
                // old order within a group, so [A, B, A'] becomes [A, A', B]. ToList builds the
                // result before Clear empties its source.
                List<OrderPro> sorted = list.GroupBy(pro => pro.ProId).SelectMany(group => group).ToList();
                list.Clear();
                // Refilling changes the list GetPros returned instead of making a new one.
                list.AddRange(sorted);
            }
        }

        private static bool CanMerge(OrderPro pro)
        {
            return !pro.IsLoose && !pro.Type.Equals("散称") && pro.Barcode.NotEmpty();
        }

        /// <summary>
        /// Split mode means Overlay is off: equal scans stay separate rows; with Overlay on they
        /// stack onto one row.
        /// </summary>
        private static bool IsSplitPro()
        {
            return !GlobalSetting.Get().ShoppingCartSetting.Overlay;
        }

        public void DelPro(OrderPro pro)
        {
            List<OrderPro> list = GetPros();
            // Matches by reference, not Equals, so only that exact row object is removed; a row
            // not in the cart changes nothing.
            foreach (var orderPro in list.Where(oPro => oPro == pro))
            {
                list.Remove(orderPro);
                Reporter.Get().delOrderPro(pro);
                OrderEventBus.Get().NotifyForDelPro(pro);
                // Removing the last row clears the whole order through Clear, which also sends the
                // clear event and saves.
                if (list.Count == 0) Clear();
                bool recount = false;
                // Setup runs again on the removed row only when it is promotional; a true result
                // or a discounted row forces a recount.
                if (PromotionManager.Get().promotional(orderPro))
                    recount = PromotionManager.Get().setup(orderPro);
                if (recount || orderPro.HasDiscounts())
                    mOrder.recountDiscountPrice();
                OnProEdited();
                return;
            }
        }

        /// <summary>
        /// Saves first, then sends an edit event only when a row is given.
        /// </summary>
        private void OnProEdited(OrderPro pro = null)
        {
            Save2db();
            if (pro != null)
                OrderEventBus.Get().NotifyForEditPro(pro);
        }

        public Order GetOrder()
        {
            return mOrder;
        }

        public void addPay(List<PayMethod> pays)
        {
            foreach (var pay in pays)
            {
                AddPay(pay);
            }
        }

        public void addPay(params PayMethod[] pays)
        {
            foreach (var pay in pays)
            {
                AddPay(pay);
            }
        }

        public void AddPay(PayMethod newPay)
        {
            // Payments that trim to zero or less at 2 decimals are dropped; a UIPrice of 0.004
            // trims to 0.00 and is ignored.
            if (DecimalUtils.Trim(newPay.UIPrice, 2) <= 0) return;
            // A payment tied to another order's number is refused; one with no order number is
            // accepted.
            if (newPay.order_no.NotEmpty() && !newPay.order_no.Equals(mOrder.getNo())) return;
            List<PayMethod> list = GetPays();
            if (newPay.overlap())
            {
                list.Add(newPay);
            }
            else
            {
                // 不叠加的支付方式，也加入，要不然在挂单处理时会漏掉这一条
                list.Add(newPay);
            }

            OrderEventBus.Get().NotifyForAddPayMethod(newPay);
            // The voice readout is skipped when turned off and for payments of type "优惠"; the
            // spoken amount comes from price, not UIPrice.
            if (!GlobalSetting.Get().CashierSetting.IsVoiceBroadcast || newPay.type.Equals("优惠")) return;
            string text = DecimalExtensions.Format(newPay.price);
            string str = newPay.Name + "收款" + text + "元";
            TaskManager.Get().Add2Stack(new VoiceBroadcastTask(str), "DEF_QUEUE_TAG", 50);
        }

        public bool hasOnlinePay()
        {
            // True when any payment is a bonus deduction, or a shopping-card payment that already
            // has a pay_no.
            return GetPays().Any(method =>
                (method.isBonusDeduct() || (method.isShoppingCard() && !string.IsNullOrEmpty(method.pay_no))));
        }

        public void Clear()
        {
            // Clears, sends the clear event, then saves the now empty row list under the staff
            // number.
            mOrder.clear();
            OrderEventBus.Get().notifyForClear(mOrder);
            OnProEdited();
        }

        public void RemovePay(List<PayMethod> pays)
        {
            RemovePay(pays.ToArray());
        }

        public void RemovePay(params PayMethod[] pay)
        {
            // One recount after the loop covers any number of "优惠" payments; the flag follows the
            // passed items, whether or not each was found in the list.
            bool discount = false;
            List<PayMethod> list = GetPays();
            foreach (var payMethod in pay)
            {
                list.Remove(payMethod);
                if (payMethod.Type.Equals("优惠"))
                    discount = true;
            }

            if (discount) mOrder.recountDiscountPrice();
        }

        public void RemovePayByName(string name)
        {
            // Only the first payment with that name is removed; returning at once keeps the
            // removal from disturbing the loop.
            foreach (var payMethod in GetPays().Where(method => method.name.Equals(name)))
            {
                RemovePay(payMethod);
                return;
            }
        }

        private ShoppingCartProDao Dao()
        {
            return DaoManager.Get().ShoppingCartProDao();
        }

        private string StaffNo()
        {
            // Saved carts are keyed by the current staff number, so each staff member restores
            // their own cart.
            return ShopConfigUtils.Get().GetCurStaff().no;
        }

        private void Save2db()
        {
            // The staff number and rows are read when the task runs, not when it is created.
            SimpleTask task = new SimpleTask(() => { Dao().UpdateByStaffNo(StaffNo(), GetPros()); });
            task.ExecAsync();
        }

        public static void SetEmpty()
        {
            // Nothing is saved here, so the next Get() reloads whatever was last stored for the
            // staff current at that time.
            sInstance?.mOrder.clear();
            sInstance = null;
        }

        public void SetNum(OrderPro pro, float num, bool isRecord = true)
        {
            // Rows not in the cart are ignored before anything is reported.
            if (!Contains(pro)) return;
            // When isRecord is true, the old and new quantity are reported before the change.
            if (isRecord) Reporter.Get().modifyOrderProNum(pro, pro.Num, num);
            pro.Num = num;
            var setup = PromotionManager.Get().setup(pro);
            // Recounts when setup returned true, the row is promotional, or it has discounts;
            // promotional is asked only when setup returned false.
            if (!(!setup && !PromotionManager.Get().promotional(pro)) || pro.HasDiscounts())
                mOrder.recountDiscountPrice();
            // Sends an edit event for the row as well as saving.
            OnProEdited(pro);
        }

        public bool Contains(OrderPro orderPro)
        {
            return mOrder.pro_list.Contains(orderPro);
        }
    }
}
