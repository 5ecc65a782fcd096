/*
 * Binds a settings page's controls to the shared cashier configuration. Each bool property reads
 * and writes the matching field of mConfig and raises PropertyChanged, and three of them also show
 * or hide a dependent panel. RefreshUI fills the combo boxes and checks the radio buttons that
 * match the stored strings. It then pushes every stored flag back through its property so bindings
 * and visibility catch up, and hooks Unloaded to write the combo box choices back when the page
 * closes. Reset, Uploading and DownLoad each run only after a confirm dialog. Uploading and
 * DownLoad post the shop id and the key "CashierSetting" synchronously, and DownLoad then saves
 * the returned model and refreshes the page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using HandyControl.Controls;
using Ride.Annotations;
using Ride.module.setting;
using Ride.module.setting.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.util;
using RadioButton = System.Windows.Controls.RadioButton;
using System.Windows.Controls.Primitives;
using Toast = Ride.view.Toast;
using System.Windows.Markup;
using System.CodeDom.Compiler;
using RepeatButton = System.Windows.Controls.Primitives.RepeatButton;
using System.Windows.Controls;
using Ride.net.RestCsharp;
using CheckBox = System.Windows.Controls.CheckBox;

namespace Ride.view.control.settingwindow
{
    public partial class CashierSettingFragment : BaseUserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Config object taken from GlobalSetting in InitData. Every property below reads and
        /// writes it directly, so it must be set before any property or RefreshUI is used.
        /// </summary>
        private CashierSetting mConfig;

        /// <summary>
        /// Radio groups scanned by RefreshUI. A button is matched to a stored value by comparing
        /// its Content text with the string kept in mConfig.
        /// </summary>
        private List<RadioButton> mListRbDefPay;
        private List<RadioButton> mListRbOrderCreat;
        private List<RadioButton> mListRbEraseUnit;

        public bool EraseOnlyCash
        {
            get { return this.mConfig.EraseOnlyCash; }
            set
            { 
                this.mConfig.EraseOnlyCash = value;
                // The dependent checkbox cbEraseAlsoMobile is shown only while EraseOnlyCash is
                // true.
                cbEraseAlsoMobile.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.OnPropertyChanged("EraseOnlyCash"); 
            }
        }

        public bool EraseOnlyMobile
        {            
            get { return this.mConfig.EraseOnlyMobile; }
            set 
            {
                this.mConfig.EraseOnlyMobile = value;   
                this.OnPropertyChanged("EraseOnlyMobile"); 
            }
        }

        public bool EraseAfterDiscount
        {
            get { return this.mConfig.EraseAfterDiscount; }
            set { this.mConfig.EraseAfterDiscount = value; this.OnPropertyChanged("EraseAfterDiscount"); }
        }

        public bool AllowCustomPrice
        {
            get { return this.mConfig.AllowCustomPrice; }
            set { this.mConfig.AllowCustomPrice = value; this.OnPropertyChanged("AllowCustomPrice"); }
        }

        public bool CustomPriceAllowDecimals
        {
            get { return this.mConfig.CustomPriceAllowDecimals; }
            set { this.mConfig.CustomPriceAllowDecimals = value; this.OnPropertyChanged("CustomPriceAllowDecimals"); }
        }

        public bool EraseRound
        {
            get { return this.mConfig.EraseRound; }
            set { this.mConfig.EraseRound = value; this.OnPropertyChanged("EraseRound"); }
        }

        public bool AutoEraseEnable
        {
            get { return this.mConfig.AutoEraseEnable; }
            set 
            { 
                this.mConfig.AutoEraseEnable = value;
                // eraseContainer is collapsed while AutoEraseEnable is false, so its options are
                // hidden together.
                eraseContainer.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.OnPropertyChanged("AutoEraseEnable"); 
            }
        }

        public bool WalletPayAfterLogin
        {
            get { return this.mConfig.WalletPayAfterLogin; }
            set
            {
                this.mConfig.WalletPayAfterLogin = value;
                this.OnPropertyChanged("WalletPayAfterLogin");
            }
        }

        public bool MicroPayOpenCashBox {
            get
            {
                return mConfig.MicroPayOpenCashBox;
            }
            set
            {
                mConfig.MicroPayOpenCashBox = value;
                OnPropertyChanged(nameof(MicroPayOpenCashBox));
            }
        }

        public bool QuickIsAllowSelectedPro
        {
            get { return this.mConfig.QuickIsAllowSelectedPro; }
            set
            {
                this.mConfig.QuickIsAllowSelectedPro = value;
                this.OnPropertyChanged("QuickIsAllowSelectedPro");
            }
        }

        public bool IsVoiceBroadcast
        {
            get { return this.mConfig.IsVoiceBroadcast; }
            set
            {
                this.mConfig.IsVoiceBroadcast = value;
                this.OnPropertyChanged("IsVoiceBroadcast");
            }
        }

        public bool DirectPayAfterCaughtCode
        {
            get { return this.mConfig.DirectPayAfterCaughtCode; }
            set
            {
                this.mConfig.DirectPayAfterCaughtCode = value;
                this.OnPropertyChanged("DirectPayAfterCaughtCode");
            }
        }

        public bool HintClientPayByFcae
        {
            get { return this.mConfig.HintClientPayByFcae; }
            set { this.mConfig.HintClientPayByFcae = value; this.OnPropertyChanged("HintClientPayByFcae"); }
        }

        public bool BankAndCustomIsDirectPay
        {
            get { return this.mConfig.BankAndCustomIsDirectPay; }
            set { this.mConfig.BankAndCustomIsDirectPay = value; this.OnPropertyChanged("BankAndCustomIsDirectPay"); }
        }

        public bool IsCloseFinalDialog
        {
            get { return this.mConfig.IsCloseFinalDialog; }
            set { this.mConfig.IsCloseFinalDialog = value; this.OnPropertyChanged("IsCloseFinalDialog"); }
        }

        public bool IsShowDiscountCoupon
        {
            get { return this.mConfig.IsShowDiscountCoupon; }
            set { this.mConfig.IsShowDiscountCoupon = value; this.OnPropertyChanged("IsShowDiscountCoupon"); }
        }

        public bool IsUsedDiscountCouponOnDiscountPrice
        {
            get { return this.mConfig.IsUsedDiscountCouponOnDiscountPrice; }
            set { this.mConfig.IsUsedDiscountCouponOnDiscountPrice = value; this.OnPropertyChanged("IsUsedDiscountCouponOnDiscountPrice"); }
        }

        public bool IsHintGoToTopUp
        {
            get { return this.mConfig.IsHintGoToTopUp; }
            set { this.mConfig.IsHintGoToTopUp = value; this.OnPropertyChanged("IsHintGoToTopUp"); }
        }

        public bool IsAllowBankPay
        {
            get { return this.mConfig.IsAllowBankPay; }
            set {this.mConfig.IsAllowBankPay = value; this.OnPropertyChanged("IsAllowBankPay"); }
        }

        public bool SimplePayWindow
        {
            get { return this.mConfig.SimplePayWindow; }
            set { 
                this.mConfig.SimplePayWindow = value;
                // spSimpleSet is visible only while SimplePayWindow is true.
                spSimpleSet.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                this.OnPropertyChanged("SimplePayWindow"); }
        }

        public bool NewSimplePayWindow
        {
            get { return this.mConfig.NewSimplePayWindow; }
            set
            {
                this.mConfig.NewSimplePayWindow = value;
                this.OnPropertyChanged("NewSimplePayWindow");
            }
        }

        public bool IsShoppingCartAutoPay
        {
            get { return this.mConfig.IsShoppingCartAutoPay; }
            set
            {
                this.mConfig.IsShoppingCartAutoPay = value;
                this.OnPropertyChanged("IsShoppingCartAutoPay");
            }
        }
        public bool IsAutoFillSum
        {
            get { return this.mConfig.IsAutoFillSum; }
            set
            {
                this.mConfig.IsAutoFillSum = value;
                this.OnPropertyChanged("IsAutoFillSum");
            }
        }

        public CashierSettingFragment() {
            InitializeComponent();
        }

        protected override void InitData() {
            // The Content text of these buttons is what gets stored in DefPay and OrderCreat, so
            // their labels matter here, not their order.
            mListRbDefPay = new List<RadioButton>() { rbCashPay, rbMicroPay, rvWalletPay,rbNullPay };
            mListRbOrderCreat = new List<RadioButton>() { rbOrderNoRandom, rbOrderSerial };
            mListRbEraseUnit = new List<RadioButton>() { rbFen, rbJiao, rbYuan };
            this.mConfig = GlobalSetting.Get().CashierSetting;
        }

        protected override void InitView() {
            // These handlers are attached once here, before RefreshUI draws the stored values into
            // the controls.
            rbUploading.Click += delegate {
                Uploading();
            };
            rbDownload.Click += delegate {
                DownLoad();
            };
            this.RefreshUI();

            bgnReset.Click += delegate {
                Reset();
            };
        }
         
       
        private void RefreshUI() {
            // The index of each label in this list equals the EraseUnit value, 0 to 3, that the
            // Unloaded handler stores and the later switch reads. The list and both switches must
            // stay in step.
            this.cbSetTheWipeMode.ItemsSource = new List<string>()
            {
                "抹掉角以下的金额","抹掉元以下的金额",
                "角以下的金额四舍五入", "元以下的金额四舍五入"           
            };

            this.cbSelectSellProMode.ItemsSource = new List<string>() { "允许不提示", "允许但提示", "不允许" };
              
            // This branch only ever makes cbIsShowBankPay visible, and only for this one shop id.
            if (ShopConfigUtils.Get().GetShopId().Equals("156143"))
            {
                cbIsShowBankPay.Visibility = Visibility.Visible;
            }

            // Changes to the two combo boxes are not saved while the page is open. They are
            // written to mConfig only when the control unloads.
            this.Unloaded += delegate (object sender, RoutedEventArgs args)
            {
                if (this.mConfig.SellProMode != this.cbSelectSellProMode.Text)
                    this.mConfig.SellProMode = this.cbSelectSellProMode.Text;

                // Maps the chosen label back to its number, and an empty or unknown text falls
                // back to 0. For example, picking the third label gives 2.
                int newEraseUnit;
                string currentUnit = this.cbSetTheWipeMode.Text;
                switch (currentUnit)
                {
                    case "抹掉角以下的金额":
                        newEraseUnit = 0;
                        break;
                    case "抹掉元以下的金额":
                        newEraseUnit = 1;
                        break;
                    case "角以下的金额四舍五入":
                        newEraseUnit = 2;
                        break;
                    case "元以下的金额四舍五入":
                        newEraseUnit = 3;
                        break;
                    default:
                        newEraseUnit = 0;
                        break;
                }

                int oriEraseUnit = this.mConfig.EraseUnit;
                // When the unit is unchanged, the handler stops here and leaves EraseRound as the
                // property last set it.
                if (oriEraseUnit.Equals(newEraseUnit))
                    return;

                this.mConfig.EraseUnit = newEraseUnit;
                // EraseRound is derived from the unit: false for 0 and 1, true for 2 and 3. For
                // example, switching from 0 to 3 stores EraseUnit 3 and EraseRound true.
                switch (newEraseUnit)
                {
                    case 0:
                    case 1:
                        this.mConfig.EraseRound = false;
                        break;
                    case 2:
                    case 3:
                        this.mConfig.EraseRound = true;
                        break;
                }
            };
              
            // The matching button is checked before its handler is subscribed, so on the first
            // pass this initial check does not call OnDefPayItemChanged. If no label matches, this
            // loop checks no button.
            string defPay = this.mConfig.DefPay;
            foreach (RadioButton item in this.mListRbDefPay) {
                if (item.Content.ToString().Equals(defPay))
                    item.IsChecked = true;
                item.Checked += this.OnDefPayItemChanged;
            }

            string orderCreat = this.mConfig.OrderCreat;
            foreach (RadioButton item in this.mListRbOrderCreat) {
                if (item.Content.ToString().Equals(orderCreat))
                    item.IsChecked = true;
                item.Checked += this.OnOrderCreatItemChanged;
            }
            
            // Assigning each stored value to its own property runs the setters. They raise
            // PropertyChanged for the bindings and apply the visibility of the dependent panels.
            this.EraseOnlyCash = this.mConfig.EraseOnlyCash;
            this.EraseOnlyMobile = this.mConfig.EraseOnlyMobile;
            this.EraseAfterDiscount = this.mConfig.EraseAfterDiscount;
            this.AllowCustomPrice = this.mConfig.AllowCustomPrice;
            this.CustomPriceAllowDecimals = this.mConfig.CustomPriceAllowDecimals;
            this.AutoEraseEnable = this.mConfig.AutoEraseEnable;
            this.WalletPayAfterLogin = this.mConfig.WalletPayAfterLogin;
            this.MicroPayOpenCashBox = this.mConfig.MicroPayOpenCashBox;
            this.QuickIsAllowSelectedPro = this.mConfig.QuickIsAllowSelectedPro;
            this.IsVoiceBroadcast = this.mConfig.IsVoiceBroadcast;
            this.DirectPayAfterCaughtCode = this.mConfig.DirectPayAfterCaughtCode;
            this.HintClientPayByFcae = this.mConfig.HintClientPayByFcae;
            this.BankAndCustomIsDirectPay = this.mConfig.BankAndCustomIsDirectPay;
            this.IsCloseFinalDialog = this.mConfig.IsCloseFinalDialog;
            this.IsShowDiscountCoupon = this.mConfig.IsShowDiscountCoupon;
            this.IsUsedDiscountCouponOnDiscountPrice = this.mConfig.IsUsedDiscountCouponOnDiscountPrice;
            this.IsHintGoToTopUp = this.mConfig.IsHintGoToTopUp;
            this.IsAllowBankPay = this.mConfig.IsAllowBankPay;
            // The chained assignment also stores true in the config, so each refresh leaves
            // SimplePayWindow on and spSimpleSet visible whatever was stored before.
            this.SimplePayWindow = this.mConfig.SimplePayWindow = true;
            this.NewSimplePayWindow = this.mConfig.NewSimplePayWindow;
            this.IsShoppingCartAutoPay = this.mConfig.IsShoppingCartAutoPay;
            this.IsAutoFillSum = this.mConfig.IsAutoFillSum;

            this.EraseRound = this.mConfig.EraseRound;
            int eraseUnit = this.mConfig.EraseUnit;

            // Reverse of the Unloaded mapping. An out-of-range unit keeps whatever text the combo
            // box already shows.
            string wipeModeText;
            switch (eraseUnit)
            {
                case 0:
                    wipeModeText = "抹掉角以下的金额";
                    break;
                case 1:
                    wipeModeText = "抹掉元以下的金额";
                    break;
                case 2:
                    wipeModeText = "角以下的金额四舍五入";
                    break;
                case 3:
                    wipeModeText = "元以下的金额四舍五入";
                    break;
                default:
                    wipeModeText = this.cbSetTheWipeMode.Text;
                    break;
            }
            this.cbSetTheWipeMode.Text = wipeModeText;

            // SellProMode is stored as the label text itself, while EraseUnit is stored as a
            // number.
            this.cbSelectSellProMode.Text = this.mConfig.SellProMode;
        }

        private void Reset()
        {
            // The reset runs only if the user confirms. RefreshUI then re-reads the restored
            // values into the controls.
            this.AlertDialog("是否恢复该页默认设置？", delegate
            {
                GlobalSetting.Get().CashierSetting.Reset();
                RefreshUI();
            }, null, "确定", "取消");
        }

        public void Uploading()
        {
            this.AlertDialog("请确保当前配置已在本地生效，否则上传的则是上次配置", delegate
            {
                var model = new CashierSettingModel();
                // The payload comes from the persisted SETTING_CASHIER entry rather than from
                // mConfig, so changes not yet saved locally are not uploaded. The model created on
                // the line before is replaced by the parsed one.
                model = JsonUtils.FromJson<CashierSettingModel>(LocalData.Get("SETTING_CASHIER", String.Empty));            
                var json = JsonUtils.ToJson(model);
                var shop = ShopConfigUtils.Get().GetShop().id;
                Map<string, string> map = new Map<string, string>();
                map.Put("shop_id", shop, KeyAlreadyExistAction.REPLACE);
                map.Put("key", "CashierSetting", KeyAlreadyExistAction.REPLACE);
                map.Put("data", json, KeyAlreadyExistAction.REPLACE);
                // PostSync runs synchronously inside the dialog callback, with 10 as its numeric
                // argument. Only a successful result shows a toast.
                LorsaliaResult<string> result = HttpRequester.PostSync<LorsaliaResult<string>>(ApiClient.UPLOADCONFIG, map,10,"");

                if (result.IsSucceed())
                {
                    Toast.Success("上传成功", 2);
                    return;
                }
            }, null, "确定", "取消");            
        }

        public void DownLoad()
        {
            this.AlertDialog("为确保配置生效，请在提示成功后重新登陆", delegate
            {
                var shop = ShopConfigUtils.Get().GetShop().id;
                Map<string, string> map = new Map<string, string>();
                map.Put("shop_id", shop, KeyAlreadyExistAction.REPLACE);
                map.Put("key", "CashierSetting", KeyAlreadyExistAction.REPLACE);
                // Uses the same shop_id and key pair as Uploading, without a data field.
                LorsaliaResult<string> result = HttpRequester.PostSync<LorsaliaResult<string>>(ApiClient.LOADCONFIG, map,10,"");
                // A failed request and an empty payload each end with a warning toast and leave
                // the local settings untouched.
                if (!result.IsSucceed())
                {
                    Toast.Waring("下载失败，请重试", 2);
                    return;
                }

                string data= result.data;
                if (data.IsEmpty())
                {
                    Toast.Waring("当前暂无收银机上传配置", 2);
                    return;
                }

                var model = JsonUtils.FromJson<CashierSettingModel>(data);
                // SaveSomeSetting applies the downloaded model to the global cashier setting.
                // RefreshUI then redraws the controls from mConfig.
                GlobalSetting.Get().CashierSetting.SaveSomeSetting(model);

                RefreshUI();
                Toast.Success("下载成功", 2);
            }, null, "确定", "取消");
        }

        /// <summary>
        /// Runs when a default-payment button becomes checked. Its label text is stored as DefPay,
        /// which RefreshUI later compares against to restore the selection.
        /// </summary>
        private void OnDefPayItemChanged(object sender, RoutedEventArgs e) {
            var obj = sender as RadioButton;
            if (obj != null) {
                var value = obj.Content.ToString();
                this.mConfig.DefPay = value;
            }
        }

        /// <summary>
        /// Same pattern as OnDefPayItemChanged: the checked button's label text becomes OrderCreat.
        /// </summary>
        private void OnOrderCreatItemChanged(object sender, RoutedEventArgs e) {
            var obj = sender as RadioButton;
            if (obj != null) {
                var value = obj.Content.ToString();
                this.mConfig.OrderCreat = value;
            }
        }
       
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name, and does nothing when there are no
        /// subscribers.
        /// </summary>
        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged(string propertyName) {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
