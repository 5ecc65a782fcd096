/*
 * Shows the products an AI recognizer returned, looked up by barcode, and hands the one the
 * cashier picks to the caller's callbacks; when there is a single match it can add that product by
 * itself. Scale readings arrive through the ScaleManager watcher callbacks, which keep mWeight and
 * isStable current. AddPro, IsAutoAddPro and EditAndAddOrderPro read those two fields to fill in a
 * weighed product's quantity. Callers set mAction through SetListen or SetWeightListen, and each
 * of these also tries the automatic add. The order-item callback is passed on to the editing
 * dialog, and closing the dialog detaches it from the scale.
 */
using Ride.hardware.scale;
using Ride.module.hotkey;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.util;

using Growl = HandyControl.Controls.Growl;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;


namespace Ride.view.dialog {
    /// <inheritdoc cref="BaseDialog" />
    /// <summary> AI识别商品选择弹框。</summary>
    public partial class AIRecognitionDialog : BaseDialog, ScaleWeighListener {
        private Product mPro = null;
        public Action<Product> mAction;                 // 点击回调
        public Action<float> mWeightAction;             // 实时重量回调

        public Action<OrderPro> mOrderProAction;        // 订单商品明细回调
        private float mWeight { get; set; }             // 上秤实时返回的重量
        private Map<string, Product> mProductMap;       // productId商品Map集合
        private bool isStable { get; set; }             // 上秤实时返回的重量 是否稳定
        private List<ReturnPro> mReturnProList;         // AI识别到的商品Json
        /// <summary>
        /// Holds the negation of the AI setting read in InitData; when true, IsAutoAddPro never
        /// adds the single match by itself.
        /// </summary>
        private bool OnlyOneAutoJoin { get; set; }      // 仅一个商品时是否不自动添加进购物车
        private bool AutoTakeWeight { get; set; }       // 是否自动读取电子秤的数据
        private bool IsReportAIProName { get; set; }    // 是否AI识别商品名称播报
        private bool firstRecognize = true;             // 是否第一次识别

        /// <summary>
        /// 弹框
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="list"></param>
        public AIRecognitionDialog(List<ReturnPro> list, Window owner = null) : base(owner) {
            mReturnProList = list;
            InitializeComponent();
        }

        protected override void InitData() {
            // The map must exist before AiRecognizeProList fills it from InitView.
            mProductMap = new Map<string, Product>();
            OnlyOneAutoJoin = !GlobalSetting.Get().AiSetting.OnlyOneAutoJoin;
            AutoTakeWeight = GlobalSetting.Get().CommonSetting.AutoTakeWeight;
            IsReportAIProName = GlobalSetting.Get().AiSetting.IsReportAIProName;
            double ScreenWidth = SystemParameters.PrimaryScreenWidth;
            // Places the dialog at 30% of the primary screen width, for example 576 px on a 1920
            // px wide screen.
            Left = (ScreenWidth * 0.3);
            Top = 160;
            var map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView() {
            ViewOnClick.OnClickDown(crlBack, (sender, args) => {
                Close();
                args.Handled = true;
            });
            AiRecognizeProList(mReturnProList);
        }

        protected override void AfterInit() {
            try {
                // A failure here is ignored, so the dialog still opens when the scale cannot be
                // watched.
                ScaleManager.Get().RegisterWatcher(this, false);
            } catch (Exception) {
                
            }
        }



        protected override void OnClosed(EventArgs e) {
            try {
                // Detaching from the scale keeps readings from reaching a closed dialog; a failure
                // is ignored so base.OnClosed still runs.
                ScaleManager.Get().UnregisterWatcher(this, false);
            } catch (Exception) {
                
            }
            base.OnClosed(e);
        }

        /// <summary>
        /// 添加商品到购物列表中
        /// </summary>
        public void AddPro() {
            if (mPro == null) {
                ToastWaring("请先选择商品");
                return;
            }
            // For a weighed product with a positive reading the quantity comes from the scale;
            // while the reading is unstable the call returns without adding or closing, so the
            // cashier has to try again.
            if (AutoTakeWeight && ProductUtils.isUnitOfWeight(mPro.unit_name) && mWeight > 0) {
                if (!isStable) return;
                // Converts the raw weight into the product's unit, trims it to four decimals, then
                // formats it to three for num.
                var fNum = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, mPro.unit_name), 4);
                mPro.num = DecimalUtils.Format3(fNum);
            }
            string title = mPro.name ?? "";
            // When enabled, the product name is queued for voice announcement on the shared task
            // queue before the callback runs.
            if (IsReportAIProName) TaskManager.Get().Add2Stack(new VoiceBroadcastTask(title), "DEF_QUEUE_TAG", 50);
            mAction?.Invoke(mPro);
            Close();
        }


