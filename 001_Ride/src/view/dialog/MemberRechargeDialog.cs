/*
 * Recharges a member's stored-value card. The dialog either opens with a member already supplied,
 * which locks the card field, or looks a member up from the card number or phone typed into etNo
 * through a queued QueryMemberTask. The chosen plan, amounts and pay method feed OnClickRecharge,
 * which either opens a scan-to-pay dialog or posts the recharge itself. Both routes end in
 * OnRechargeResult, which prints a receipt and then closes or resets the dialog. The mIsPaying
 * flag is shared across these steps so a second payment is refused while one is pending.
 */
using Ride.hardware;
using Ride.hardware.printer;
using Ride.hardware.printer.util;
using Ride.module;
using Ride.module.member.model;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;
using Ride.view.window;
using System;
using System.Collections.Generic;
using System.Windows;
using Button = System.Windows.Controls.Button;
using ListBox = System.Windows.Controls.ListBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using TextBox = System.Windows.Controls.TextBox;

namespace Ride.view.dialog
{
    public class MemberRechargeDialog : RechargeDialog
    {
        /// <summary>
        /// Member currently shown. It is null until one is passed in or found by a query, and Reset
        /// sets it back to null.
        /// </summary>
        private Member mMember;

        /// <summary>
        /// Result of the last successful recharge; RefreshUI reads it for the order fields and
        /// OnClickPrint reads it for the receipt.
        /// </summary>
        private MemberRechargeResult mRechargeOrderResult;

        /// <summary>
        /// True when a member was passed to the constructor; such a dialog closes after a
        /// successful recharge instead of resetting for the next member.
        /// </summary>
        private readonly bool mIsFromMember;

        public bool mForBind = false;

        public MemberRechargeDialog(Window owner = null, Member member = null) : base(owner)
        {
            mMember = member;
            mIsFromMember = member != null;
            if (mIsFromMember) gMemberRefund.Visibility = Visibility.Visible;
            if (mIsFromMember)
            {
                // Removing etNo from the input list keeps focus moves and Reset away from the
                // locked card field.
                mListTextBox.Remove(etNo);
                SelectInputBox(etChargeValue);
                Query.Visibility = Visibility.Hidden;
                etNo.Padding = new Thickness(0, 0, 8, 0);
                etNo.BorderBrush = BrushUnselect;
                etNo.Focusable = false;
                etNo.IsEnabled = false;
                RefreshUI();
            }
        }

        protected override void AfterInit()
        {
            base.AfterInit();
            tvTitle.Text = "会员卡";
            fieldBonus.Visibility = Visibility.Visible;
            // 会员退款点击
            gMemberRefund.OnClickDown((sender, args) =>
            {
                if (mMember == null)
                {
                    ToastWaring("请先登录会员");
                    args.Handled = true;
                    return;
                }
                new RechargeHistoryDialog(mMember.getCardNo(), this).ShowDialog();
                args.Handled = true;
            });
            // 充值方案点击
            lvRechargeRules.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                // Finds the list item under the click; clicks that land outside any item give no
                // container and are ignored.
                if (!(System.Windows.Controls.ItemsControl.ContainerFromElement(lvRechargeRules, args.OriginalSource as DependencyObject) is ListBoxItem container))
                    return;
                container.IsSelected = true;
                RechargeItem item = container.DataContext as RechargeItem;
                if (item != null)
                {
                    etChargeValue.Text = item.original_price;
                    etPayValue.Text = item.price;
                    // The plan's id is sent with the recharge request as recharge_id, and focus
                    // moves to the pay box so the amount can be confirmed.
                    recharge_id = item.id;
                    SelectInputBox(etPayValue);
                }
                args.Handled = true;
            };
            // 开通或续费Plus会员项目权限
            var value = AuthManager.Get().GetStaffAuth("Open_PLUS_membership");
            // The Plus option is shown unless the staff setting holds exactly the "no" value.
            if (!value.Equals("否"))
                gOpenOrRenewPlus.Visibility = Visibility.Visible;
            string shop_id = ShopConfigUtils.Get().GetShop().id;
            try
            {
                // The plan list arrives asynchronously, so the rest of AfterInit runs before it
                // does.
                HttpRequester.Post(ApiClient.RECHARGE_ITEM_LIST, Map("shop_id", shop_id), (RechargeItemListResult data) =>
                {
                    // The reply can come back after the dialog has closed, so it is dropped in
                    // that case.
                    if (isClosed)
                        return;
                    if (!data.IsSucceed())
                        return;
                    List<RechargeItem> recharge_items = data.result.data;
                    // An empty plan list leaves the plan area hidden and the window at its
                    // original width; otherwise the list is bound, the window is widened to 800
                    // and the area is shown.
                    if (recharge_items != null && recharge_items.Count <= 0)
                        return;
                    lvRechargeRules.ItemsSource = data.result.data;
                    Width = 800;
                    gRechargeArea.Visibility = Visibility.Visible;
                });
            }
            catch (Exception)
            {
                // ignore
            }
            RefreshUI();
        }

