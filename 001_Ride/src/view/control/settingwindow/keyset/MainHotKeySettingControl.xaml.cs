/*
 * Lets the user rebind keyboard shortcuts for three groups of actions: the main sales screen, the
 * payment screen and the handover screen. InitData collects each group's BindKeyControls into its
 * own list. InitView then shows the stored keys through RefreshKey and, through BindListener,
 * gives every control a listener that checks the new key against its group and saves it into that
 * group's shortcut singleton; main-screen keys are written to both MainShotCut and
 * TouchScreenMainShotCut. For some companies a popup also lets the user pick a member grade for
 * the friend price, held in nowGrade and saved from tvMemberGrade's TextChanged handler. Upload
 * and download buttons copy every setting to or from a ShortCutConfig stored on the server under
 * the shop id.
 */
using Ride.module.hotkey;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Ride.view.control.settingwindow.keyset
{
    public partial class MainHotKeySettingControl : BaseHotKeySettingControl
    {
        // Member Grades
        public List<Grade> memberGradeList;
        /// <summary>
        /// Grade just picked in the popup, by mouse or Return. While it is non-null, any change to
        /// tvMemberGrade's text saves it into PayShotCut. While it is null, text changes are only
        /// shown and never saved. It is set before the text at each pick site and cleared before
        /// the text at each reset site, so TextChanged always sees the intended value.
        /// </summary>
        public Grade nowGrade = null;

        /// <summary>
        /// The named controls used below only exist after InitializeComponent, so nothing here may
        /// touch them earlier.
        /// </summary>
        public MainHotKeySettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the three control lists from the XAML controls and starts an empty grade list.
        /// BindListener walks these lists to attach focus handlers, so a new shortcut control must
        /// be added to the right list here as well as to RefreshKey and BindListener.
        /// </summary>
        protected override void InitData()
        {
            // Starts as an empty list so the field is not null before AfterInit's request replaces
            // it with the server's grades.
            memberGradeList = new List<Grade>();
            // Controls for main-screen actions. Their listeners check conflicts with
            // CheckMainAlreadyExits and save to both MainShotCut and TouchScreenMainShotCut.
            mListMainAllBindControl = new List<BindKeyControl>
            {
                bkPay,
                bkDeletePro,
                bkModifyNum,
                bkEditNum,
                bkHangup,
                bkClearOrder,
                bkLoginMember,
                bkMemberInfo,
                bkShoppingCard,
                bkUpdateProData,
                bkPrintLastOrder,
                bkOrderList,
                bkHandover,
                bkSettingCenter,
                bkOpenCashBox,
                bkRefund,
                shortcutKeyTable,
                checkProPrice,
                lockScreen,
                AddVip,
                EditProDuct,
                UpgradeVersion,
                SetProIsGift,
                SetStaffPsw,
                WriteOffSencondCard,
                BuySencondCard,
                ThirdPartyLogistics,
                WriteOffInMain,
                ExchangePro,
                QuickRefun,
                ProcessStart,
                ConfirmPayOrder
            };

            // Controls for payment-screen actions. Their listeners check with CheckPayAlreadyExits
            // and save only to PayShotCut.
            mListPayAllBindControl = new List<BindKeyControl>
            {
                bkCashPay,
                bkBankCardPay,
                bkMicroPay,
                bkWalletPay,
                bkShoppingCardPay,
                bkPaymentCodePay,
                bkCustomPay1,
                bkCustomPay2,
                bkMoreMicroPay,
                bkMorePay,
                bkSelectSaleStaff,
                bkLoginMemberT,
                bkHangupOrder,
                bcPay,
                bkDiscount,
                bkErase,
                bkCoupon,
                WriteOff,
                bkBargain,
                bkFriendPirce,
                bkMemberSaveChangPrice,
                bkPrintReceipt,
                bkAddVipPay,
                DYCoupon,
                MTCoupon,
                bkQZSwipCardPay,
                bkQZMemberPay,
                SelectedScales
            };

            // Controls for handover-screen actions. Their listeners check with
            // CheckHandAlreadyExits and save only to HandOverShotCut.
            mListHandAllBindControl = new List<BindKeyControl>
            {
                bkExit,
                bkLogout,
                bkShowHandoverHistory,
                bkShowCalc,
                bkRedactPsw
            };
        }

        /// <summary>
        /// Sets up the view in this order: optional friend-price UI and grade request, popup mouse
        /// and key handling, stored keys shown, reset/clear/upload/download buttons wired, key
        /// listeners attached, and the sales-staff row shown when allowed. RefreshKey runs before
        /// BindListener, so showing the stored keys fires no save listeners.
        /// </summary>
        protected override void InitView()
        {
            // Shows the friend-price rows and starts the grade request, but only for the listed
            // companies. For all others it returns without touching the view.
            AfterInit();

            // The two QZ payment shortcuts are shown only when Debug.isBelveRio is set.
            if (Debug.isBelveRio)
            {
                // These rows exist in XAML and stay hidden unless the flag is set; their key
                // controls are still refreshed and bound either way.
                bkQZSwipCardPayInfo.Visibility = Visibility.Visible;
                bkQZMemberPayInfo.Visibility = Visibility.Visible;
            }

            // Clicking the grade box toggles between two states. If a grade is already picked it
            // is cleared back to the prompt. Otherwise the popup opens on the first grade,
            // provided AfterInit has loaded grades.
            ViewOnClick.OnClickDown(gMemberGrade, (sender, args) =>
            {
                // Clearing leaves the grade stored in PayShotCut untouched. nowGrade becomes null
                // before the text changes, so the TextChanged handler returns without saving.
                if (nowGrade != null)
                {
                    // Must be nulled before the text is set, or TextChanged would save the grade
                    // being cleared.
                    nowGrade = null;
                    tvMemberGrade.Text = "请选择好友会员价";
                }
                else
                {
                    // With no loaded grades, for example for other companies or after a failed
                    // request, the click does nothing visible.
                    if (lvGrade.HasItems)
                    {
                        // Focus moves to the list so the arrow keys mapped below act on it.
                        // Selecting index 0 gives Return something to confirm at once.
                        Pop.IsOpen = true;
                        // 点击弹出框时，选中索引为0的item
                        lvGrade.Focus();
                        lvGrade.SelectedIndex = 0;
                    }
                    // Marks the mouse-down handled only when the popup path was taken, which keeps
                    // later handlers from reacting to the same press.
                    args.Handled = true;
                }
            });

            //鼠标点击弹出选择
            lvGrade.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                // Finds the ListBoxItem that holds the clicked element. A click on the scrollbar
                // or on empty space inside the list yields null.
                var item = ItemsControl.ContainerFromElement(lvGrade, e.OriginalSource as DependencyObject) as ListBoxItem;
                // Null means the click hit no item, so the popup stays open and nothing is picked.
                if (item == null)
                {
                    return;
                }
                // 更新ListBox的选中状态为当前Item
                item.IsSelected = true;
                // 获取当前Item的数据
                var grade = item.DataContext as Grade;

                // 弹出对应的文本框
                if (grade != null)
                {
                    // Closes the popup and sets nowGrade before changing the text. TextChanged
                    // then sees the new grade and saves it to PayShotCut.
                    Pop.IsOpen = false;
                    nowGrade = grade;
                    tvMemberGrade.Text = grade.vip_name;
                }
                // Stops the mouse-up from going on to the ListBox's own selection handling after
                // the pick has been made here.
                e.Handled = true;
            };

            // 绑键事件
            var map = new Map<Key, Action>();
            // Escape only closes the popup. Any grade picked earlier stays as it is.
            map.Put(Key.Escape, () => Pop.IsOpen = false, KeyAlreadyExistAction.REPLACE);
            // Return confirms the highlighted grade through OnSubmit. This is why CheckKeyEnable
            // refuses Return as a shortcut.
            map.Put(Key.Return, OnSubmit, KeyAlreadyExistAction.REPLACE);
            // Up and Down move the highlight in the popup. Both return at once when the popup is
            // closed, so these keys have no effect here otherwise.
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            // Registers the map for this control with the hot-key manager, so the four keys reach
            // these actions while the control is registered.
            HotKeyManager.Get().Register(this, map);

            // Shows the currently stored keys and friend-price grade in every control. It runs
            // before BindListener attaches the save listeners.
            RefreshKey();

            #region 重置

            // Restores the shortcut singletons through their Reset and redraws.
            bgnReset.Click += (o, e) =>
            {
                Reset();
            };

            #endregion

            #region 重置

            // Runs each singleton's ClearReset and redraws.
            clearReset.Click += (o, e) =>
            {
                ClearReset();
            };

            #endregion

            #region 上传

            // The upload runs synchronously inside the click handler, so the view waits until the
            // server answers.
            rbUploading.Click += (o, e) =>
            {
                Uploading();
            };

            #endregion

            #region 下载

            // The download also runs synchronously, then overwrites all four singletons and
            // redraws.
            rbDownload.Click += (o, e) =>
            {
                DownLoad();
            };

            #endregion

            #region 绑键事件

            // Attaches focus handlers and a save listener to every shortcut control. This must run
            // after InitData has filled the three lists.
            BindListener();

            #endregion

            //判断是否开启直连支付渠道，判断是否签约，显示导购
            if (LocalData.Get("IS_TQ_PAY", "").Equals("true") && DirectPayChannelUtils.Get().GetIsSignSuccess())
            {
                // The sales-staff shortcut row is shown only when the stored IS_TQ_PAY value is
                // exactly "true" and the direct pay channel reports a successful signing. A
                // missing value reads as "" and keeps the row hidden.
                gSelectSaleStaff.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Shows the friend-price options and loads member grades, but only for the shop's company
        /// ids listed below. The grade request is asynchronous, and its success callback fills
        /// lvGrade later.
        /// </summary>
        public void AfterInit()
        {
            // Reads the company id of the current shop from ShopConfigUtils.
            string company_id = ShopConfigUtils.Get().GetShop().company_id;
            // Any other company id returns at once: the friend-price rows stay hidden and no grade
            // request is sent.
            if (!company_id.EqualsAnyOne("34836", "34994", "137", "27311")) return;

            // 指定公司才显示选择会员价选项
            gFriendPriceShcut.Visibility = gSetFriendPriceIndex.Visibility = Visibility.Visible;

            // 拉取会员信息
            HttpRequester.Post<MemberGradeListResult>(ApiClient.GET_MEMBER_GGREAD_LIST, new ParamsMap(),
                 success: (data) =>
                 {
                     // The response can come back after the control has closed. In that case the
                     // view is not updated.
                     if (isClosed) return;
                     // 若没有获取会员列表，不做处理
                     if (!data.IsSucceed()) return;
                     // 更新视图
                     memberGradeList = data.result.data;
                     // The returned list becomes the popup's items. Until then lvGrade has no
                     // items and the grade box click does nothing.
                     lvGrade.ItemsSource = memberGradeList;
                 },
                 err: null
            );
        }

        /// <summary>
        /// Handles Return while the popup is open. It saves the highlighted grade in the same way
        /// as a mouse pick.
        /// </summary>
        private void OnSubmit()
        {
            // With the popup closed, Return is ignored.
            if (!Pop.IsOpen) return;

            object current = lvGrade.SelectedItem;
            // Returns without closing the popup when nothing is highlighted or the item is not a
            // Grade.
            if (!(current is Grade grade)) return;
            // nowGrade is set before the text so the TextChanged handler saves this grade.
            Pop.IsOpen = false;
            nowGrade = grade;
            tvMemberGrade.Text = grade.vip_name;
        }

        //上选下选
        #region 会员等级选择弹出框

        public void Up()
        {
            // Moves the highlight one item up, but only while the popup is open.
            if (!Pop.IsOpen) return;

            // Focus returns to the list so the moved selection is shown as the active item.
            lvGrade.Focus();
            int index = lvGrade.SelectedIndex;
            // At the first item (index 0), or with nothing selected (index -1), the highlight
            // stays where it is. For example, index 2 becomes 1, and the list scrolls to item 1.
            if (index <= 0) return;
            --index;
            lvGrade.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvGrade, index);
        }

        /// <summary>
        /// Moves the highlight one item down while the popup is open and has items. For example,
        /// with 4 grades and index 1 selected, index becomes 2 and item 2 is scrolled into view.
        /// </summary>
        public void Down()
        {
            if (!Pop.IsOpen) return;
            // With no items there is nothing to move to, so the method returns before reading the
            // count.
            if (!lvGrade.HasItems) return;

            lvGrade.Focus();
            // SelectedIndex is -1 when nothing is selected. In that case the step below moves to
            // item 0.
            int index = lvGrade.SelectedIndex;
            int itemCount = lvGrade.Items.Count;
            if (index == itemCount) return;
            if (index < itemCount) ++index;
            lvGrade.SelectedIndex = index;
            // The scroll helper only acts on an index inside the list.
            OnAutoScrollToCurrentItem(lvGrade, index);
        }

        // 滚动到listBox指定的index
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Scrolls only when the index lies within 0 and Count - 1. For example, index 5 in a
            // 3-item list, or index -1, does nothing. A null ListBox or null Items also does
            // nothing.
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        #endregion



        /// <summary>
        /// Copies every stored key from the MainShotCut, PayShotCut and HandOverShotCut singletons
        /// into its control and shows the stored friend-price grade. Reset, ClearReset and DownLoad
        /// call it after changing those singletons, so the view matches what was saved.
        /// </summary>
        private void RefreshKey()
        {
            // Main-screen controls are read only from MainShotCut. TouchScreenMainShotCut is
            // written alongside it by the listeners, reset and download, but is not shown here.
            var mainHotKeySettingModel = MainShotCut.Get();

            // ReplaceKey shows the stored key in the control. It sets no setting, and
            // BindListener's save listeners are attached later in InitView.
            bkPay.ReplaceKey(mainHotKeySettingModel.Pay);
            bkHangup.ReplaceKey(mainHotKeySettingModel.HangupOrder);
            bkDeletePro.ReplaceKey(mainHotKeySettingModel.DeletePro);
            bkModifyNum.ReplaceKey(mainHotKeySettingModel.ModifyNum);
            bkEditNum.ReplaceKey(mainHotKeySettingModel.EditNum);
            bkClearOrder.ReplaceKey(mainHotKeySettingModel.ClearOrder);
            bkLoginMember.ReplaceKey(mainHotKeySettingModel.LoginMember);
            bkMemberInfo.ReplaceKey(mainHotKeySettingModel.MemberInfo);
            bkShoppingCard.ReplaceKey(mainHotKeySettingModel.ShoppingCard);
            bkUpdateProData.ReplaceKey(mainHotKeySettingModel.UpdateProData);
            bkPrintLastOrder.ReplaceKey(mainHotKeySettingModel.PrintLastOrder);
            bkOrderList.ReplaceKey(mainHotKeySettingModel.OrderList);
            bkHandover.ReplaceKey(mainHotKeySettingModel.Handover);
            bkSettingCenter.ReplaceKey(mainHotKeySettingModel.SettingCenter);
            bkOpenCashBox.ReplaceKey(mainHotKeySettingModel.OpenCashBox);
            bkRefund.ReplaceKey(mainHotKeySettingModel.Refund);
            shortcutKeyTable.ReplaceKey(mainHotKeySettingModel.ShortcutKeyTable);
            checkProPrice.ReplaceKey(mainHotKeySettingModel.CheckProPrice);
            lockScreen.ReplaceKey(mainHotKeySettingModel.LockScreen);
            AddVip.ReplaceKey(mainHotKeySettingModel.AddVip);
            EditProDuct.ReplaceKey(mainHotKeySettingModel.EditProDuct);
            UpgradeVersion.ReplaceKey(mainHotKeySettingModel.UpgradeVersion);
            SetProIsGift.ReplaceKey(mainHotKeySettingModel.SetProIsGift);
            SetStaffPsw.ReplaceKey(mainHotKeySettingModel.SetStaffPsw);
            WriteOffSencondCard.ReplaceKey(mainHotKeySettingModel.WriteOffSencondCard);
            BuySencondCard.ReplaceKey(mainHotKeySettingModel.BuySencondCard);
            ThirdPartyLogistics.ReplaceKey(mainHotKeySettingModel.ThirdPartyLogistics);
            // The main-screen write-off control reads MainShotCut.WriteOff. The payment screen has
            // its own WriteOff in PayShotCut.
            WriteOffInMain.ReplaceKey(mainHotKeySettingModel.WriteOff);
            ProcessStart.ReplaceKey(mainHotKeySettingModel.ProcessStart);
            ConfirmPayOrder.ReplaceKey(mainHotKeySettingModel.ConfirmPayOrder);
            ExchangePro.ReplaceKey(mainHotKeySettingModel.ExchangePro);
            QuickRefun.ReplaceKey(mainHotKeySettingModel.QuickRefun);

            // Payment-screen keys come from PayShotCut, which also holds the friend-price grade
            // shown below.
            var payHotKeySettingModel = PayShotCut.Get();
            bkCashPay.ReplaceKey(payHotKeySettingModel.CashPay);
            bkBankCardPay.ReplaceKey(payHotKeySettingModel.BankCardPay);
            bkMicroPay.ReplaceKey(payHotKeySettingModel.MicroPay);
            bkMoreMicroPay.ReplaceKey(payHotKeySettingModel.MoreMicroPay);
            bkWalletPay.ReplaceKey(payHotKeySettingModel.WalletPay);
            bkShoppingCardPay.ReplaceKey(payHotKeySettingModel.ShoppingCardPay);
            bkPaymentCodePay.ReplaceKey(payHotKeySettingModel.PaymentCodePay);
            bkCustomPay1.ReplaceKey(payHotKeySettingModel.CustomPay1);
            bkCustomPay2.ReplaceKey(payHotKeySettingModel.CustomPay2);
            bkMorePay.ReplaceKey(payHotKeySettingModel.MorePay);
            // bcPay is the payment screen's own pay key, separate from the main screen's bkPay.
            bcPay.ReplaceKey(payHotKeySettingModel.Pay);
            bkSelectSaleStaff.ReplaceKey(payHotKeySettingModel.SelectSaleStaff);
            SelectedScales.ReplaceKey(payHotKeySettingModel.SelectedScales);
            // bkLoginMemberT is the payment screen's member login key, stored separately from the
            // main screen's LoginMember.
            bkLoginMemberT.ReplaceKey(payHotKeySettingModel.LoginMember);
            bkHangupOrder.ReplaceKey(payHotKeySettingModel.HangupOrder);
            bkDiscount.ReplaceKey(payHotKeySettingModel.Discount);
            bkErase.ReplaceKey(payHotKeySettingModel.Erase);
            bkCoupon.ReplaceKey(payHotKeySettingModel.Coupon);
            MTCoupon.ReplaceKey(payHotKeySettingModel.MTCoupon);
            DYCoupon.ReplaceKey(payHotKeySettingModel.DYCoupon);
            WriteOff.ReplaceKey(payHotKeySettingModel.WriteOff);
            bkBargain.ReplaceKey(payHotKeySettingModel.Bargain);
            bkFriendPirce.ReplaceKey(payHotKeySettingModel.bkFriendPirce);
            bkQZMemberPay.ReplaceKey(payHotKeySettingModel.bkQZMemberPay);
            bkQZSwipCardPay.ReplaceKey(payHotKeySettingModel.bkQZSwipCardPay);
            bkMemberSaveChangPrice.ReplaceKey(payHotKeySettingModel.SaveChangePrice);
            bkPrintReceipt.ReplaceKey(payHotKeySettingModel.bkPrintReceipt);
            bkAddVipPay.ReplaceKey(payHotKeySettingModel.bkAddVipPay);

            // nowGrade is cleared before the text is set. TextChanged then returns early, and
            // showing the stored grade does not save it again.
            nowGrade = null;
            // Shows the stored grade's vip_name, or the choose-a-grade prompt when none is stored.
            tvMemberGrade.Text = payHotKeySettingModel.SetFriendPirceGiade == null ? "请选择好友会员价" : payHotKeySettingModel.SetFriendPirceGiade.vip_name;

            // Handover-screen keys come from HandOverShotCut.
            var handOverHotKeySettingModel = HandOverShotCut.Get();
            bkExit.ReplaceKey(handOverHotKeySettingModel.Exit);
            bkLogout.ReplaceKey(handOverHotKeySettingModel.Logout);
            bkShowHandoverHistory.ReplaceKey(handOverHotKeySettingModel.ShowHistory);
            bkShowCalc.ReplaceKey(handOverHotKeySettingModel.ShowCalc);
            bkRedactPsw.ReplaceKey(handOverHotKeySettingModel.RedactPsw);
        }

        /// <summary>
        /// Attaches GotFocus and LostFocus to every control in the three lists, and gives each
        /// control a listener that receives the old and new key. Each listener first runs the
        /// conflict check for its group. If the check returns true, the listener returns and
        /// nothing is saved. Otherwise it writes the key into the matching singleton field and
        /// calls Save.
        /// </summary>
        private void BindListener()
        {
            // Focus handling is attached per group list, so a control missing from InitData's
            // lists gets none.
            foreach (var mBindKeyControl in mListMainAllBindControl)
            {
                mBindKeyControl.GotFocus += OnGotFocus;
                mBindKeyControl.LostFocus += OnLostFocus;
            }

            // Main-screen listeners write the same key to MainShotCut and TouchScreenMainShotCut,
            // saving each one, so both hold the same main-screen bindings.
            bkPay.KeyBindListener = (originKey, key) =>
            {
                // Passes the old key, the new key and this control to the main-group check. A true
                // result means the new key is not saved.
                if (CheckMainAlreadyExits(originKey, key, bkPay)) return;
                MainShotCut.Get().Pay = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().Pay = key;
                TouchScreenMainShotCut.Get().Save();
            };
            // Hang-up order on the main screen maps to the HangupOrder field in both main
            // singletons.
            bkHangup.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkHangup)) return;
                MainShotCut.Get().HangupOrder = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().HangupOrder = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkModifyNum.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkModifyNum)) return;
                MainShotCut.Get().ModifyNum = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ModifyNum = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkEditNum.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkEditNum)) return;
                MainShotCut.Get().EditNum = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().EditNum = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkDeletePro.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkDeletePro)) return;
                MainShotCut.Get().DeletePro = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().DeletePro = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkHangup.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkHangup)) return;
                MainShotCut.Get().HangupOrder = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().HangupOrder = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkClearOrder.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkClearOrder)) return;
                MainShotCut.Get().ClearOrder = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ClearOrder = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkLoginMember.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkLoginMember)) return;
                MainShotCut.Get().LoginMember = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().LoginMember = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkMemberInfo.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkMemberInfo)) return;
                MainShotCut.Get().MemberInfo = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().MemberInfo = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkShoppingCard.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkShoppingCard)) return;
                MainShotCut.Get().ShoppingCard = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ShoppingCard = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkUpdateProData.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkUpdateProData)) return;
                MainShotCut.Get().UpdateProData = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().UpdateProData = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkPrintLastOrder.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkPrintLastOrder)) return;
                MainShotCut.Get().PrintLastOrder = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().PrintLastOrder = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkOrderList.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkOrderList)) return;
                MainShotCut.Get().OrderList = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().OrderList = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkHandover.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkHandover)) return;
                MainShotCut.Get().Handover = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().Handover = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkSettingCenter.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkSettingCenter)) return;
                MainShotCut.Get().SettingCenter = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().SettingCenter = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkOpenCashBox.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkOpenCashBox)) return;
                MainShotCut.Get().OpenCashBox = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().OpenCashBox = key;
                TouchScreenMainShotCut.Get().Save();
            };
            bkRefund.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, bkRefund)) return;
                MainShotCut.Get().Refund = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().Refund = key;
                TouchScreenMainShotCut.Get().Save();
            };
            // Price-check key, stored under CheckProPrice in both main singletons.
            checkProPrice.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, checkProPrice)) return;
                MainShotCut.Get().CheckProPrice = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().CheckProPrice = key;
                TouchScreenMainShotCut.Get().Save();
            };
            lockScreen.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, lockScreen)) return;
                MainShotCut.Get().LockScreen = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().LockScreen = key;
                TouchScreenMainShotCut.Get().Save();
            };
            AddVip.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, AddVip)) return;
                MainShotCut.Get().AddVip = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().AddVip = key;
                TouchScreenMainShotCut.Get().Save();
            };
            EditProDuct.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, EditProDuct)) return;
                MainShotCut.Get().EditProDuct = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().EditProDuct = key;
                TouchScreenMainShotCut.Get().Save();
            };
            UpgradeVersion.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, UpgradeVersion)) return;
                MainShotCut.Get().UpgradeVersion = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().UpgradeVersion = key;
                TouchScreenMainShotCut.Get().Save();
            };
            SetProIsGift.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, SetProIsGift)) return;
                MainShotCut.Get().SetProIsGift = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().SetProIsGift = key;
                TouchScreenMainShotCut.Get().Save();
            };
            SetStaffPsw.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, SetStaffPsw)) return;
                MainShotCut.Get().SetStaffPsw = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().SetStaffPsw = key;
                TouchScreenMainShotCut.Get().Save();
            };
            WriteOffSencondCard.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, WriteOffSencondCard)) return;
                MainShotCut.Get().WriteOffSencondCard = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().WriteOffSencondCard = key;
                TouchScreenMainShotCut.Get().Save();
            };
            BuySencondCard.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, BuySencondCard)) return;
                MainShotCut.Get().BuySencondCard = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().BuySencondCard = key;
                TouchScreenMainShotCut.Get().Save();
            };
            shortcutKeyTable.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, shortcutKeyTable)) return;
                MainShotCut.Get().ShortcutKeyTable = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ShortcutKeyTable = key;
                TouchScreenMainShotCut.Get().Save();
            };
            ThirdPartyLogistics.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, ThirdPartyLogistics)) return;
                MainShotCut.Get().ThirdPartyLogistics = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ThirdPartyLogistics = key;
                TouchScreenMainShotCut.Get().Save();
            };
            // The XAML control is named WriteOffInMain, but it writes the WriteOff field of the
            // main singletons. Upload and download carry that field as WriteOffInMain.
            WriteOffInMain.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, WriteOffInMain)) return;
                MainShotCut.Get().WriteOff = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().WriteOff = key;
                TouchScreenMainShotCut.Get().Save();
            };
            ProcessStart.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, ProcessStart)) return;
                MainShotCut.Get().ProcessStart = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ProcessStart = key;
                TouchScreenMainShotCut.Get().Save();
            };
            ConfirmPayOrder.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, ConfirmPayOrder)) return;
                MainShotCut.Get().ConfirmPayOrder = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ConfirmPayOrder = key;
                TouchScreenMainShotCut.Get().Save();
            };
            ExchangePro.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, ExchangePro)) return;
                MainShotCut.Get().ExchangePro = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().ExchangePro = key;
                TouchScreenMainShotCut.Get().Save();
            };
            QuickRefun.KeyBindListener = (originKey, key) =>
            {
                if (CheckMainAlreadyExits(originKey, key, QuickRefun)) return;
                MainShotCut.Get().QuickRefun = key;
                MainShotCut.Get().Save();
                TouchScreenMainShotCut.Get().QuickRefun = key;
                TouchScreenMainShotCut.Get().Save();
            };

            // Payment-screen controls get the same focus handlers as the main group.
            foreach (var mBindKeyControl in mListPayAllBindControl)
            {
                mBindKeyControl.GotFocus += OnGotFocus;
                mBindKeyControl.LostFocus += OnLostFocus;
            }

            // Payment listeners save only to PayShotCut and are checked against the payment group
            // through CheckPayAlreadyExits.
            bkCashPay.KeyBindListener = (originKey, key) =>
            {
                // A true result from the payment-group check leaves PayShotCut unchanged.
                if (CheckPayAlreadyExits(originKey, key, bkCashPay)) return;
                PayShotCut.Get().CashPay = key;
                PayShotCut.Get().Save();
            };
            bkBankCardPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkBankCardPay)) return;
                PayShotCut.Get().BankCardPay = key;
                PayShotCut.Get().Save();
            };
            bkMicroPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkMicroPay)) return;
                PayShotCut.Get().MicroPay = key;
                PayShotCut.Get().Save();
            };
            bkMoreMicroPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkMoreMicroPay)) return;
                PayShotCut.Get().MoreMicroPay = key;
                PayShotCut.Get().Save();
            };
            bkWalletPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkWalletPay)) return;
                PayShotCut.Get().WalletPay = key;
                PayShotCut.Get().Save();
            };
            bkShoppingCardPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkShoppingCardPay)) return;
                PayShotCut.Get().ShoppingCardPay = key;
                PayShotCut.Get().Save();
            };
            bkPaymentCodePay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkPaymentCodePay)) return;
                PayShotCut.Get().PaymentCodePay = key;
                PayShotCut.Get().Save();
            };
            bkCustomPay1.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkCustomPay1)) return;
                PayShotCut.Get().CustomPay1 = key;
                PayShotCut.Get().Save();
            };
            bkCustomPay2.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkCustomPay2)) return;
                PayShotCut.Get().CustomPay2 = key;
                PayShotCut.Get().Save();
            };
            bkMorePay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkMorePay)) return;
                PayShotCut.Get().MorePay = key;
                PayShotCut.Get().Save();
            };
            bkSelectSaleStaff.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkSelectSaleStaff)) return;
                PayShotCut.Get().SelectSaleStaff = key;
                PayShotCut.Get().Save();
            };
            SelectedScales.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, SelectedScales)) return;
                PayShotCut.Get().SelectedScales = key;
                PayShotCut.Get().Save();
            };
            // Saved to PayShotCut.LoginMember, not to the main screen's LoginMember.
            bkLoginMemberT.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkLoginMemberT)) return;
                PayShotCut.Get().LoginMember = key;
                PayShotCut.Get().Save();
            };
            // Saved to PayShotCut.Pay, which upload and download carry as Pay. The main screen's
            // pay key travels as MainPay.
            bcPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bcPay)) return;
                PayShotCut.Get().Pay = key;
                PayShotCut.Get().Save();
            };
            bkHangupOrder.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkHangupOrder)) return;
                PayShotCut.Get().HangupOrder = key;
                PayShotCut.Get().Save();
            };
            bkDiscount.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkDiscount)) return;
                PayShotCut.Get().Discount = key;
                PayShotCut.Get().Save();
            };
            bkErase.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkErase)) return;
                PayShotCut.Get().Erase = key;
                PayShotCut.Get().Save();
            };
            bkCoupon.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkCoupon)) return;
                PayShotCut.Get().Coupon = key;
                PayShotCut.Get().Save();
            };
            MTCoupon.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, MTCoupon)) return;
                PayShotCut.Get().MTCoupon = key;
                PayShotCut.Get().Save();
            };
            DYCoupon.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, DYCoupon)) return;
                PayShotCut.Get().DYCoupon = key;
                PayShotCut.Get().Save();
            };
            WriteOff.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, WriteOff)) return;
                PayShotCut.Get().WriteOff = key;
                PayShotCut.Get().Save();
            };
            bkBargain.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkBargain)) return;
                PayShotCut.Get().Bargain = key;
                PayShotCut.Get().Save();
            };
            // The control, the PayShotCut field and the ShortCutConfig field all use the name
            // bkFriendPirce.
            bkFriendPirce.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkFriendPirce)) return;
                PayShotCut.Get().bkFriendPirce = key;
                PayShotCut.Get().Save();
            };
            bkQZMemberPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkQZMemberPay)) return;
                PayShotCut.Get().bkQZMemberPay = key;
                PayShotCut.Get().Save();
            };
            bkQZSwipCardPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkQZSwipCardPay)) return;
                PayShotCut.Get().bkQZSwipCardPay = key;
                PayShotCut.Get().Save();
            };
            bkMemberSaveChangPrice.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkMemberSaveChangPrice)) return;
                PayShotCut.Get().SaveChangePrice = key;
                PayShotCut.Get().Save();
            };
            bkPrintReceipt.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkPrintReceipt)) return;
                PayShotCut.Get().bkPrintReceipt = key;
                PayShotCut.Get().Save();
            };
            bkAddVipPay.KeyBindListener = (originKey, key) =>
            {
                if (CheckPayAlreadyExits(originKey, key, bkAddVipPay)) return;
                PayShotCut.Get().bkAddVipPay = key;
                PayShotCut.Get().Save();
            };

            // The grade is saved on every text change while nowGrade is set, whether it was picked
            // by mouse or by Return.
            tvMemberGrade.TextChanged += (sender, args) =>
            {
                // 更新选中等级
                if (nowGrade == null) return;
                // Saves the picked grade to PayShotCut. This runs for every text change while
                // nowGrade is non-null, so a pick is stored as soon as its name is shown.
                PayShotCut.Get().SetFriendPirceGiade = nowGrade;
                PayShotCut.Get().Save();
                // Marks the routed text-change event handled after the save.
                args.Handled = true;
            };

            // Handover controls get the same focus handlers as the other two groups.
            foreach (var mBindKeyControl in mListHandAllBindControl)
            {
                mBindKeyControl.GotFocus += OnGotFocus;
                mBindKeyControl.LostFocus += OnLostFocus;
            }

            // Handover listeners check against the handover group and save only to
            // HandOverShotCut.
            bkExit.KeyBindListener = (originKey, key) =>
            {
                if (CheckHandAlreadyExits(originKey, key, bkExit)) return;
                HandOverShotCut.Get().Exit = key;
                HandOverShotCut.Get().Save();
            };
            bkLogout.KeyBindListener = (originKey, key) =>
            {
                if (CheckHandAlreadyExits(originKey, key, bkLogout)) return;
                HandOverShotCut.Get().Logout = key;
                HandOverShotCut.Get().Save();
            };
            bkShowHandoverHistory.KeyBindListener = (originKey, key) =>
            {
                if (CheckHandAlreadyExits(originKey, key, bkShowHandoverHistory)) return;
                HandOverShotCut.Get().ShowHistory = key;
                HandOverShotCut.Get().Save();
            };
            bkShowCalc.KeyBindListener = (originKey, key) =>
            {
                if (CheckHandAlreadyExits(originKey, key, bkShowCalc)) return;
                HandOverShotCut.Get().ShowCalc = key;
                HandOverShotCut.Get().Save();
            };
            bkRedactPsw.KeyBindListener = (originKey, key) =>
            {
                if (CheckHandAlreadyExits(originKey, key, bkRedactPsw)) return;
                HandOverShotCut.Get().RedactPsw = key;
                HandOverShotCut.Get().Save();
            };
        }

        /// <summary>
        /// Refuses Return as a shortcut and shows a warning toast. Return is mapped to OnSubmit for
        /// the grade popup in InitView. Every other key goes to the base check.
        /// </summary>
        protected override bool CheckKeyEnable(KeyEventArgs e)
        {
            var key = e.Key;
            switch (key)
            {
                // Returning false here means the base check never runs for Return.
                case Key.Return:
                    Toast.Waring($"不能将{key}作为快捷键");
                    return false;
            }
            // All keys other than Return are judged by the base class's rules.
            return base.CheckKeyEnable(e);
        }
        /// <summary>
        /// Resets all four singletons through their Reset methods, then redraws. Both main
        /// singletons are included, so they stay in step.
        /// </summary>
        protected override void Reset()
        {
            // Each Reset is a static call on its class, while the listeners reach the stored
            // settings through Get().
            MainShotCut.Reset();
            TouchScreenMainShotCut.Reset();
            PayShotCut.Reset();
            HandOverShotCut.Reset();

            // Without this redraw, the controls would keep showing the keys from before the reset.
            RefreshKey();
        }

        /// <summary>
        /// Runs each singleton's ClearReset, including both main singletons, then redraws the
        /// controls from the result.
        /// </summary>
        protected void ClearReset()
        {
            MainShotCut.ClearReset();
            TouchScreenMainShotCut.ClearReset();
            PayShotCut.ClearReset();
            HandOverShotCut.ClearReset();

            // Redraws so the controls show the values left after ClearReset.
            RefreshKey();
        }

        /// <summary>
        /// Builds one ShortCutConfig from the three stored settings and posts it with the shop id
        /// under the key "common". The settings are read by parsing the JSON kept in LocalData, not
        /// from the singletons that the listeners update. A success toast appears only when the
        /// server reports success.
        /// </summary>
        public void Uploading()
        {
            // A flat object that combines the main, payment and handover fields. Field names that
            // exist in more than one group are renamed, such as MainPay and WriteOffInMain.
            var shortCutConfig = new ShortCutConfig();
            // Parses the stored main-screen JSON. TouchScreenMainShotCut is not uploaded, and
            // DownLoad fills it from the main fields.
            var mainHotKeySettingModel = JsonUtils.FromJson<MainShotCut>(LocalData.Get("KEY_BIND_MAIN", ""));
            var payHotKeySettingModel = JsonUtils.FromJson<PayShotCut>(LocalData.Get("KEY_BIND_PAY", ""));
            var handOverHotKeySettingModel = JsonUtils.FromJson<HandOverShotCut>(LocalData.Get("KEY_BIND_HAND_OVER", ""));
            // Handover fields copied into the config: Logout, Exit and ShowHistory.
            shortCutConfig.Logout = handOverHotKeySettingModel.Logout;
            shortCutConfig.Exit = handOverHotKeySettingModel.Exit;
            shortCutConfig.ShowHistory = handOverHotKeySettingModel.ShowHistory;
            shortCutConfig.CashPay = payHotKeySettingModel.CashPay;
            shortCutConfig.BankCardPay = payHotKeySettingModel.BankCardPay;
            shortCutConfig.MicroPay = payHotKeySettingModel.MicroPay;
            shortCutConfig.WalletPay = payHotKeySettingModel.WalletPay;
            shortCutConfig.ShoppingCardPay = payHotKeySettingModel.ShoppingCardPay;
            shortCutConfig.PaymentCodePay = payHotKeySettingModel.PaymentCodePay;
            shortCutConfig.CustomPay1 = payHotKeySettingModel.CustomPay1;
            shortCutConfig.CustomPay2 = payHotKeySettingModel.CustomPay2;
            shortCutConfig.MorePay = payHotKeySettingModel.MorePay;
            shortCutConfig.MoreMicroPay = payHotKeySettingModel.MoreMicroPay;
            shortCutConfig.SelectSaleStaff = payHotKeySettingModel.SelectSaleStaff;
            shortCutConfig.Discount = payHotKeySettingModel.Discount;
            shortCutConfig.Erase = payHotKeySettingModel.Erase;
            shortCutConfig.Coupon = payHotKeySettingModel.Coupon;
            shortCutConfig.DYCoupon = payHotKeySettingModel.DYCoupon;
            shortCutConfig.MTCoupon = payHotKeySettingModel.MTCoupon;
            shortCutConfig.WriteOff = payHotKeySettingModel.WriteOff;
            shortCutConfig.Bargain = payHotKeySettingModel.Bargain;
            shortCutConfig.bkFriendPirce = payHotKeySettingModel.bkFriendPirce;
            shortCutConfig.bkQZMemberPay = payHotKeySettingModel.bkQZMemberPay;
            shortCutConfig.bkQZSwipCardPay = payHotKeySettingModel.bkQZSwipCardPay;
            shortCutConfig.SaveChangePrice = payHotKeySettingModel.SaveChangePrice;
            // The friend-price grade travels with the config, so a download restores the picked
            // grade too.
            shortCutConfig.SetFriendPirceGiade = payHotKeySettingModel.SetFriendPirceGiade;
            shortCutConfig.bkPrintReceipt = payHotKeySettingModel.bkPrintReceipt;
            shortCutConfig.bkAddVipPay = payHotKeySettingModel.bkAddVipPay;
            // The main screen's Pay becomes MainPay. This keeps it apart from the payment screen's
            // Pay in the flat config.
            shortCutConfig.MainPay = mainHotKeySettingModel.Pay;
            shortCutConfig.HangupOrder = mainHotKeySettingModel.HangupOrder;
            shortCutConfig.ModifyNum = mainHotKeySettingModel.ModifyNum;
            shortCutConfig.EditNum = mainHotKeySettingModel.EditNum;
            shortCutConfig.DeletePro = mainHotKeySettingModel.DeletePro;
            shortCutConfig.ClearOrder = mainHotKeySettingModel.ClearOrder;
            shortCutConfig.LoginMember = mainHotKeySettingModel.LoginMember;
            shortCutConfig.UpdateProData = mainHotKeySettingModel.UpdateProData;
            shortCutConfig.PrintLastOrder = mainHotKeySettingModel.PrintLastOrder;
            shortCutConfig.OrderList = mainHotKeySettingModel.OrderList;
            shortCutConfig.Handover = mainHotKeySettingModel.Handover;
            shortCutConfig.SettingCenter = mainHotKeySettingModel.SettingCenter;
            shortCutConfig.OpenCashBox = mainHotKeySettingModel.OpenCashBox;
            shortCutConfig.Refund = mainHotKeySettingModel.Refund;
            shortCutConfig.MemberInfo = mainHotKeySettingModel.MemberInfo;
            shortCutConfig.ShoppingCard = mainHotKeySettingModel.ShoppingCard;
            shortCutConfig.ShortcutKeyTable = mainHotKeySettingModel.ShortcutKeyTable;
            // QueryPrice is carried even though this view has no control for it. DownLoad writes
            // it back into both main singletons.
            shortCutConfig.QueryPrice = mainHotKeySettingModel.QueryPrice;
            shortCutConfig.CheckProPrice = mainHotKeySettingModel.CheckProPrice;
            shortCutConfig.LockScreen = mainHotKeySettingModel.LockScreen;
            shortCutConfig.AddVip = mainHotKeySettingModel.AddVip;
            shortCutConfig.EditProDuct = mainHotKeySettingModel.EditProDuct;
            shortCutConfig.UpgradeVersion = mainHotKeySettingModel.UpgradeVersion;
            shortCutConfig.SetProIsGift = mainHotKeySettingModel.SetProIsGift;
            shortCutConfig.SetStaffPsw = mainHotKeySettingModel.SetStaffPsw;
            shortCutConfig.WriteOffSencondCard = mainHotKeySettingModel.WriteOffSencondCard;
            shortCutConfig.BuySencondCard = mainHotKeySettingModel.BuySencondCard;
            shortCutConfig.ThirdPartyLogistics = mainHotKeySettingModel.ThirdPartyLogistics;
            // The main-screen WriteOff is sent as WriteOffInMain, while the payment WriteOff above
            // keeps the name WriteOff.
            shortCutConfig.WriteOffInMain = mainHotKeySettingModel.WriteOff;
            shortCutConfig.ProcessStart = mainHotKeySettingModel.ProcessStart;
            shortCutConfig.ConfirmPayOrder = mainHotKeySettingModel.ConfirmPayOrder;
            shortCutConfig.ExchangePro = mainHotKeySettingModel.ExchangePro;
            shortCutConfig.QuickRefun = mainHotKeySettingModel.QuickRefun;
            // The whole config is serialized to one JSON string and sent as the data parameter.
            var json = JsonUtils.ToJson(shortCutConfig);
            // The shop id is the server-side key, so DownLoad reads the config saved for the same
            // shop.
            var shopId = ShopConfigUtils.Get().GetShop().id;
            var paramsMap = new Map<string, string>();
            paramsMap.Put("shop_id", shopId);
            paramsMap.Put("key", "common");
            paramsMap.Put("data", json);
            // A synchronous post; the click handler waits here until the server answers.
            var success = HttpRequester.PostSync<LorsaliaResult<string>>(ApiClient.UPLOADCONFIG, paramsMap);
            // Only a succeeded result shows a toast.
            if (success.IsSucceed())
            {
                Toast.Success("上传成功");
            }
        }

        /// <summary>
        /// Fetches the config stored for this shop under "common" and writes it into all four
        /// singletons, saving each, then redraws. A failed request or an empty value shows a
        /// warning and changes nothing.
        /// </summary>
        public void DownLoad()
        {
            var shopId = ShopConfigUtils.Get().GetShop().id;
            var paramsMap = new Map<string, string>();
            paramsMap.Put("shop_id", shopId);
            paramsMap.Put("key", "common");
            // A synchronous post, like the upload.
            var success = HttpRequester.PostSync<LorsaliaResult<string>>(ApiClient.LOADCONFIG, paramsMap);
            // On failure the method returns before any setting is touched.
            if (!success.IsSucceed())
            {
                Toast.Waring("下载失败，请重试");
                return;
            }
            // The server returns the whole config as one JSON string.
            var value = success.data;
            // An empty value means this shop has uploaded no config yet. A warning is shown and
            // the current keys stay as they are.
            if (value.IsEmpty())
            {
                Toast.Waring("当前暂无收银机上传配置");
                return;
            }
            // Parses the JSON back into the flat config that Uploading built.
            var cutConfig = JsonUtils.FromJson<ShortCutConfig>(value);
            // The renamed config fields map back to their singletons here: MainPay to Pay, and
            // WriteOffInMain to WriteOff.
            var mainShotCut = MainShotCut.Get();
            // MainPay holds the main screen's pay key. The payment screen's Pay is not among the
            // fields this method assigns.
            mainShotCut.Pay = cutConfig.MainPay;
            mainShotCut.HangupOrder = cutConfig.HangupOrder;
            mainShotCut.ModifyNum = cutConfig.ModifyNum;
            mainShotCut.EditNum = cutConfig.EditNum;
            mainShotCut.DeletePro = cutConfig.DeletePro;
            mainShotCut.ClearOrder = cutConfig.ClearOrder;
            mainShotCut.LoginMember = cutConfig.LoginMember;
            mainShotCut.UpdateProData = cutConfig.UpdateProData;
            mainShotCut.PrintLastOrder = cutConfig.PrintLastOrder;
            mainShotCut.OrderList = cutConfig.OrderList;
            mainShotCut.Handover = cutConfig.Handover;
            mainShotCut.SettingCenter = cutConfig.SettingCenter;
            mainShotCut.OpenCashBox = cutConfig.OpenCashBox;
            mainShotCut.Refund = cutConfig.Refund;
            mainShotCut.MemberInfo = cutConfig.MemberInfo;
            mainShotCut.ShoppingCard = cutConfig.ShoppingCard;
            mainShotCut.ShortcutKeyTable = cutConfig.ShortcutKeyTable;
            mainShotCut.QueryPrice = cutConfig.QueryPrice;
            mainShotCut.CheckProPrice = cutConfig.CheckProPrice;
            mainShotCut.LockScreen = cutConfig.LockScreen;
            mainShotCut.AddVip = cutConfig.AddVip;
            mainShotCut.EditProDuct = cutConfig.EditProDuct;
            mainShotCut.UpgradeVersion = cutConfig.UpgradeVersion;
            mainShotCut.SetProIsGift = cutConfig.SetProIsGift;
            mainShotCut.SetStaffPsw = cutConfig.SetStaffPsw;
            mainShotCut.WriteOffSencondCard = cutConfig.WriteOffSencondCard;
            mainShotCut.BuySencondCard = cutConfig.BuySencondCard;
            mainShotCut.ThirdPartyLogistics = cutConfig.ThirdPartyLogistics;
            // WriteOffInMain goes back into the main singleton's WriteOff, undoing the renaming
            // done by Uploading.
            mainShotCut.WriteOff = cutConfig.WriteOffInMain;
            mainShotCut.ProcessStart = cutConfig.ProcessStart;
            mainShotCut.ConfirmPayOrder = cutConfig.ConfirmPayOrder;
            mainShotCut.ExchangePro = cutConfig.ExchangePro;
            mainShotCut.QuickRefun = cutConfig.QuickRefun;
            // The main singleton is saved before the touch-screen copy is filled.
            mainShotCut.Save();

            // The touch-screen singleton receives the same main-screen values as MainShotCut. This
            // matches what the main-screen listeners do on each single change.
            var touchScreenMainShotCut = TouchScreenMainShotCut.Get();
            // As for MainShotCut, the main screen's pay key comes from MainPay.
            touchScreenMainShotCut.Pay = cutConfig.MainPay;
            touchScreenMainShotCut.HangupOrder = cutConfig.HangupOrder;
            touchScreenMainShotCut.ModifyNum = cutConfig.ModifyNum;
            touchScreenMainShotCut.EditNum = cutConfig.EditNum;
            touchScreenMainShotCut.DeletePro = cutConfig.DeletePro;
            touchScreenMainShotCut.ClearOrder = cutConfig.ClearOrder;
            touchScreenMainShotCut.LoginMember = cutConfig.LoginMember;
            touchScreenMainShotCut.UpdateProData = cutConfig.UpdateProData;
            touchScreenMainShotCut.PrintLastOrder = cutConfig.PrintLastOrder;
            touchScreenMainShotCut.OrderList = cutConfig.OrderList;
            touchScreenMainShotCut.Handover = cutConfig.Handover;
            touchScreenMainShotCut.SettingCenter = cutConfig.SettingCenter;
            touchScreenMainShotCut.OpenCashBox = cutConfig.OpenCashBox;
            touchScreenMainShotCut.Refund = cutConfig.Refund;
            touchScreenMainShotCut.MemberInfo = cutConfig.MemberInfo;
            touchScreenMainShotCut.ShoppingCard = cutConfig.ShoppingCard;
            touchScreenMainShotCut.ShortcutKeyTable = cutConfig.ShortcutKeyTable;
            touchScreenMainShotCut.QueryPrice = cutConfig.QueryPrice;
            touchScreenMainShotCut.CheckProPrice = cutConfig.CheckProPrice;
            touchScreenMainShotCut.LockScreen = cutConfig.LockScreen;
            touchScreenMainShotCut.AddVip = cutConfig.AddVip;
            touchScreenMainShotCut.UpgradeVersion = cutConfig.UpgradeVersion;
            touchScreenMainShotCut.SetProIsGift = cutConfig.SetProIsGift;
            touchScreenMainShotCut.SetStaffPsw = cutConfig.SetStaffPsw;
            touchScreenMainShotCut.WriteOffSencondCard = cutConfig.WriteOffSencondCard;
            touchScreenMainShotCut.BuySencondCard = cutConfig.BuySencondCard;
            touchScreenMainShotCut.ThirdPartyLogistics = cutConfig.ThirdPartyLogistics;
            // The touch-screen copy assigns EditProDuct later in its sequence than MainShotCut
            // does, but the same field gets the same value.
            touchScreenMainShotCut.EditProDuct = cutConfig.EditProDuct;
            touchScreenMainShotCut.WriteOff = cutConfig.WriteOffInMain;
            touchScreenMainShotCut.ProcessStart = cutConfig.ProcessStart;
            touchScreenMainShotCut.ConfirmPayOrder = cutConfig.ConfirmPayOrder;
            touchScreenMainShotCut.ExchangePro = cutConfig.ExchangePro;
            touchScreenMainShotCut.QuickRefun = cutConfig.QuickRefun;
            touchScreenMainShotCut.Save();

            // Payment fields are copied back by their own names, including the payment screen's
            // WriteOff.
            var payShotCut = PayShotCut.Get();
            payShotCut.CashPay = cutConfig.CashPay;
            payShotCut.BankCardPay = cutConfig.BankCardPay;
            payShotCut.MicroPay = cutConfig.MicroPay;
            payShotCut.WalletPay = cutConfig.WalletPay;
            payShotCut.PaymentCodePay = cutConfig.PaymentCodePay;
            payShotCut.ShoppingCardPay = cutConfig.ShoppingCardPay;
            payShotCut.CustomPay1 = cutConfig.CustomPay1;
            payShotCut.CustomPay2 = cutConfig.CustomPay2;
            payShotCut.MorePay = cutConfig.MorePay;
            payShotCut.MoreMicroPay = cutConfig.MoreMicroPay;
            payShotCut.SelectSaleStaff = cutConfig.SelectSaleStaff;
            payShotCut.Discount = cutConfig.Discount;
            payShotCut.Erase = cutConfig.Erase;
            payShotCut.Coupon = cutConfig.Coupon;
            payShotCut.MTCoupon = cutConfig.MTCoupon;
            payShotCut.DYCoupon = cutConfig.DYCoupon;
            payShotCut.WriteOff = cutConfig.WriteOff;
            payShotCut.Bargain = cutConfig.Bargain;
            payShotCut.bkFriendPirce = cutConfig.bkFriendPirce;
            payShotCut.bkQZMemberPay = cutConfig.bkQZMemberPay;
            payShotCut.bkQZSwipCardPay = cutConfig.bkQZSwipCardPay;
            payShotCut.SaveChangePrice = cutConfig.SaveChangePrice;
            // Restores the stored friend-price grade. RefreshKey below shows its vip_name with
            // nowGrade cleared, so showing it does not save it again.
            payShotCut.SetFriendPirceGiade = cutConfig.SetFriendPirceGiade;
            payShotCut.bkPrintReceipt = cutConfig.bkPrintReceipt;
            payShotCut.bkAddVipPay = cutConfig.bkAddVipPay;
            payShotCut.Save();

            // The handover fields assigned here are Logout, Exit and ShowHistory.
            var handOverShotCut = HandOverShotCut.Get();
            handOverShotCut.Logout = cutConfig.Logout;
            handOverShotCut.Exit = cutConfig.Exit;
            handOverShotCut.ShowHistory = cutConfig.ShowHistory;
            handOverShotCut.Save();
            // All four singletons are saved before this call, so the redraw shows the downloaded
            // keys and grade.
            RefreshKey();
            // The success toast comes only after every singleton has been saved and the controls
            // redrawn.
            Toast.Success("下载成功");
        }
    }
}
