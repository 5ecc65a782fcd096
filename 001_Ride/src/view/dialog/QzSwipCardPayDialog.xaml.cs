/*
 * Takes card payment for an order's unpaid amount through the IC card reader. While the dialog is
 * open it is registered as a reader watcher, and each card number read is posted synchronously to
 * the card-pay endpoint along with the device serial, unpaid price, shop and, when set, dining
 * hall. On success the dialog closes and passes a PayMethod describing the payment to the callback
 * given to SetListener; on failure it shows the server message or a generic error. The watcher is
 * added in InitData and removed in OnClosed. SetListener must be called before a card is read,
 * because the success path invokes the callback directly.
 */
using Ride.module.order.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.window;
using System;
using System.Windows;
using Ride.hardware.reader;
using Ride.net.util;

namespace Ride.view.dialog
{
    public partial class QzSwipCardPayDialog : BaseDialog, ReaderWatcher
    {
        //--------------------私有变量
        private Action<PayMethod> mActionSucceed;
        private readonly Order mOrder;
        //--------------------构造函数
        public QzSwipCardPayDialog(Order order, Window owner = null) : base(owner)
        {
            mOrder = order;
            InitializeComponent();
        }
        //--------------------重写和继承
        protected override void InitData()
        {
            // The watcher is added before the reader is opened, and it is removed again in
            // OnClosed.
            ICReaderManager.Get().RegisterWatcher(this);
            ICReaderManager.Get().OpenIfNotRunning();
        }
        
        public override void InitView()
        {
            // The close button appears only in touch mode; Esc closes the dialog in every mode
            // through OnEscKeyDown.
            if (LoginWindow.IsTouchModel) tbClose.Visibility = Visibility.Visible;

            ViewOnClick.OnClickDown(tbClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
        }
        public void OnReadSuc(string data) {
            if(!isClosed || !string.IsNullOrEmpty(data)) {
                // Reader callbacks are moved onto the UI thread because OnClickQuery shows toasts
                // and closes the window.
                RunOnUiThread(() =>
                {
                    this.OnClickQuery(data);//一卡通号
                });
            }
        }
        private void OnClickQuery(string no)
        {
            if (string.IsNullOrEmpty(no)) 
            {
                ToastWaring("卡号不能为空");
            }
            else {
                var map = Map("cardNo", no);
                map.Put("deviceNo", PubParamUtils.getSN());
                map.Put("price", GetPrice());
                map.Put("valueType", "1");
                // diningHallId is sent only when a sign id is stored locally.
                if (LocalData.QZSignId.NotEmpty()) map.Put("diningHallId",LocalData.QZSignId);
                map.Put("shopId", ShopConfigUtils.Get().GetShopId());
                // PostSync returns the result directly, so the UI thread waits here until the
                // request finishes.
                var result =  HttpRequester.PostSync<LorsaliaResult<GetQzPayResult>>(ApiClient.QZ_CARPAY, map, 10,"");
                if(result != null && result.IsSucceed()) {
                    PayMethod payMethod=null;
                    // The price is read again from the order and trimmed to two decimals, so the
                    // record shows the same unpaid amount that was sent.
                    payMethod = new PayMethod
                    {
                        pay_no = result.data.orderNo,
                        order_no = mOrder.getNo(),
                        card_no = no,
                        name = "刷卡支付",
                        type = "支付",
                        create_time = DateTime.Now.ToString(),
                        price = DecimalUtils.Trim(GetPrice(), 2)
                    };
                    // The window closes before the callback runs, so the caller gets the PayMethod
                    // after the dialog has gone.
                    Close();
                    mActionSucceed(payMethod);
                } else {
                    // A null result has no message to show and falls through to the generic error.
                    if(result != null && result.msg.NotEmpty()) {
                        ToastWaring("支付失败："+result.msg);
                    } else {
                        ToastWaring("支付失败：未知的错误");
                    }
                }
            }
        }
        protected override void OnClosed(EventArgs e) {
            ICReaderManager.Get().UnRegisterWatcher(this);
            base.OnClosed(e);
        }
        private string GetPrice() {
            return mOrder.getUnpaidPrice().Format();
        }
        //
        public void OnReadFail(string errMsg)
        {
            if(!isClosed) {
                RunOnUiThread(() =>
                {
                    ToastWaring(errMsg);
                });
            }
        }

        public void SetListener(Action<PayMethod> action)
        {
            mActionSucceed = action;
        }
        //--------------------系统函数
        protected override bool OnEscKeyDown()
        {
            Close();
            return true;
        }
    }
}
