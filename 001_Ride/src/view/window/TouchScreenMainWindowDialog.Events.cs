/*
 * Handles the cashier window's runtime events. Product lookups by scanned or typed code feed
 * either the cart or the product grid. Member login and logout refresh the member bar and totals.
 * WebSocket push messages update stock, reload product versions, accept incoming orders or force a
 * logout. Keypad, touch and mouse input act on the search box and the cart. mOrder and mOrderMng
 * hold the current order, mOrderPros mirrors it for lvOrderPro, crlSearch buffers typed input, and
 * mTaskLoadProList is the product-load task, which is cancelled before a new one starts. Async
 * callbacks check isClosed before touching the UI, and OnClosed stops timers, tasks, sockets and
 * scale listeners before calling the base.
 */
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.shop;
using Ride.module.setting;
using Ride.module.runnable.task.result;
using Ride.module.order.@event;
using Ride.module.other;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.net.websocket;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using Ride.hardware.scale;
using HandyControl.Controls;
using Ride.view.dialog.InputDialog;
using Ride.net;
using Ride.net.Result;
using Ride.module.hotkey;
using Ride.@global;
using MediaColor = System.Windows.Media.Color;
using Size = System.Windows.Size;
using MenuItem = System.Windows.Controls.MenuItem;
using Ride.hardware.scale.aiscale;
using Ride.hardware.printer.util;

