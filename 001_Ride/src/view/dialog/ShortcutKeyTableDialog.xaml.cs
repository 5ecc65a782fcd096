/*
 * Shows a read-only table of the current keyboard shortcuts, grouped into main-screen, payment and
 * handover sections, and offers a button that launches a bundled third-party client. InitData
 * wires the back control, an F2 hotkey and that button, then checks the local machine registry for
 * the client's key. It finishes by calling RefreshUI, which reads the MainShotCut, PayShotCut and
 * HandOverShotCut singletons plus shop configuration to fill each row. F2 and the button both go
 * through ClickFun, which acts only when the registry key was not found.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using Microsoft.Win32;
using Ride.module.hotkey;
using Ride.module.shop;
using Ride.util;

namespace Ride.view.dialog
{
    /// <summary>
    /// 快捷键列表
    /// </summary>
    public partial class ShortcutKeyTableDialog : BaseDialog
    {
        /// <summary>
        /// Holds the client's registry subkey when it exists; null means the client was not found,
        /// and that null is what ClickFun tests.
        /// </summary>
        RegistryKey registryKey = null;
        public ShortcutKeyTableDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }
        protected override void InitData()
        {
            // Marking the press handled keeps it from travelling on to other handlers once the
            // dialog is closing.
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            Map<Key, Action> maps = new Map<Key, Action>();
            // REPLACE lets F2 overwrite any binding already in the map, so F2 runs the same action
            // as the button.
            maps.Put(Key.F2, () => { ClickFun(); }, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, maps);
            // Starts from the 32-bit registry view and switches to the 64-bit view on a 64-bit OS,
            // so the lookup reads the native SOFTWARE hive rather than the redirected 32-bit one.
            var registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            if (Environment.Is64BitOperatingSystem)
                registryKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            this.registryKey = registryKey.OpenSubKey("SOFTWARE\\Oray\\SunLogin\\SunloginClient");
            // When the client's key exists the button is disabled; F2 still calls ClickFun, which
            // then does nothing because registryKey is not null.
            if (this.registryKey != null) btFunction.IsEnabled = false;
            btFunction.Click += (sender, args) =>
            {
                ClickFun();
                args.Handled = true;
            };
            RefreshUI();
        }

        private void ClickFun()
        {
            // Launches the executable shipped under extend\xrk in the application's base
            // directory; a missing file or failed start ends in a warning toast instead of an
            // exception.
            if (registryKey == null)
            {
                try
                {
                    string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    string initialDirectory = currentDirectory+ "extend\\xrk\\SunloginClient.exe";
                    System.Diagnostics.Process.Start(initialDirectory);
                }
                catch (Exception e)
                {
                    Toast.Waring("打开向日葵安装包失败，请检查该软件安装路径下的extend/xrk/SunloginClient.exe是否存在", 2);
                } 
            }
        }
        private void ProcessStart(string url) {
            if (url.IsEmpty()) return;
            try
            {
                System.Diagnostics.Process.Start(url);
                Close();
                LocalData.Put("SUN_LOGIN_CLIENT_PATH", url);
            }
            catch (Exception e)
            {
                this.AlertDialog("当前路径中找不到向日葵启动项，请选择向日葵安装路径中的SunloginClient.exe文件");
                OpenFileDialog selectAPK = new OpenFileDialog();
                bool? ran = selectAPK.ShowDialog();
                if (ran != true) return;
                url = selectAPK.FileName;
                if (url.IsEmpty()) return;
                url = url.Replace("\\", "/");
                ProcessStart(url);
            }
        }

        private void RefreshUI()
        {
            // Two payment rows apply only when Debug.isBelveRio is set; otherwise they are
            // collapsed so they take no space in the layout.
            if (!Debug.isBelveRio)
            {
                qizhiswipCard.Visibility = Visibility.Collapsed;
                belverioMemberPay.Visibility = Visibility.Collapsed;
            }
            MainShotCut mScShotCut = MainShotCut.Get();
            // Each value is prefixed with a fixed run of spaces to indent the key text inside its
            // row; every row below uses the same format.
            invoiced.FieldValue = string.Format("          {0}", mScShotCut.Pay);
            cancelled.FieldValue = string.Format("          {0}", mScShotCut.HangupOrder);
            salesQuantity.FieldValue = string.Format("          {0}", mScShotCut.ModifyNum);
            modifyCount.FieldValue = string.Format("          {0}", mScShotCut.EditNum);
            deleteGoods.FieldValue = string.Format("          {0}", mScShotCut.DeletePro);
            clearOrder.FieldValue = string.Format("          {0}", mScShotCut.ClearOrder);
            loginMember.FieldValue = string.Format("          {0}", mScShotCut.LoginMember);
            memberCard.FieldValue = string.Format("          {0}", mScShotCut.MemberInfo);
            shoppingCard.FieldValue = string.Format("          {0}", mScShotCut.ShoppingCard);
            updateGoods.FieldValue = string.Format("          {0}", mScShotCut.UpdateProData);
            reorder.FieldValue = string.Format("          {0}", mScShotCut.PrintLastOrder);
            historicalOrder.FieldValue = string.Format("          {0}", mScShotCut.OrderList);
            handOver.FieldValue = string.Format("          {0}", mScShotCut.Handover);
            setupCenter.FieldValue = string.Format("          {0}", mScShotCut.SettingCenter);
            openTheMoneyBox.FieldValue = string.Format("          {0}", mScShotCut.OpenCashBox);
            returnGoods.FieldValue = string.Format("          {0}", mScShotCut.Refund);
            shortcutKeyTable.FieldValue = string.Format("          {0}", mScShotCut.ShortcutKeyTable);
            lockScreen.FieldValue = string.Format("          {0}", mScShotCut.LockScreen);
            checkProPrice.FieldValue = string.Format("          {0}", mScShotCut.CheckProPrice);
            AddNewMember.FieldValue = string.Format("          {0}", mScShotCut.AddVip);
            EditProductPrice.FieldValue = string.Format("          {0}", mScShotCut.EditProDuct);
            UpgradeVersion.FieldValue = string.Format("          {0}", mScShotCut.UpgradeVersion);
            SetProAsGift.FieldValue = string.Format("          {0}", mScShotCut.SetProIsGift);
            QuickRefun.FieldValue = string.Format("          {0}", mScShotCut.QuickRefun);
            SetStaffPsw.FieldValue = string.Format("          {0}", mScShotCut.SetStaffPsw);
            WriteOffSencondCard.FieldValue = string.Format("          {0}", mScShotCut.WriteOffSencondCard);
            BuySencondCard.FieldValue = string.Format("          {0}", mScShotCut.BuySencondCard);
            ThirdPartyLogistics.FieldValue = string.Format("          {0}", mScShotCut.ThirdPartyLogistics);
            ExchangePro.FieldValue = string.Format("          {0}", mScShotCut.ExchangePro);

            PayShotCut mPayShotCut = PayShotCut.Get();
            // Custom payment names come from shop config in list order: an empty list keeps both
            // default labels, one entry renames only customize1, and two or more rename customize1
            // and customize2 and ignore the rest. For example, a list of three names uses only the
            // first two.
            List<string> mPays = ShopConfigUtils.Get().GetShopConfig().pay_method_list;
            if (mPays.Count > 0){
                customize1.FieldName = mPays[0];
                if (mPays.Count > 1) customize2.FieldName = mPays[1];
            }
            // selectCashier is only ever made visible here, when the local IS_TQ_PAY setting is
            // exactly "true" and direct-pay signing succeeded; otherwise it keeps the visibility
            // set in markup.
            if (LocalData.Get("IS_TQ_PAY","").Equals("true")&&DirectPayChannelUtils.Get().GetIsSignSuccess()) selectCashier.Visibility = Visibility.Visible;
            cashPay.FieldValue = string.Format("          {0}", mPayShotCut.CashPay);
            bankCardPay.FieldValue = string.Format("          {0}", mPayShotCut.BankCardPay);
            brushPayment.FieldValue = string.Format("          {0}", mPayShotCut.MicroPay);
            morebRushPayment.FieldValue = string.Format("          {0}", mPayShotCut.MoreMicroPay);
            paymentOfBalance.FieldValue = string.Format("          {0}", mPayShotCut.WalletPay);
            shoppingCardPay.FieldValue = string.Format("          {0}", mPayShotCut.ShoppingCardPay);
            paymentCode.FieldValue = string.Format("          {0}", mPayShotCut.PaymentCodePay);
            customize1.FieldValue = string.Format("          {0}", mPayShotCut.CustomPay1);
            customize2.FieldValue = string.Format("          {0}", mPayShotCut.CustomPay2);
            morePay.FieldValue = string.Format("          {0}", mPayShotCut.MorePay);
            cashier.FieldValue = string.Format("          {0}", mPayShotCut.Pay);
            selectCashier.FieldValue = string.Format("          {0}", mPayShotCut.SelectSaleStaff);
            // The member-login and hang-up rows in the payment section reuse the main-screen
            // values, so they always show the same keys as loginMember and cancelled.
            goLoginMember.FieldValue = string.Format("          {0}", mScShotCut.LoginMember);
            areCancelled.FieldValue = string.Format("          {0}", mScShotCut.HangupOrder);
            discount.FieldValue = string.Format("          {0}", mPayShotCut.Discount);
            maLing.FieldValue = string.Format("          {0}", mPayShotCut.Erase);
            coupon.FieldValue = string.Format("          {0}", mPayShotCut.Coupon);
            writeOff.FieldValue = string.Format("          {0}", mPayShotCut.WriteOff);
            bargain.FieldValue = string.Format("          {0}", mPayShotCut.Bargain);
            saveChangPrice.FieldValue = string.Format("          {0}", mPayShotCut.SaveChangePrice);
            DouYinCoupon.FieldValue = string.Format("          {0}", mPayShotCut.DYCoupon);
            MeiTuanCoupon.FieldValue = string.Format("          {0}", mPayShotCut.MTCoupon);
            qizhiswipCard.FieldValue = string.Format("          {0}", mPayShotCut.bkQZSwipCardPay);
            belverioMemberPay.FieldValue = string.Format("          {0}", mPayShotCut.bkQZMemberPay);
            SelectedScales.FieldValue = string.Format("          {0}", mPayShotCut.SelectedScales);

            // The last section lists the handover screen's exit, logout and history shortcuts.
            HandOverShotCut mHandOverShotCut = HandOverShotCut.Get();
            toExit.FieldValue = string.Format("          {0}", mHandOverShotCut.Exit);
            handoverAndExit.FieldValue = string.Format("          {0}", mHandOverShotCut.Logout);
            showHandoverHistory.FieldValue = string.Format("          {0}", mHandOverShotCut.ShowHistory);
        }
    }
}