        protected override void ShowUpgradePlusDialog()
        {
            if (mMember == null)
            {
                ToastWaring("请先登录会员");
                return;
            }
            new UpgradeVipDialog(mMember.getCardNo(), this).ShowDialog();
        }

        /// <summary>
        /// Every display string starts empty and is filled only when a member or order exists, so
        /// with neither the fields are blanked rather than keeping their old values.
        /// </summary>
        private void RefreshUI()
        {
            Member member = mMember;
            var no = "";
            var name = "";
            var exprie_time = "";
            var id_card = "";
            var tel = "";
            var wallet = "";
            var present_wallet = "";
            var bonus = "";
            if (member != null)
            {
                no = member.getCardNo();
                name = member.name;
                tel = Utils.GetMaskTel(member.tel);
                // A balance of "*" is shown as-is instead of being formatted as a number.
                wallet = member.cash_balance.Equals("*") ? "*" : DecimalUtils.Format(member.cash_balance);
                present_wallet = member.present_wallet.Equals("*") ? "*" : DecimalUtils.Format(member.present_wallet);
                bonus = DecimalUtils.Format(member.bonus);
                etNo.Text = no;
                exprie_time = member.expire_time;
            }
            var recharge_value = "";
            var paid_value = "";
            var recharge_time = "";
            var recharge_no = "";
            MemberRechargeResult result = mRechargeOrderResult;
            MemberRechargeOrder order = result?.order_detail;
            if (order != null)
            {
                recharge_time = order.create_time;
                recharge_value = order.recharge_price;
                paid_value = order.real_price;
                recharge_no = order.no;
            }
            fieldNo.FieldValue = no;
            fieldName.FieldValue = name;
            fieldExpireTime.FieldValue = exprie_time;
            // id_card is never filled here, so the ID field always shows empty.
            fieldIDCard.FieldValue = id_card;
            fieldTel.FieldValue = tel;
            fieldWallet.FieldValue = wallet;
            fieldGift.FieldValue = present_wallet;
            fieldBonus.FieldValue = bonus;
            fieldRechargeTime.FieldValue = recharge_time;
            fieldRechargeValue.FieldValue = recharge_value;
            fieldPaidValue.FieldValue = paid_value;
            fieldRechargeNo.FieldValue = recharge_no;
        }

        /// <summary>
        /// What the query action does depends on the focused box. From the charge box it copies the
        /// amount into an empty pay box (charge 200 with pay blank gives pay 200) and moves down.
        /// From the pay box, or with no box focused but a charge amount present, it starts payment
        /// if a member is loaded. Otherwise it looks up a member.
        /// </summary>
        protected override void OnClickQuery()
        {
            if (mCurTextBox == etChargeValue)
            {
                if (etChargeValue.Text.NotEmpty() && etPayValue.Text.IsEmpty())
                    etPayValue.Text = etChargeValue.Text;
                Down();
            }
            else if ((mCurTextBox == etPayValue || (mCurTextBox == null && etChargeValue.Text.NotEmpty() && etChargeValue.Text.NotEmpty())) && mMember != null)
            {
                // Scan payment goes straight to OnClickRecharge, which opens its own dialog, so no
                // confirm prompt is shown.
                if (mCurPayItem.Name.Equals("刷码支付")) OnClickRecharge(); //刷码支付比较特殊
                else
                {
                    // No prompt while a request is in flight; OnClickRecharge also rejects the
                    // request while mIsPaying is set.
                    if (mIsPaying) { ToastWaring("正在支付，请稍后"); return; }//即将进行支付
                    // Confirming runs OnClickRecharge; cancelling returns focus to the pay box.
                    AlertDialog("充值金额为：" + etChargeValue.Text + "\n确认使用" + mCurPayItem.Name + "支付吗", OnClickRecharge, () => { SelectInputBox(etPayValue); });
                }
            }
            else
            {
                string cardOrPhone = etNo.Text;
                if (string.IsNullOrEmpty(cardOrPhone)) return;
                // The lookup runs through the task queue. Its callback ignores results after
                // close; on success it shows the refund button, refreshes the fields and moves
                // focus down.
                TaskManager.Get().Enqueue(new QueryMemberTask(cardOrPhone), (TaskResult<Member> result) =>
                {
                    if (isClosed) return;
                    if (result.IsSucceed)
                    {
                        mMember = result.Data;
                        gMemberRefund.Visibility = Visibility.Visible;//退款按钮随着会员不同状态隐藏显示
                        RefreshUI();
                        Down();
                    }
                    else
                        ToastWaring(result.ErrMsg);
                });
            }
        }

