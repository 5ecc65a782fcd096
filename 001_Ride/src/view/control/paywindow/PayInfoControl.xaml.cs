/*
 * Shows the amounts of the current order and its member status, and lets the cashier log a member
 * in or out by button or hotkey. It holds the order taken from OrderManager at construction and
 * reacts to PayActionEventBus callbacks. Payments and member changes redraw all amounts, choosing
 * a non-cash method zeroes the change, and cash input recomputes it. Subscriber must run before
 * any member click, since the click handler reports through the stored bus.
 */
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.order.@event;
using Ride.util;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ride.view.control.paywindow
{
    /// <summary>
    /// PayInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class PayInfoControl : UserControl, PayActionWatcher
    {
        
        private OrderManager mOrderMng;
        private Order mOrder;
        private PayActionEventBus mEventBus;

        public PayInfoControl()
        {
            InitializeComponent();
            Init(); 
        }

        private void Init()
        {
            mOrderMng = OrderManager.Get(); ;
            mOrder = mOrderMng.GetOrder();
            btnMember.Click += (o, e) =>
            {
                OnClickMemberContainer();
            };
            // Shows the key bound to member login, the same key Subscriber registers.
            tvLoginTip.Text = "(" + PayShotCut.Get().LoginMember.ToString() + ")";
        }

        public void RefreshUI()
        {
            Order order = mOrder;
            tvTotalPrice.Text = DecimalUtils.Format(order.getTotalPrice());
            tvDiscountedPrice.Text = DecimalUtils.Format(order.getDiscountsPrice());
            tvRealPrice.Text = DecimalUtils.Format(order.getUnpaidPrice());
            tvRealPaidPrice.Text = DecimalUtils.Format(order.GetRealPaidPrice());
            tvChangePrice.Text = DecimalUtils.Format(order.change_price);
            String memberInfo = "未登录";
            if (order.isLogined())
            {
                memberInfo = order.member.tel;
                // Example: tel "13812345678" becomes "会员:138****5678" plus a newline; a shorter
                // tel is shown unmasked, without the prefix or newline.
                if (memberInfo.Length >= 11)
                {
                    memberInfo = "会员:" + memberInfo.Substring(0, 3) + "****" + memberInfo.Substring(7, 4) + "\n";
                }
                memberInfo += ("余额:" + order.member.wallet) + " ";
                memberInfo += ("积分:" + order.member.bonus);
                // The smaller font fits the two-line member text; OnClickMemberContainer sets it
                // back to 17 on logout.
                btnMember.FontSize = 12;
            }
            this.btnMember.Content = memberInfo;
        }

        public void OnPayOnce(Ride.module.order.model.PayMethod payMethod)
        {
            RefreshUI();
        }

        public void OnPayItemSelected(Ride.module.order.model.PayItemModel payItem)
        {
            //选择其他支付方式，清空找零显示
            if (!payItem.Name.Equals("现金支付"))tvChangePrice.Text = "0.00";
        }

        public void OnMemberLogin(Member member)
        {
            RefreshUI();
        }

        public void OnMemberLogout(Member member)
        {
            RefreshUI(); 
        }

        public void OnClickHangUp()
        {
            //nothing
        }

        public void OnClickPay()
        {
            //nothing
        }

        public void OnOrderDataChanged()
        { 
            //nothing
        }

        public void OnInputPriceChanged(string payMethod, string value)
        {
            //计算找零
            if (payMethod.Equals("现金支付"))
            {
                // Example: unpaid 37.5 and input "50" give change 12.5; input at or below the
                // unpaid amount shows 0.
                float leftPrice = mOrder.getUnpaidPrice();
                float inputPirce = DecimalUtils.Trim(value, 2);
                float change = 0;
                if (inputPirce > leftPrice)
                {
                    change = DecimalUtils.Trim((inputPirce - leftPrice), 2);
                }
                tvChangePrice.Text = (DecimalUtils.Format(change));
            }
        }

        public void Subscriber(PayActionEventBus eventBus)
        {
            this.mEventBus = eventBus;
            eventBus.Register(this);

            //监听热键，绑定热键设置会员
            Map<Key, Action> hotKeyMap = new Map<Key, Action>();
            // Binds the configured login key to the same toggle as the member button.
            hotKeyMap.Put(PayShotCut.Get().LoginMember, OnClickMemberContainer, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(eventBus, hotKeyMap);
        }

        public void OnClickMemberContainer()
        {
            var order = mOrder;
            if (order.isLogined())
            {
                // Captured before logout so the notification can still name the member who left.
                Member oldMember = order.member;
                order.LogoutMenber();
                btnMember.FontSize = 17;
                mEventBus.NotifyForMemberLogout(oldMember);
            }
            else
            {
                // Login completes in the callback: watchers are told only after the callback has
                // attached the member to the order, and this control then redraws in
                // OnMemberLogin.
                PayBsProxy.LoginMember(Window.GetWindow(this), (Member member) =>
                {
                    order.loginMember(member, false);
                    mEventBus.NotifyForMemberLogin(member);
                });
            }
        }
    }
}