        /// <summary>
        /// 称重返回的数据-称重状态中
        /// </summary>
        /// <param name="weight"></param>
        public void OnGet(float weight) {
            // Scale callbacks are marshalled to the UI thread, and readings are ignored while this
            // dialog is not the active window.
            RunOnUiThread(() => {
                if (!IsActive) return;
                // A zero or negative reading means the goods left the scale, so the dialog closes;
                // the value is still stored and forwarded.
                if (weight <= 0) Close();
                mWeight = weight;
                mWeightAction?.Invoke(weight);
            });
        }

        /// <summary>
        /// 称重返回的数据-称重稳定状态
        /// </summary>
        /// <param name="weight"></param>
        public void OnKeep(float weight) {
            RunOnUiThread(() => {
                if (!IsActive) return;
                // isStable is set only here and cleared only by OnFloating, so AddPro and
                // IsAutoAddPro wait for a settled reading.
                isStable = true;
                mWeight = weight;
            });
        }

        /// <summary>
        /// 称重返回的数据-称重重量浮动状态
        /// </summary>
        public void OnFloating() {
            RunOnUiThread(() => {
                if (!IsActive) return;
                isStable = false;
            });
        }


        /// <summary>
        /// 自动添加商品
        /// </summary>
        public void IsAutoAddPro() {
            // The automatic add needs exactly one recognized item and the inverted setting to
            // allow it.
            if (mReturnProList.Count != 1 || OnlyOneAutoJoin) return;
            mPro = ProPool.Get().GetProByBarcode(mReturnProList[0]?.code);
            // For a weighed product this reschedules itself every 300 ms until OnKeep marks the
            // reading stable.
            if (!isStable && ProductUtils.isUnitOfWeight(mPro?.unit_name)) {
                PostDelay(IsAutoAddPro, 300);
            } else if (mPro != null) {
                // The add runs after 500 ms under the "AIAutoAddPro" tag, and the callback and
                // Close go back to the UI thread.
                TaskManager.CoverTask(() => {
                    if (AutoTakeWeight && ProductUtils.isUnitOfWeight(mPro.unit_name) && mWeight > 0) {
                        var fNum = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, mPro.unit_name), 4);
                        mPro.num = DecimalUtils.Format3(fNum);
                    }
                    RunOnUiThread(() => {
                        mAction?.Invoke(mPro);
                        Close();
                    });
                }, 500, "AIAutoAddPro");
            }
        }


        /// <summary>
        /// AI识别商品列表
        /// </summary>
        /// <param name="list"></param>
        public void AiRecognizeProList(List<ReturnPro> list) {
            if (!IsActive && !(mReturnProList?.Count > 0) && mReturnProList.Equals(list)) return;
            // Barcodes that have no product in ProPool are dropped.
            var recognizeProList = list.Select(p => ProPool.Get().GetProByBarcode(p?.code)).Where(product => product != null);
            foreach (var item in recognizeProList) {
                // Keyed by bar_code, so a duplicate keeps the first product found, and products
                // from earlier calls stay in the list.
                if (!mProductMap.ContainsKey(item.bar_code)) {
                    mProductMap.Put(item.bar_code, item, KeyAlreadyExistAction.REPLACE);
                }
            }
            var source = mProductMap.Values;
            // With nothing to show, the dialog closes itself after 300 ms.
            if (!(source?.Count > 0)) {
                PostDelay(Close, 300);
                return;
            }
            lbProductList.ItemsSource = source;
            // Refresh redraws the rows after the map has changed.
            lbProductList.Items.Refresh();
        }

        /// <summary>
        /// 设置点击的监听
        /// </summary>
        /// <param name="listen"></param>
        public void SetListen(Action<Product> listen) {
            mAction = listen;
            // Both listener setters try the automatic add, because it needs mAction to deliver the
            // product.
            IsAutoAddPro();
        }

        /// <summary>
        /// 设置实时返回重量的监听
        /// </summary>
        /// <param name="listen"></param>
        public void SetWeightListen(Action<float> listen) {
            mWeightAction = listen;
            IsAutoAddPro();
        }


        /// <summary>
        /// 设置订单商品明细的监听
        /// </summary>
        /// <param name="listen"></param>
        public void SetOrderProListen(Action<OrderPro> listen) {
            mOrderProAction = listen;
        }

        private void EditAndAddOrderPro(object sender, MouseButtonEventArgs e) {
            // Resolves the row under the click from the event's original source; clicks outside
            // any row are ignored.
            var listBoxItem = ItemsControl.ContainerFromElement(lbProductList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (listBoxItem == null) return;
            // As click feedback, fades the row to half opacity and back, 0.5 s each way.
            var animation = new DoubleAnimation {
                From = 1.0,
                To = 0.5,
                Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                AutoReverse = true
            };
            listBoxItem.BeginAnimation(OpacityProperty, animation);
            listBoxItem.IsSelected = true;
            var proData = listBoxItem.DataContext as Product;
            if (proData != null) {
                mPro = proData;
                // Without secondary confirmation, or for products of type "普通", the choice is
                // added at once through AddPro.
                if (!GlobalSetting.Get().CommonSetting.IsSecondaryConfirmation) {
                    AddPro();
                    e.Handled = true;
                    return;
                }
                if (proData.type.Equals("普通")) {   // 普通商品直接添加
                    AddPro();
                    e.Handled = true;
                    return;
                }
                string title = mPro.name ?? "";
                if (IsReportAIProName) TaskManager.Get().Add2Stack(new VoiceBroadcastTask(title), "DEF_QUEUE_TAG", 50);
                // Unlike AddPro, an unstable reading here raises an alert instead of returning
                // silently, and the click is left unhandled.
                if (AutoTakeWeight && ProductUtils.isUnitOfWeight(mPro.unit_name) && mWeight > 0) {
                    if (!isStable) {
                        this.AlertDialog("重量未稳重，请稍后重试");
                        return;
                    }
                    var fNum = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, mPro.unit_name), 4);
                    mPro.num = DecimalUtils.Format3(fNum);
                }
                // This dialog closes before the modal editor opens, and the edited order item goes
                // to mOrderProAction, set by SetOrderProListen.
                Close();
                var orderPro = new OrderPro(mPro);
                var editProDialog = new ProEditorMessageDialog(this, orderPro);
                editProDialog.SetSecal();
                editProDialog.SetListener(mOrderProAction);
                editProDialog.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// Gives the same row feedback as EditAndAddOrderPro, but always adds through AddPro with
        /// no editor step.
        /// </summary>
        private void DirectAddOrderPro(object sender, MouseButtonEventArgs e) {
            var listBoxItem = ItemsControl.ContainerFromElement(lbProductList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (listBoxItem == null) return;
            var animation = new DoubleAnimation {
                From = 1.0,
                To = 0.5,
                Duration = new Duration(TimeSpan.FromSeconds(0.5)),
                AutoReverse = true
            };
            listBoxItem.BeginAnimation(OpacityProperty, animation);
            listBoxItem.IsSelected = true;
            var proData = listBoxItem.DataContext as Product;
            if (proData != null) {
                mPro = proData;
                AddPro();
            }
            e.Handled = true;
        }


        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            // Routes Growl toasts into this dialog's GrowlPanel while it is the active window, and
            // hands them back on deactivation.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e) {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }

    }
}