namespace Ride.view.window
{
    /// <summary>
    /// TouchScreenMainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TouchScreenMainWindowDialog : BaseWindow, WebSocketWatcher, ScaleWeighListener, KeyboardEventListener
    {
        /// <summary>
        /// Handles an exact lookup for code no. With a single hit, a weighed ("散称") product with a
        /// 7-character code goes straight to Add2ShoppingCart. A weighed product with no num goes
        /// through the quantity editor when allowed. Every other single hit goes through
        /// AddProduct. Several hits are shown in the grid by DropDownPro. A failed lookup queues a
        /// voice announcement and a hint, then shows a dialog or offers quick product creation.
        /// </summary>
        private void AccurateQueryPro(TaskResult<FindProTaskResult> res, string no)
        {
            if (res.IsSucceed)
            {
                List<Product> pros = res.Data.ProList;
                if (pros.Count == 1)
                {
                    Product pro = pros[0];
                    if (pro.type.Equals("散称"))
                    {
                        // Length 7 is tested before num, so a 7-character code adds the product
                        // even when num is empty; a 13-character code with an empty num reaches
                        // the editor branch instead.
                        if (no.Length.Equals(7))
                        {
                            Add2ShoppingCart(pro);
                        }
                        else if (string.IsNullOrEmpty(pro.num))
                        {
                            // With IsAllowNoNumAdd off, a weighed item with no quantity is refused
                            // twice over: once in the status hint line and once in a blocking
                            // dialog.
                            if (GlobalSetting.Get().CommonSetting.IsAllowNoNumAdd)
                            {
                                ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, new OrderPro(pro));
                                dialog.SetUnused();
                                // The dialog result is written into the shared Product while it is
                                // added, then the earlier pro.num is put back.
                                dialog.SetListener((p) =>
                                {
                                    string oldNum = pro.num;
                                    pro.num = p.UINum;
                                    Add2ShoppingCart(pro);
                                    pro.num = oldNum;
                                });
                                dialog.ShowDialog();
                            }
                            else
                            {
                                ShowHintMessage("散称商品重量获取失败，请重新扫描");
                                HintDialog("散称商品重量获取失败，请重新扫描", true);
                            }
                        }
                        else
                        {
                            AddProduct(pro);
                        }
                    }
                    else
                    {
                        AddProduct(pro);
                    }
                }
                else
                {
                    DropDownPro(res, no);
                }
            }
            else
            {
                // The voice task is queued before any dialog opens, so the announcement is
                // requested even when a modal dialog follows.
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"), "DEF_QUEUE_TAG", 50);
                ShowHintMessage("无此商品，请注意销售信息");
                // Quick creation is offered only online, only when the order is not a refund, and
                // only when the shop config enables it; every other case shows the barcode in a
                // hint dialog.
                if (Global.sOfflineMode)
                {
                    HintDialog("未找到商品，请检查条码是否正确：" + no, true);
                }
                else
                {
                    if (IsRefundOrder())
                    {
                        HintDialog("未找到商品，请检查条码是否正确：" + no, true);
                    }
                    else if (ShopConfigUtils.Get().GetEnableQuickCreatePro())
                    {
                        new QuickCreatProductDialog(this, no).ShowDialog();
                    }
                    else
                    {
                        HintDialog("未找到商品，请检查条码是否正确：" + no, true);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a fuzzy lookup for code no. A single hit is added without a choice when one of
        /// four tests passes: it is weighed and the code has 13 or more characters; the code has
        /// exactly 7 characters; the barcode equals the code; or the code equals the barcode's last
        /// six characters. Anything else, including several hits, goes to the product grid through
        /// DropDownPro. The failure path matches AccurateQueryPro.
        /// </summary>
        private void DimQueryPro(TaskResult<FindProTaskResult> res, string no)
        {
            if (res.IsSucceed)
            {
                List<Product> pros = res.Data.ProList;
                if (pros.Count == 1)
                {
                    Product pro = pros[0];
                    string barcode = pro.bar_code;
                    // For example, a weighed product scanned as a 13-character code passes the
                    // first test even when that code differs from bar_code.
                    if ((pro.type.Equals("散称") && no.Length >= 13) || no.Length.Equals(7))
                    {
                        Add2ShoppingCart(pro);
                    }
                    else if (barcode.Equals(no))
                    {
                        Add2ShoppingCart(pro);
                    }
                    else if (barcode.Length > 6 && barcode.Substring(barcode.Length - 6).Equals(no))
                    {
                        Add2ShoppingCart(pro);
                    }
                    else
                    {
                        DropDownPro(res, no);
                    }
                }
                else
                {
                    DropDownPro(res, no);
                }
            }
            else
            {
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"), "DEF_QUEUE_TAG", 50);
                ShowHintMessage("无此商品，请注意销售信息");
                if (Global.sOfflineMode)
                {
                    HintDialog("未找到商品，请检查条码是否正确：" + no, true);
                }
                else
                {
                    if (IsRefundOrder())
                    {
                        HintDialog("未找到商品，请检查条码是否正确：" + no, true);
                    }
                    else if (ShopConfigUtils.Get().GetEnableQuickCreatePro())
                    {
                        new QuickCreatProductDialog(this, no).ShowDialog();
                    }
                    else
                    {
                        HintDialog("未找到商品，请检查条码是否正确：" + no, true);
                    }
                }
            }
        }

        /// <summary>
        /// Shows matches on the first page of the product grid, capped at one screen of HNumber ×
        /// WNumber cells. For example, with 4 × 5 cells and 35 hits, only the first 20 are shown.
        /// With no hits it announces the miss; here quick creation depends only on offline mode and
        /// the shop setting.
        /// </summary>
        public void DropDownPro(TaskResult<FindProTaskResult> res, string code)
        {
            List<Product> pros = res.Data.ProList;
            if (pros.Count > 0)
            {
                // GetRange returns a new list, so res.Data.ProList itself keeps all of its items.
                if (pros.Count > HNumber * WNumber) pros = pros.GetRange(0, HNumber * WNumber);
                SetProFirstPaging(pros);
            }
            else
            {
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"), "DEF_QUEUE_TAG", 50);
                ShowHintMessage("无此商品，请注意销售信息");
                if (Global.sOfflineMode)
                {
                    HintDialog("未找到商品，请检查条码是否正确：" + code, true);
                }
                else
                {
                    if (ShopConfigUtils.Get().GetEnableQuickCreatePro())
                    {
                        new QuickCreatProductDialog(this, code).ShowDialog();
                    }
                    else
                    {
                        HintDialog("未找到商品，请检查条码是否正确：" + code, true);
                    }
                }
            }
        }

        /// <summary>
        /// Scrolls a list box to the item at index and does nothing on bad input. A null list box,
        /// an index at or past Items.Count, or a negative index such as -1 (SelectedIndex with
        /// nothing selected) returns without scrolling. It is static, so any list box can use it.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (!(listBox?.Items != null && listBox.Items.Count > index) || index < 0) return;
            listBox.ScrollIntoView(listBox.Items[index]);
        }

        /// <summary>
        /// 称传感器清零
        /// </summary>
        private void Zero()
        {
            // With no scale manager, the null-conditional skips the call and nothing happens.
            ScaleManager.Get()?.Zero();
        }

        /// <summary>
        /// 去皮
        /// </summary>
        public void RemoveThePeel()
        {
            ScaleManager.Get()?.RemoveThePeel();
        }

        public void OnOpen()
        {
        }

        /// <summary>
        /// Only a logged-in member is logged out. The totals, member bar and cart are then all
        /// redrawn from the changed order.
        /// </summary>
        private void OnClickLoginOutMember()
        {
            if (!mOrder.isLogined()) return;
            mOrder.LogoutMenber();
            RefreshUi();
            MemberLoginRefreshUI();
            RefreshShoppingCart();
        }

        /// <summary>
        /// Toggles the member state: a tap while a member is logged in logs them out. Otherwise
        /// PayBsProxy.LoginMember collects a member, and the callback checks the daily login limit
        /// before attaching them to the order.
        /// </summary>
        public void OnClickMemberContainer()
        {
            if (mOrder.isLogined())
            {
                OnClickLoginOutMember();
            }
            else
            {
                PayBsProxy.LoginMember(this, member =>
                {
                    // An empty max-times setting means logins are not limited. Otherwise the limit
                    // is parsed as a number and compared with the member's login count for the
                    // day. Over the limit, login needs the override password if one is configured;
                    // with no password it is refused.
                    string maxTime = ShopConfigUtils.Get().GetMaxMemberLoginTimes();
                    if (maxTime.NotEmpty())
                    {
                        // Worked limit: with maxTime "3", a member with 2 logins today gets in
                        // because 3 > 2. With 3 logins the test fails and the password path
                        // applies.
                        if (DecimalUtils.Trim(maxTime) > member.getLoginTimes())//次数未超过限制时
                        {
                            // Every successful login path runs the same steps in the same order:
                            // attach the member, show the hint, then RefreshUi,
                            // RefreshShoppingCart and MemberLoginRefreshUI.
                            mOrder.loginMember(member, false);
                            ShowHintMessage("会员: " + member.vip_no + " 已登录");
                            RefreshUi();
                            RefreshShoppingCart();
                            MemberLoginRefreshUI();
                        }
                        else
                        {
                            string psw = ShopConfigUtils.Get().GetOverMemberLoginTimesPsw();
                            if (psw.NotEmpty())
                            {
                                new MemberOverLoginTimesPswDialog(() =>
                                {
                                    mOrder.loginMember(member, false);
                                    ShowHintMessage("会员: " + member.vip_no + " 已登录");
                                    RefreshUi();
                                    RefreshShoppingCart();
                                    MemberLoginRefreshUI();
                                }, this).ShowDialog();
                            }
                            else AlertDialog("超出会员当天登录限制最高次数", null, null, "确定", "取消", "");
                        }
                    }
                    else//不限制会员当天登录次数
                    {
                        mOrder.loginMember(member, false);
                        ShowHintMessage("会员: " + member.vip_no + " 已登录");
                        RefreshUi();
                        RefreshShoppingCart();
                        MemberLoginRefreshUI();
                    }
                });
            }
        }

        /// <summary>
        /// Rebuilds the cart list from mOrderMng.GetPros() and tries to keep the user's place.
        /// Clearing the bound collection drops the ListBox selection, so the old index is read
        /// first and written back after the refill.
        /// </summary>
        private void RefreshShoppingCart()
        {
            int selectedIndex = lvOrderPro.SelectedIndex;
            mOrderPros.Clear();
            List<OrderPro> orderProList = mOrderMng.GetPros();
            foreach (OrderPro pro in orderProList)
            {
                mOrderPros.Add(pro);
            }
            // An empty cart has nothing to select, so the restore and scroll are skipped.
            if (!lvOrderPro.HasItems) return;
            lvOrderPro.SelectedIndex = selectedIndex;
            // If the cart shrank below the old index, OnAutoScrollToCurrentItem's range check
            // stops the scroll.
            OnAutoScrollToCurrentItem(lvOrderPro, selectedIndex);
        }

        /// <summary>
        /// Fills the totals bar. With no order, every field shows zero. Otherwise it shows the real
        /// price, the order count, the discount formatted by DecimalUtils.Format, and a summary
        /// whose line count is pro_list.Count and whose item count is getOrderCount().
        /// </summary>
        public void TotailRefreshUi()
        {
            if (mOrder == null)
            {
                tbOrderTotailPrice.Text = "￥0.00元";
                tbMkCount.Text = "0";
                tbMkDiscountPrice.Text = "0.00元";
                tbProInfo.Text = "共0行 0件";
            }
            else
            {
                float realPrice = mOrder.getRealPrice();
                tbOrderTotailPrice.Text = string.Format("{0}元", realPrice);
                tbMkCount.Text = mOrder.getOrderCount().ToString();
                float discountPrice = mOrder.getDiscountsPrice();
                tbMkDiscountPrice.Text = DecimalUtils.Format(discountPrice) + "元";
                tbProInfo.Text = string.Format("共{0}行 {1}件", mOrder.pro_list.Count, mOrder.getOrderCount().ToString());
            }
        }

        /// <summary>
        /// Builds the member bar text as "phone|name|余额:wallet", with parts of the phone and name
        /// masked, or "登录会员" when nobody is logged in.
        /// </summary>
        private void MemberLoginRefreshUI()
        {
            bool logined = mOrder.isLogined();
            string memberInfo = "登录会员";
            if (logined)
            {
                memberInfo = mOrder.member.tel;
                // Phone masking keeps the first three and the four characters from index 7, e.g.
                // "13812345678" becomes "138****5678". A phone shorter than 11 characters is shown
                // as is.
                if (memberInfo.Length >= 11)
                    memberInfo = memberInfo.Substring(0, 3) + "****" + memberInfo.Substring(7, 4);
                memberInfo += "|";
                int nameLength = mOrder.member.name.Length;
                // Name masking: an empty name adds nothing and one or two characters are shown
                // whole. Longer names keep the first and last character with one star per middle
                // character, e.g. three characters give "A*C" and four give "A**D".
                switch (nameLength)
                {
                    case 0: break;
                    case 1:
                    case 2: memberInfo += mOrder.member.name.Substring(0, nameLength); break;
                    default:
                        memberInfo += mOrder.member.name.First().ToString();
                        for (int index = 0; index < nameLength - 2; index++)
                        {
                            memberInfo += "*";
                        }
                        memberInfo += mOrder.member.name.Last().ToString();
                        break;
                }

                string wallet1 = "", wallet2 = "", wallet3 = mOrder.member.getPresentWallet().Format(), wallet4 = "";
                // Offline, every wallet value is shown as "*", so the text ends with "余额:*".
                if (Global.sOfflineMode)
                {
                    wallet1 = "*";
                    wallet2 = "*";
                    wallet3 = "*";
                    wallet4 = "*";
                }
                else
                {
                    string s1 = mOrder.member.cash_balance ?? "";
                    wallet1 = s1.Equals("*") ? "*" : s1;
                    // Online, a null wallet becomes an empty string, so the text ends with "余额:".
                    wallet2 = mOrder.member.wallet ?? "";
                    wallet3 = wallet1.Equals("*") ? "*" : wallet3;
                    wallet4 = mOrder.member.bonus.Format();
                }

                memberInfo += "|余额:" + wallet2;
            }
            tvMemberInfo.Text = memberInfo ?? "";
        }



        /// <summary>
        /// Ends the session after a remote-login push. The message uses the pushed title, or a
        /// default when the title is null, plus a fixed suffix. It then shows a dialog, disables
        /// the window and restarts the app.
        /// </summary>
        private void ForceLogout()
        {
            string message = forceLogoutMsg ?? "员工异地登录";
            message += "，当前账号即将登出";
            // The flag is cleared before the dialog opens, so that OnActivated, which checks it,
            // does not start the logout again.
            forceLogoutFlag = false;
            LogHelper.Info("设备异地登录，当前账号登出");
            HintDialog(message, true);
            // Disabling the window blocks further cashier input while App.Restart runs.
            IsEnabled = false;
            App.Restart();
        }

        /// <summary>
        /// Does nothing offline. Otherwise it releases any earlier version-query task and starts a
        /// new one, passing active through; push messages call it with true. On success it updates
        /// the version label from LocalData key PRO_VER_ID_TEMP. In product-selection mode it also
        /// redraws the first grid page for the current category mCateId.
        /// </summary>
        public void QueryProAndPromotionVer(bool active = false)
        {
            if (Global.sOfflineMode) return;
            mQueryAndReportVerIdTask?.Release();
            mQueryAndReportVerIdTask = new QueryAndReportVerIdTask(active);
            mQueryAndReportVerIdTask.SetDoneAction((result) =>
            {
                // The done action can arrive after the window has closed, so it returns before
                // touching any control.
                if (isClosed) return;
                if (!result.IsSucceed) return;
                tpTopInfo.tvProVerId.Text = "商品库版本：" + LocalData.Get("PRO_VER_ID_TEMP", "");
                if (NewModel.Equals("商品选择")) SetProFirstPaging(GetProListByCateId(mCateId));
            });
            mQueryAndReportVerIdTask.ExecAsync();
        }

        /// <summary>
        /// Handles one WebSocket message. The envelope is parsed first, then its msg field is
        /// parsed again as PushData; if either step yields null, the message is ignored. The push
        /// field picks the action, and values not listed in the switch are ignored. Stock changes
        /// run as queued tasks, and UI changes go through RunOnUiThread.
        /// </summary>
        public void OnMessage(string msg)
        {
            WebSocketDataModel wsModel = JsonUtils.FromJson<WebSocketDataModel>(msg);
            if (wsModel?.msg == null) return;
            PushData pushData = JsonUtils.FromJson<PushData>(wsModel.msg.ToString(), true);
            if (pushData == null) return;
            switch (wsModel.push)
            {
                // Sale stock pushes carry the list in pushData.stock with the value in info.stock.
                // Sync pushes use prolist and stock_num. In both cases, products not in ProPool
                // are skipped, and the rest get stock_sum formatted by Format3 and are written
                // back with Put.
                case "saleStockNotify":
                    {
                        TaskManager.Get().Add2Stack(new SimpleTask(() =>
                        {
                            ProPool proPool = ProPool.Get();
                            foreach (ProInfo info in pushData.stock)
                            {
                                Product pro = proPool.GetProByProId(info.proid);
                                if (pro == null)
                                {
                                    continue;
                                }
                                pro.stock_sum = info.stock.Format3();
                                proPool.Put(pro);
                            }
                        }), "DEF_QUEUE_TAG", 50);
                    }
                    break;
                case "synchroStockNotify":
                    {
                        TaskManager.Get().Add2Stack(new SimpleTask(() =>
                        {
                            ProPool proPool = ProPool.Get();
                            foreach (ProInfo info in pushData.prolist)
                            {
                                Product pro = proPool.GetProByProId(info.proid);
                                if (pro == null)
                                {
                                    continue;
                                }
                                pro.stock_sum = info.stock_num.Format3();
                                proPool.Put(pro);
                            }
                        }), "DEF_QUEUE_TAG", 50);
                    }
                    break;
                // Product edits, promotions and multi-barcode changes all trigger the same active
                // version query rather than editing products in place.
                case "proEditNotify":
                case "promotionActivity":
                case "proMultiBarCodeNotify":
                    QueryProAndPromotionVer(true);
                    break;
                case "FetchOpLog":
                    OpDetailUtils.Get().AddCommitTask(pushData.date);
                    break;
                // The message is stored with the flag. If the window is active now, it logs out at
                // once; otherwise OnActivated performs the logout the next time the window is
                // activated.
                case "ForceUserLogout":
                    {
                        forceLogoutFlag = true;
                        forceLogoutMsg = pushData.title;
                        RunOnUiThread(() =>
                        {
                            if (IsActive) ForceLogout();
                        });
                    }
                    break;
                // Takeaway pushes pass a channel tag ("ws", "mt" or "elm") along with the order
                // type; mall and dinner pushes pass only the type. Every one of these cases
                // reveals gThirdPartyLogistics.
                case "delivery":
                    WaitDealOrderUtils.AutoAcceptOrder("外送订单", "ws");
                    RunOnUiThread(() => gThirdPartyLogistics.Visibility = Visibility.Visible);
                    break;
                case "delivery_mt":
                    WaitDealOrderUtils.AutoAcceptOrder("外送订单", "mt");
                    RunOnUiThread(() => gThirdPartyLogistics.Visibility = Visibility.Visible);
                    break;
                case "delivery_elm":
                    WaitDealOrderUtils.AutoAcceptOrder("外送订单", "elm");
                    RunOnUiThread(() => gThirdPartyLogistics.Visibility = Visibility.Visible);
                    break;
                case "delivery_mall":
                    WaitDealOrderUtils.AutoAcceptOrder("线上商城订单");
                    RunOnUiThread(() => gThirdPartyLogistics.Visibility = Visibility.Visible);
                    break;
                case "dinner":
                    WaitDealOrderUtils.AutoAcceptOrder("店内订单");
                    RunOnUiThread(() => gThirdPartyLogistics.Visibility = Visibility.Visible);
                    break;
            }
        }

        /// <summary>
        /// Types keypad input into the search box. It marks the search as a mnemonic-code search,
        /// which stays true once set. It then appends, scrolls, and moves the caret to the end so
        /// the next key lands after this one.
        /// </summary>
        private void Append(string input)
        {
            if (!_isSearchMnemonicCode) _isSearchMnemonicCode = true;
            crlSearch.AppendText(input);
            crlSearch.ScrollToEnd();
            crlSearch.SelectionStart = crlSearch.Text.Length;
        }

        /// <summary>
        /// The on-screen keypad (crlKeyboard) types into the search box, like the full keyboard.
        /// </summary>
        public void OnClickNum(string num)
        {
            Append(num);
        }

        public void OnClickDot()
        {
            Append(".");
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        /// <summary>
        /// The function key is labelled "清空" in InitView.
        /// </summary>
        public void OnClickFunctionButton()
        {
            crlSearch.Clear();
        }

        /// <summary>
        /// Same as Enter in the search box.
        /// </summary>
        public void OnClickConfirm()
        {
            OnEnter();
        }

        /// <summary>
        /// A pending forced logout takes priority over everything else. Otherwise activation
        /// refreshes state in a fixed order: close the AI recognition dialog, re-attach Growl,
        /// RefreshUi, practice overlay, order-type colours, scale watcher, fuzzy-query flag,
        /// shortcuts. Any exception is logged, so activation never throws.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (forceLogoutFlag)
            {
                ForceLogout();
            }
            else
            {
                try
                {
                    // The return is inside the try, so a closed window skips the whole refresh.
                    if (isClosed) return;
                    mAIRecognitionDialog?.Close();
                    // Growl notifications are re-parented to this window's GrowlPanel on each
                    // activation, so they show here after another window had them.
                    Growl.SetGrowlParent(GrowlPanel, true);
                    RefreshUi();
                    if (GlobalSetting.Get().CommonSetting.PracticeMode)
                    {
                        // The practice overlay is sized to the window's current Width and Height
                        // so it covers the whole window.
                        ivPracticeMode.Width = Width;
                        ivPracticeMode.Height = Height;
                        if (ivPracticeMode.Visibility != Visibility.Visible) ivPracticeMode.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        ivPracticeMode.Visibility = Visibility.Collapsed;
                    }

                    CutNowType();

                    // 首次显示称插件
                    try
                    {
                        // The scale watcher registers whenever a brand is set and is not "无";
                        // RegisterWatcher adds it only once. A scale failure is logged and does not
                        // stop the rest of activation.
                        string brand = GlobalSetting.Get().DeviceSetting.ScaleBrand;
                        if (brand.NotEmpty() && !brand.Equals("无"))
                        {
                            ScaleManager.Get().RegisterWatcher(this);
                        }
                    }
                    catch (Exception exception)
                    {
                        LogHelper.Warn("初始化称失败", exception.Message);
                    }

                    // The setting is read again on each activation, so a change made in a settings
                    // window takes effect on returning here.
                    IsAllowFuzzyQuery = GlobalSetting.Get().CommonSetting.FuzzyQuery;

                    //激活完成，检查快捷键初始化状态
                    if (IsInitiateShortcutKey) TouchScreenMainShotCut.Get().Attach(this);
                }
                catch (Exception exception)
                {
                    LogHelper.Error(exception, "OnActivatedException");
                }
            }
        }

        /// <summary>
        /// 切换订单类型显示
        /// </summary>
        public void CutNowType()
        {
            // Switches the display between refund and sale. In a refund order the refund marker
            // shows, the total and action text turn red, and the action reads "退款". Otherwise the
            // marker is hidden, the text is white, and the action reads "结算". Running through
            // RunOnUiThread lets it be called from any thread.
            RunOnUiThread(() =>
            {
                if (IsRefundOrder())
                {
                    ivRefundMode.Visibility = Visibility.Visible;
                    tbTotalPrice.Foreground = Brushes.Red;
                    tbFunction.Foreground = Brushes.Red;
                    tbFunction.Text = "退款";
                }
                else
                {
                    ivRefundMode.Visibility = Visibility.Collapsed;
                    tbTotalPrice.Foreground = Brushes.White;
                    tbFunction.Foreground = Brushes.White;
                    tbFunction.Text = "结算";
                }
            });
        }

        /// <summary>
        /// 直接加入订单
        /// </summary>
        public void RegisterDirectAddPro(object sender, MouseButtonEventArgs e)
        {
            // Only a hit inside an lbProductList item counts; a click elsewhere returns without
            // marking the event handled.
            if (!(ItemsControl.ContainerFromElement(lbProductList, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem))
                return;
            listBoxItem.IsSelected = true;
            if (listBoxItem.DataContext is Product pro)
            {
                // A touch tap sets touchUsed in the touch handler. The mouse event WPF then
                // promotes from that same tap is swallowed here and the flag is reset, so one tap
                // adds the product only once.
                if (touchUsed)
                {
                    touchUsed = false;
                    e.Handled = true;
                    return;
                }

                //扫秤
                if (secondaryConfirmation && AutoTakeWeight && ProductUtils.isUnitOfWeight(pro.unit_name))
                {
                    if (mWeight > 0)
                    {
                        ContinuousWeight += mWeight;
                        float weight = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, pro.unit_name));
                        // The converted weight is written into the shared Product's num, and the
                        // OrderPro below is built from it.
                        pro.num = DecimalUtils.Format3(weight);
                    }
                    var orderPro = new OrderPro(pro);
                    // In a cash refund the line is flagged as a refund and its quantity negated,
                    // e.g. 0.5 becomes -0.5.
                    if (mOrder.IsCashRefundOrder())
                    {
                        orderPro.IsRefundPro = true;
                        orderPro.Num = -orderPro.Num;
                    }
                    RunOnUiThread(() =>
                    {
                        // The mouse path opens the editor through PostDelay after 100 ms, while
                        // the touch handler opens it straight away.
                        PostDelay(() =>
                        {
                            ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, orderPro);
                            dialog.SetSecal();
                            dialog.SetListener(AddProduct);
                            dialog.ShowDialog();
                        }, 100);
                    });
                }
                else
                {
                    // Any leftover search text is cleared before a direct add.
                    if (crlSearch.Text.NotEmpty()) crlSearch.Clear();
                    AddProduct(pro);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// Touch version of the product tap. It sets touchUsed together with the selection, so the
        /// mouse handler ignores the promoted click. It also opens the editor without a delay.
        /// </summary>
        public void RegisterDirectAddPro(object sender, TouchEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lbProductList, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem))
                return;
            listBoxItem.IsSelected = touchUsed = true;
            if (listBoxItem.DataContext is Product pro)
            {
                //扫秤
                if (secondaryConfirmation && AutoTakeWeight && ProductUtils.isUnitOfWeight(pro.unit_name))
                {
                    if (mWeight > 0)
                    {
                        ContinuousWeight += mWeight;
                        float weight = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, pro.unit_name));
                        pro.num = DecimalUtils.Format3(weight);
                    }
                    var orderPro = new OrderPro(pro);
                    if (mOrder.IsCashRefundOrder())
                    {
                        orderPro.IsRefundPro = true;
                        orderPro.Num = -orderPro.Num;
                    }
                    ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, orderPro);
                    dialog.SetSecal();
                    dialog.SetListener(AddProduct);
                    dialog.ShowDialog();
                }
                else
                {
                    if (crlSearch.Text.NotEmpty()) crlSearch.Clear();
                    AddProduct(pro);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// 主窗口按键过滤
        /// </summary>
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Hotkeys see only events that are still unhandled, and they run before the base
            // handling.
            if (!e.Handled) HotKeyManager.Get().Handle(TouchScreenMainShotCut.Get(), e);
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// 点击添加数量图标
        /// </summary>
        public void OnClickSaleNum()
        {
            // Reads a quantity from the search box for the next product. A value that is not
            // greater than 0 is ignored; the negated test also rejects NaN. Values above 10000 are
            // refused with a hint. Otherwise the ModifyNum command and the number, e.g. "3", are
            // held in mStashCommand rather than applied here, and the box is cleared.
            string numStr = crlSearch.Text;
            float num = DecimalUtils.Trim(numStr);
            if (!(num > 0)) return;
            if (num > 10000)
            {
                ShowHintMessage("数量过多");
                return;
            }
            mStashCommand.First = TouchScreenMainShotCut.Get().ModifyNum;
            mStashCommand.Second = num.ToString() ?? "";
            crlSearch.Clear();
        }

        /// <summary>
        /// Refuses the update offline or while a load is running. Otherwise it asks for
        /// confirmation, showing the current product and promotion versions, and on confirm starts
        /// LoadProList with all three options true.
        /// </summary>
        public void ShowSyncProDialog()
        {
            if (Global.sOfflineMode)
            {
                ShowHintMessage("离线模式禁止更新商品库版本");
            }
            else if (mTaskLoadProList?.mLoading ?? false)
            {
                ShowHintMessage("正在加载商品..");
            }
            else
            {
                ShowHintMessage("更新商品库版本");
                string proVer = LocalData.Get("PRO_VER_ID_TEMP", "");
                string promotionVer = LocalData.Get("PROMOTION_VER_ID", "");
                string msg = "更新商品数据" + "\r\n当前商品库版本:" + proVer + "\r\n当前促销版本号:" + promotionVer;
                AlertDialog(msg, () => LoadProList(true, true, true));
            }
        }

        /// <summary>
        /// Starts a product-library load. It shows the loading text, hides the product map, cancels
        /// any earlier task and enqueues a new one with progress and done handlers. On success,
        /// product-selection mode rebuilds the map through GetProMap, while other modes just hide
        /// the loading text. On failure the error is logged and shown.
        /// </summary>
        private void LoadProList(bool active = false, bool forceOnlineLoad = false, bool processCallback = true)
        {
            tbProLoading.Visibility = Visibility.Visible;
            productMapBar.Visibility = Visibility.Collapsed;
            mTaskLoadProList?.cancel();
            mTaskLoadProList = new LoadProListTask().setIsActive(active)
                .setForceOnlineLoad(forceOnlineLoad).setProcessCallback(processCallback);
            mTaskLoadProList.SetProcessListener(OnLoadProProcess);
            mTaskLoadProList.SetDoneAction((res) =>
            {
                if (isClosed) return;
                if (res.IsSucceed)
                {
                    OnLoadProSucceed(res.Data);
                    if (NewModel.Equals("商品选择"))
                    {
                        GetProMap();
                    }
                    else
                    {
                        tbProLoading.Visibility = Visibility.Collapsed;
                    }
                    ShowHintMessage("商品库更新成功");
                }
                else
                {
                    LogHelper.Error(res.Exception, "商品加载失败：" + res.ErrMsg);
                    OnLoadProError(res.ErrMsg);
                    ShowHintMessage("商品库更新失败，请重试");
                }
            });
            TaskManager.Get().Enqueue(mTaskLoadProList);
        }

        private void OnLoadProError(string errMsg)
        {
            if (isClosed) return;
            ShowHintMessage(errMsg);
            tpTopInfo.OnLoadProError(errMsg);
            // Clearing mLoading lets ShowSyncProDialog start another update after a failure.
            mTaskLoadProList.mLoading = false;
        }

        private void OnLoadProProcess(int cur, int total)
        {
            if (isClosed) return;
            RunOnUiThread(() =>
            {
                tpTopInfo.OnLoadProProcess(cur, total);
                // Float division before truncation gives the percentage, e.g. cur 250 and total
                // 1000 give 25%; integer division would give 0.
                tbProLoading.Text = "正在加载商品... " + ((int)((float)cur / total * 100)).ToString() + "%";
            });
        }

        private void OnLoadProSucceed(LoadProTaskResult result)
        {
            if (isClosed) return;
            tpTopInfo.OnLoadProSucceed(result.latest_pro_ver_id, result.latest_update_time);
            // When is_incr_loaded is true, a second load follows with active off, the online load
            // forced, and progress callbacks off.
            if (!result.is_incr_loaded) return;
            LoadProList(false, true, false);
        }

        /// <summary>
        /// The delete key works in two steps: it first clears any search text, and only with an
        /// empty box does it remove a cart line through ClickDeletePro.
        /// </summary>
        public void OnClickDeletePro()
        {
            if (crlSearch.Text.Length > 0)
            {
                crlSearch.Clear();
            }
            else
            {
                ClickDeletePro();
            }
        }

        /// <summary>
        /// Reprints the last order. It does nothing when there is no last order or its print_data
        /// is empty. With the "中科英泰" scale brand and a print string, it prints through
        /// ZkytPrintDll. Otherwise it queues a PrintTicketByPrintDataTask marked as a reprint, on
        /// "PrintLastOrderlpt" when PrintType is above 0 and on "lpt" otherwise.
        /// </summary>
        public void PrintLastOrder()
        {
            LastOrderModel lastOrderModel = Global.sLastOrderModel;
            if (lastOrderModel == null) return;
            if (lastOrderModel.print_data.IsEmpty()) return;
            if (GlobalSetting.Get().DeviceSetting.ScaleBrand.Equals("中科英泰") && lastOrderModel.print_data_str.NotEmpty())
            {
                ZkytPrintDll.ZkytPrint(lastOrderModel.print_data_str);
            }
            else
            {
                string queue = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "PrintLastOrderlpt" : "lpt";
                TaskManager.Get().Add2Stack(new PrintTicketByPrintDataTask(lastOrderModel.print_data) { mIsReprint = true }, queue, 50);
            }
        }

        public void OnError(Exception exception)
        {
        }

        public void OnClose()
        {
        }

        /// <summary>
        /// Tears down in order: load task, timers, domain timer, WebSocket, second screen,
        /// shortcuts and OSD, then scale and AI, then the event buses. Only the scale and AI part
        /// is wrapped in a try, so a failure there is logged and the buses are still cleared before
        /// base.OnClosed.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            mTaskLoadProList?.cancel();
            mTimer?.Stop();
            mSyncTimeTimer?.Stop();
            GetDomainNameUtil.CloseTimer();
            mAutomaticOrderQueryIntervalTimer?.Stop();
            mAutoQuerySyncOfflineOrderTimer?.Stop();
            WebSocketManager.Get().UnRegisterAll();
            WebSocketManager.Get().Disconnect();
            Ride.util.ViceScreenManager.Release();
            TouchScreenMainShotCut.Get().Detach();
            hardware.osd.OsdManager.Get().Release();
            try
            {
                // The scale watcher is removed only when IsOpenScale is true. SetOpenAI is
                // switched off before the AI scale manager is closed.
                if (IsOpenScale) ScaleManager.Get().UnregisterWatcher(this);
                if (IsInitAi)
                {
                    SetOpenAI = false;
                    AIScaleManager.Get().Closed();
                }
            }
            catch (Exception exception)
            {
                LogHelper.Error(exception, "关闭称服务失败");
            }
            OrderEventBus.Get().Clear();
            OpEventBus.Get().Clear();
            base.OnClosed(e);
        }

        /// <summary>
        /// Deletes the cart line under the click. Promotion gifts ("促销搭赠") cannot be deleted. When
        /// isImpower is set, deletion first needs authorization: ClearOrDeleteDialog if
        /// isHandInputPsw is set, otherwise a card-password dialog that proceeds only on a correct
        /// entry. Every path removes the line from mOrderPros and mOrderMng, redraws, and then
        /// either resets the order type for an empty cart or selects the last line.
        /// </summary>
        private void OnDeletePro(object sender, MouseButtonEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
                || !(listBoxItem.DataContext is OrderPro pro)) return;
            if (pro.IsGift && pro.GiftFrom.Equals("促销搭赠"))
            {
                ToastWaring("活动赠送商品禁止删除", 2);
                ShowHintMessage("活动赠送商品禁止删除");
                return;
            }
            ShowHintMessage("删除商品：<" + pro.Barcode + ">");
            if (isImpower)
            {
                if (isHandInputPsw)
                {
                    new ClearOrDeleteDialog(() =>
                    {
                        MOrderPros.Remove(pro);
                        mOrderMng.DelPro(pro);
                        RefreshUi();
                        MemberLoginRefreshUI();
                        lvOrderPro.Items.Refresh();
                        ShowHintMessage("<" + pro.Barcode + "> 已从购物车删除");
                        if (!lvOrderPro.HasItems)
                        {
                            CutNowType();
                        }
                        else
                        {
                            // After a deletion the selection moves to the last line and scrolls it
                            // into view, not to the neighbour of the removed line.
                            lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                            OnAutoScrollToCurrentItem(lvOrderPro, lvOrderPro.Items.Count - 1);
                        }
                    }, this).ShowDialog();
                }
                else
                {
                    BrushCardInputPswDialog brushCardInputPswDialog = new BrushCardInputPswDialog(this, "");
                    brushCardInputPswDialog.SetListing((isRight) =>
                    {
                        if (!isRight) return;
                        MOrderPros.Remove(pro);
                        mOrderMng.DelPro(pro);
                        RefreshUi();
                        MemberLoginRefreshUI();
                        lvOrderPro.Items.Refresh();
                        ShowHintMessage("<" + pro.Barcode + "> 已从购物车删除");
                        if (!lvOrderPro.HasItems)
                        {
                            CutNowType();
                        }
                        else
                        {
                            lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                            OnAutoScrollToCurrentItem(lvOrderPro, lvOrderPro.Items.Count - 1);
                        }
                    });
                    brushCardInputPswDialog.ShowDialog();
                }
            }
            else
            {
                MOrderPros.Remove(pro);
                mOrderMng.DelPro(pro);
                RefreshUi();
                MemberLoginRefreshUI();
                lvOrderPro.Items.Refresh();
                ShowHintMessage("<" + pro.Barcode + "> 已从购物车删除");
                if (!lvOrderPro.HasItems)
                {
                    CutNowType();
                    return;
                }

                lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                OnAutoScrollToCurrentItem(lvOrderPro, lvOrderPro.Items.Count - 1);
            }
            e.Handled = true;
        }
    }
}
