/*
 * Shopping-card variant of RechargeDialog that recharges a card, or sells it when the card is in
 * pre-sale status. With a card passed in, the card number is locked and input starts at the
 * amount; without one, the operator types a number and OnClickQuery loads the card through
 * QueryShoppingCardTask. OnClickRecharge gates on permission and an optional password, validates
 * the amounts, then pays either through ShoppingCardRechargeMicroPayDialog or a direct post. Every
 * outcome that reaches OnRechargeResult clears mIsPaying, and on success it prints a ticket and
 * then either closes the dialog or resets it for the next card. mCard and mRechargeOrderResult are
 * the shared state that RefreshUI renders.
 */
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shoppingcard;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;
using Ride.module.shop;
using Ride.hardware;
using Ride.hardware.printer;
using Ride.hardware.printer.util;
using Ride.view.dialog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.dialog
{
    /**
     * 购物卡相关
     * 1. 从会员进来 禁止切换 整个过程只操作一张卡
     * 2. 不从会员进来
     */
    public class ShoppingCardRechargeDialog : RechargeDialog
    {
        /// <summary>
        /// Null until a card is passed in or found by query; Reset and a successful recharge in
        /// free-entry mode set it back to null.
        /// </summary>
        private ShoppingCard? mCard;
        private ShoppingCardRechargeResult? mRechargeOrderResult;
        /// <summary>
        /// Fixed at construction; after a successful payment, true makes the dialog close instead
        /// of resetting for another card.
        /// </summary>
        private readonly bool mIsFromShoppingCard;
        /// <summary>
        /// Set by SaleMode; switches the success message and makes a successful payment close the
        /// dialog.
        /// </summary>
        private bool mIsPreSaleStatus;


        public ShoppingCardRechargeDialog(Window? owner = null, ShoppingCard? card = null) : base(owner)
        {
            mCard = card;
            mIsFromShoppingCard = card != null;
            if (mIsFromShoppingCard)
            {
                // Taking etNo out of mListTextBox keeps Reset from clearing the fixed card number.
                mListTextBox.Remove(etNo);
                SelectInputBox(etChargeValue);
                Query.Visibility = System.Windows.Visibility.Collapsed;
                etNo.Padding = new Thickness(0,0,8,0);
                etNo.BorderBrush = BrushUnselect;
                etNo.Focusable = false;
                etNo.IsEnabled = false;
                RefreshUI();
            }
        }


        protected override void AfterInit()
        {
            base.AfterInit();
            tvTitle.Text = "购物卡";
            tvHint1.Text = "充值金额";
            tvHint2.Text = "赠送金额";
            // A pre-sale card, whether passed in or already loaded, locks the form into selling
            // mode before the first render.
            if (mCard != null && mCard.isPreSaleStatus())
            {
                SaleMode();
            }
            RefreshUI();
        }

        private void RefreshUI()
        {
            var card = mCard;
            var no = "";
            var name = "";
            var expireTime = "";
            // Expiry, ID card and phone are never filled from the card, so those fields always
            // render blank.
            var IDCard = "";
            var tel = "";
            var wallet = "";
            var gift = "";
            if (card != null)
            {
                no = card.no;
                name = card.name;
                wallet = DecimalUtils.Format(card.getPrice());
                gift = DecimalUtils.Format(card.getGiftPrice());
                // etNo is only written when a card exists; with no card it keeps whatever the user
                // typed.
                etNo.Text = no;
            }

            var rechargeValue = "";
            var paidValue = "";
            var rechargeTime = "";
            var rechargeNo = "";
            var result = mRechargeOrderResult;
            // Recharge fields stay blank until a successful recharge has stored its result.
            var rechargeInfo = result?.result?.cz_info;
            if (rechargeInfo != null)
            {
                rechargeTime = rechargeInfo.create_time;
                rechargeValue = rechargeInfo.price;
                paidValue = rechargeInfo.real_price;
                rechargeNo = rechargeInfo.biz_no;
            }

            fieldNo.FieldValue = no;
            fieldName.FieldValue = name;
            fieldExpireTime.FieldValue = expireTime;
            fieldIDCard.FieldValue = IDCard;
            fieldTel.FieldValue = tel;
            fieldWallet.FieldValue = wallet;
            fieldGift.FieldValue = gift;

            fieldRechargeTime.FieldValue = rechargeTime;
            fieldRechargeValue.FieldValue = rechargeValue;
            fieldPaidValue.FieldValue = paidValue;
            fieldRechargeNo.FieldValue = rechargeNo;
        }

        protected override void OnClickQuery()
        {
            // The action depends on the focused box: on the amount box it moves on, on the pay box
            // with a card it starts payment, and otherwise it looks up the card by number.
            if (mCurTextBox == etChargeValue)
            {
                Down();
            }
            else if (mCurTextBox == etPayValue && mCard != null)
            {
                // Code-scan payment goes straight to OnClickRecharge; every other pay method first
                // asks for confirmation of the amount and method.
                if (mCurPayItem!.Name.Equals("刷码支付"))
                {
                    OnClickRecharge();
                }
                else
                {
                    if (mIsPaying) { ToastWaring("正在支付，请稍后"); return; }
                    this.AlertDialog("充值金额为：" + etChargeValue.Text + "\n确认使用" + mCurPayItem.Name + "支付吗",
                        () => OnClickRecharge(), () => { SelectInputBox(etPayValue); }, "确定", "取消");
                }
            }
            else
            {
                string no = etNo.Text;
                // An empty card number sends no query.
                if (string.IsNullOrEmpty(no)) return;

                TaskManager.Get().Enqueue(new QueryShoppingCardTask(no),
                    result =>
                {
                    // The query result can arrive after closing; this keeps the callback from
                    // touching a closed dialog.
                    if (isClosed) return;
                    if (result.IsSucceed)
                    {
                        mCard = result.Data;
                        if (mCard != null && mCard.isPreSaleStatus())
                        {
                            SaleMode();
                        }
                        
                        RefreshUI();
                        // Moves on only if the user is still in the number box, so a slow reply
                        // does not pull focus away from a box the user has since moved to.
                        if (mCurTextBox == etNo)
                        {
                            Down();
                        }
                    }
                    else if (result.ErrCode.Equals("ERROR_NOT_FOUND"))
                    {
                        ToastWaring("该卡未绑定，请输入卡号后进行绑卡");
                    }
                    else
                    {
                        ToastWaring(result.ErrMsg);
                    }
                });
            }
        }

        /// <summary>
        /// Overridden empty so the base class's upgrade dialog never appears for shopping cards.
        /// </summary>
        protected override void ShowUpgradePlusDialog()
        {
        }

        private void SaleMode()
        {
            Query.Visibility = Visibility.Collapsed;
            etNo.Padding = new Thickness(0,0,8,0);
            etNo.BorderBrush = BrushUnselect;
            mCurTextBox = null;
            mIsPreSaleStatus = true;
            tvCharge.Content = "出售(F3)";
            // In selling mode the charge amount is the card's own price and the second amount is
            // zero, and neither can be edited.
            etChargeValue.Text = DecimalUtils.Format(mCard!.getPrice());
            etPayValue.Text = "0.00";
            
            etNo.IsEnabled = false;
            etChargeValue.IsEnabled = false;
            etPayValue.IsEnabled = false;

            // Clearing mListTextBox leaves Reset nothing to clear, and the disabled boxes keep
            // their filled values.
            mListTextBox.Clear();
        }

        protected override void OnClickRecharge()
        {
            //权限检查
            if (AuthManager.Get().unable("购物卡充值"))
            {
                bool comeOn = false;
                var dialog = new ApplyForRightDialog(this, "购物卡充值");
                // comeOn turns true only if the permission dialog's listener fires; ShowDialog
                // blocks, so the check below sees the outcome.
                dialog.SetListener((param) => { comeOn = true; });
                dialog.ShowDialog();
                if (!comeOn) return;
            }
            
            var pswValue = ShopConfigUtils.Get().ShoppingCartRechargePsw();
            //购物卡充值密码
            if (!pswValue.Equals(""))
            {
                //弹出输入密码窗口
                bool goOn = false;
                var recherPswDialog = new Ride.view.dialog.InputDialog.RecherPswDialog(() =>
                {
                    goOn = true;
                }, this);
                recherPswDialog.ShowDialog();
                if (!goOn) return;
            }

            var card = mCard;
            if (card == null) return;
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

            var chargePrice = new decimal(DecimalUtils.Trim(etChargeValue.Text));
            var payPrice = new decimal(DecimalUtils.Trim(etPayValue.Text));
            // The charge must be positive, while the second amount may be zero; for example,
            // charge 100 with 0 passes, but charge 0 is rejected.
            if (chargePrice <= decimal.Zero || payPrice < decimal.Zero)
            {
                ToastWaring("错误的金额");
                return;
            }

            // Set before either payment path; it is cleared when the code-scan dialog closes, on
            // an HTTP error, or in OnRechargeResult.
            mIsPaying = true;
            var payName = mCurPayItem.Name;
            if (payName.Equals("刷码支付"))
            {
                ShoppingCardRechargeMicroPayDialog shoppingCardRechargeMicroPayDialog =
                    new ShoppingCardRechargeMicroPayDialog(chargePrice, payPrice, card.no, this);
                // Clearing the flag on Closed covers both a successful scan and a scan that is
                // cancelled.
                shoppingCardRechargeMicroPayDialog.Closed += (sender, args) => { mIsPaying = false; };
                shoppingCardRechargeMicroPayDialog.SetListener((result) =>
                {
                    OnRechargeResult(result, chargePrice);
                });
                shoppingCardRechargeMicroPayDialog.ShowDialog();

                return;
            }

            var paramsMap = new ParamsMap();
            // Format F writes fixed-point with the culture's default digits, so 100 becomes
            // "100.00"; the second amount is posted as handsel_price.
            paramsMap.Put("handsel_price", payPrice.ToString("F"));
            paramsMap.Put("card_no", card.no);
            paramsMap.Put("pay_method", payName);
            paramsMap.Put("price", chargePrice.ToString("F"));
            HttpRequester.Post(ApiClient.SHOPPING_CARD_RECHARGE, paramsMap,
                (ShoppingCardRechargeResult data) => { OnRechargeResult(data, chargePrice); }, err => mIsPaying = false);
        }

        private void OnRechargeResult(ShoppingCardRechargeResult data, decimal payPrice)
        {
            mIsPaying = false;
            if (data.IsSucceed())
            {
                ToastSuccess(mIsPreSaleStatus ? "支付成功，已出售" : "充值成功");
                // The cash box opens only for the cash pay method.
                if (mCurPayItem.Name.Equals("现金支付")) CashBoxUtils.OpenCashBox();
                mRechargeOrderResult = data;
                // The ticket is printed from the fresh result before the dialog closes or resets.
                OnClickPrint(false);
                mRechargeOrderResult.result.cz_info.real_price = DecimalUtils.Format(payPrice.ToString("F"));
                // Fixed-card and selling sessions end after one payment; free-entry sessions clear
                // the card so the next one can be entered.
                if (mIsFromShoppingCard || mIsPreSaleStatus)
                {
                    // Disabling the window first keeps further input from reaching it while it
                    // shows the final state and closes.
                    this.IsEnabled = false;
                    RefreshUI();
                    Close();
                }
                else
                {
                    mCard = null;
                    RefreshUI();
                    Reset();
                }
            }
            else
            {
                ToastWaring(data.getErrMsg());
            }
        }

        public override void OnClickConfirm()
        {
            if (mCurTextBox == etNo && !string.IsNullOrEmpty(etNo.Text) && mCard == null)
            {
                OnClickQuery();
            }
            else
            {
                base.OnClickConfirm();
            }
        }

        protected override void OnReadForBind(string id)
        {
            var card = mCard;
            // A chip read binds the chip id to the loaded card, so it is refused until a card is
            // present.
            if (card == null)
            {
                ToastWaring("请先录入会员后再绑定");
                return;
            }

            ParamsMap paramsMap = Map("card_no", card.no).Put("chip_id", id);
            HttpRequester.Post(ApiClient.BIND_SHOPPING_CARD, paramsMap, (BaseResult data) =>
            {
                if (data.IsSucceed())
                {
                    ToastSuccess("绑卡成功");
                }
                else
                {
                    ToastWaring(data.getErrMsg());
                }
            });
        }

        protected override void OnClickPrint(bool isReprint = false)
        {
            var mResult = mRechargeOrderResult;
            // Without a completed recharge there is nothing to print.
            if (mResult == null)
                return;

            try
            {
                var format = RechargeTicketFormat.ShoppingCardRechargeOrder(mResult, isReprint);
                // One specific scale brand prints directly through its DLL and skips the task
                // queue.
                if (GlobalSetting.Get().DeviceSetting.ScaleBrand.Equals("中科英泰"))
                {
                    ZkytPrintDll.ZkytPrint(format);
                    return;
                }

                // PrintType above zero picks the "Printlpt" action for the queued print task;
                // otherwise "lpt" is used.
                string action = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "Printlpt" : "lpt";
                TaskManager.Get().Add2Stack(new PrintTicketByFormatTextTask(format), action);
            }
            catch (Exception e)
            {
                ToastWaring("打印失败," + e.Message);
            }
        }

        private void Reset()
        {
            SelectInputBox(etNo);
            // The first pay item becomes the default again.
            SelectPayItem(mListPayItem[0]);
            foreach (var textBox in mListTextBox)
            {
                textBox.Clear();
            }
            mCard = null;
            RefreshUI();
        }
    }
}