        /// <summary>
        /// Checks run in this order before any money moves: member present, balances not masked,
        /// permission, pay method chosen, no payment pending, then valid amounts.
        /// </summary>
        protected override void OnClickRecharge()
        {
            if (mMember == null)
                return;

            // A member whose balance fields come back as "*" is refused recharge here.
            if (mMember.wallet.Equals("*") || mMember.cash_balance.Equals("*") || mMember.present_wallet.Equals("*"))
            {
                ToastWaring("禁止非开卡门店充值消费");
                return;
            }

            if (AuthManager.Get().unable("会员充值"))
            {
                // When staff lack the recharge right, an approval dialog is shown modally. comeOn
                // turns true only if its listener fires, and because ShowDialog blocks, the flag
                // is read after the dialog closes.
                bool comeOn = false;
                ApplyForRightDialog applyDialog = new ApplyForRightDialog(this, "会员充值");
                applyDialog.SetListener((param) =>
                {
                    comeOn = true;
                });
                applyDialog.ShowDialog();
                if (!comeOn)
                    return;
            }
            if (mCurPayItem == null)
            {
                ToastWaring("未选择支付方式");
                return;
            }
            if (mIsPaying)
            {
                ToastWaring("正在支付，请稍后");
                return;
            }
            // Both boxes are parsed through DecimalUtils.Trim. The pay amount may be below the
            // charge amount, so charge 100 with pay 90 passes, while pay 110 is refused. Zero or
            // negative amounts are refused as well.
            decimal rechargePrice = new decimal(DecimalUtils.Trim(etChargeValue.Text));
            decimal payPrice = new decimal(DecimalUtils.Trim(etPayValue.Text));
            if (rechargePrice <= 0 || payPrice <= 0)
            {
                ToastWaring("错误的金额");
                return;
            }
            else
            {
                if (payPrice > rechargePrice)
                {
                    ToastWaring("充值金额不能小于支付金额");
                    return;
                }
            }

            // Set before any request so a second Enter or click during payment is rejected;
            // cleared in OnRechargeResult, on a request error, or when the scan dialog closes.
            mIsPaying = true;
            if (mCurPayItem.Name.Equals("刷码支付"))
            {
                // On the scan route the dialog gets both amounts, the card number and the plan id.
                // mIsPaying clears whenever the dialog closes, and its listener passes the result
                // to OnRechargeResult without a request map.
                RechargeMicroPayDialog dialog = new RechargeMicroPayDialog(payPrice, rechargePrice, mMember.getCardNo(), recharge_id, this);
                dialog.Closed += (sender, args) =>
                {
                    mIsPaying = false;
                };
                dialog.SetListener((result) =>
                {
                    OnRechargeResult(result, payPrice);
                });
                dialog.ShowDialog();
                return;
            }

            // On the direct route the request carries the card number, the optional plan id, the
            // recharge amount in fixed-point form ("100.00" for 100 under a two-digit culture) and
            // a pay_detail JSON holding the method name and pay amount.
            ParamsMap map = new ParamsMap();
            if(recharge_id.NotEmpty()) map.Put("recharge_id", recharge_id);
            map.Put("card_no", mMember.card_no);
            map.Put("original_price", rechargePrice.ToString("F"));
            var tmp = new RestSharp.JsonObject
            {
                ["pay_method"] = mCurPayItem.Name,
                ["price"] = payPrice.ToString("F") // 应付
            };
            var pay_detail = tmp.ToString();
            map.Put("pay_detail", pay_detail);
            // A request error only clears mIsPaying, so the user can try again.
            HttpRequester.Post<MemberRechargeResult>(ApiClient.RECHARGE, map, (data) =>
            {
                OnRechargeResult(data, payPrice, map);
            }, err => mIsPaying = false);
        }

        /// <summary>
        /// Clears the pending flag first so any outcome unblocks payment. On success it reports the
        /// recharge with the sent map (null on the scan route), opens the cash box only for the
        /// cash method, stores and prints the result, and sets the stored real_price from payPrice.
        /// A dialog opened for a given member then closes; any other dialog resets.
        /// </summary>
        private void OnRechargeResult(MemberRechargeResult data, decimal payPrice, ParamsMap map = null)
        {
            mIsPaying = false;
            if (data.IsSucceed())
            {
                Reporter.Get().memberRecharge(mCurPayItem.Name, JsonUtils.ToJson(map));
                if (mCurPayItem.Name.Equals("现金支付"))
                    CashBoxUtils.OpenCashBox();
                ToastSuccess("充值成功");
                mRechargeOrderResult = data;

                OnClickPrint();
                mRechargeOrderResult.order_detail.real_price = DecimalUtils.Format(payPrice.ToString("F"));
                if (mIsFromMember)
                {
                    Close();
                }
                else
                {
                    Reset();
                }
            }
            else
                ToastWaring(data.getErrMsg());
        }

        /// <summary>
        /// With focus in the card box, text typed and no member loaded, Confirm runs the member
        /// lookup; every other case goes to the base behaviour.
        /// </summary>
        public override void OnClickConfirm()
        {
            if (mCurTextBox == etNo && !string.IsNullOrEmpty(etNo.Text) && mMember == null)
            {
                OnClickQuery();
            }
            else
            {
                base.OnClickConfirm();
            }
        }

        /// <summary>
        /// Binds the card id from the base class's reader to the loaded member's card_no; without a
        /// member nothing is sent.
        /// </summary>
        protected override void OnReadForBind(string id)
        {
            Member member = mMember;
            if (member == null)
            {
                ToastWaring("请先录入会员后再绑定");
                return;
            }

            ParamsMap map = Map("vip_no", member.card_no).Put("card_id", id);
            HttpRequester.Post(ApiClient.BIND_MEMBER_CARD, map, (BaseResult data) =>
            {
                if (data.IsSucceed())
                    ToastSuccess("绑卡成功");
                else
                    ToastWaring(data.getErrMsg());
            });
        }

        /// <summary>
        /// Does nothing until a recharge has succeeded, because mRechargeOrderResult is null before
        /// that.
        /// </summary>
        protected override void OnClickPrint(bool isReprint = false)
        {
            MemberRechargeResult result = mRechargeOrderResult;
            if (result != null)
            {
                try
                {
                    var content = RechargeTicketFormat.MemberRechargeOrder(result, isReprint);
                    // When the configured scale brand matches this value, the receipt goes
                    // straight to ZkytPrintDll and skips the task queue.
                    if(GlobalSetting.Get().DeviceSetting.ScaleBrand.Equals("中科英泰"))
                    {
                        ZkytPrintDll.ZkytPrint(content);
                        return;
                    }
                    // Otherwise the print task is queued for device "Printlpt" when PrintType is
                    // positive, else for "lpt".
                    string device = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
                    TaskManager.Get().Add2Stack(new PrintTicketByFormatTextTask(content), device);
                }
                catch (Exception ex)
                {
                    // Formatting or printing errors are shown as a warning instead of being
                    // thrown.
                    ToastWaring("打印失败," + ex.Message);
                }
            }
        }

        /// <summary>
        /// Prepares the dialog for the next member: focus goes to the card box, the first pay
        /// method is chosen, the listed boxes are cleared, the member is dropped and the fields are
        /// blanked.
        /// </summary>
        private void Reset()
        {
            SelectInputBox(etNo);
            SelectPayItem(mListPayItem[0]);
            foreach (TextBox textBox in mListTextBox)
            {
                textBox.Clear();
            }
            mMember = null;
            RefreshUI();
        }

        /// <summary>
        /// DelayStartBind is hooked to Loaded before ShowDialog because the modal call blocks until
        /// close, so card binding starts once the window has loaded.
        /// </summary>
        public void ShowAndStartBind()
        {
            this.Loaded += (sender, args) => DelayStartBind();
            ShowDialog();
        }
    }
}
