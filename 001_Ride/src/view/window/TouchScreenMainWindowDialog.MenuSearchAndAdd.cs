/*
 * Handles the touch-screen checkout window's menu actions, its product search and the adding of
 * items to the cart. Menu taps and hot keys are routed by label through a switch into actions such
 * as refund, weighing, search, holding an order and cash pay, and labels the switch does not know
 * go to a quick-menu handler. The two search modes share SearchMode, the on-screen keyboard and
 * the product grid: typing in crlSearch refilters products and pages them into a grid of WNumber
 * by HNumber cells. Codes typed or scanned while the search box lacks focus collect in mProCode
 * and are resolved on Enter. Picked products pass through AddProduct, which may weigh them, into
 * Add2ShoppingCart, which checks expiry and zero price before an OrderPro joins the order.
 */
using HandyControl.Controls;
using Ride.hardware.osd;
using Ride.hardware.scale;
using Ride.module.hotkey;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.order.model.hanguporder;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.promotion.promotionplan;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net.websocket;
using Ride.Resources;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using InputDialog = Ride.view.dialog.InputDialog;
using Ride.view.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ride.view.window
{
    /// <summary>
    /// 触屏主界面,横屏
    /// </summary>
    public partial class TouchScreenMainWindowDialog : BaseWindow, WebSocketWatcher, ScaleWeighListener, KeyboardEventListener
    {
        /// <summary>
        /// Dispatches a list-view menu tap by its label, with several labels sharing one action,
        /// such as the two refund labels. Unknown labels are raised through ActionQuickMenuClick,
        /// which does nothing when no handler is attached.
        /// </summary>
        private void OnClickListViewMenu(string name)
        {
            // The tapped label is shown in the hint bar before the action runs, so even unknown
            // labels are echoed.
            ShowHintMessage(name);
            switch (name)
            {
                case "退款":
                case "退货":
                    Refund();
                    break;
                case "会员卡":
                case "会员卡充值":
                    MemberInfo();
                    break;
                case "购物卡":
                case "购物卡充值":
                    ShoppingCardInfo();
                    break;
                case "更新商品":
                    ShowSyncProDialog();
                    break;
                case "单价搜索":
                    SearchPrice();
                    break;
                case "取重":
                    TakeWeight();
                    break;
                case "助记码":
                    SearchMnemonicCode();
                    break;
                case "预设商品":
                    SetPresetProduct();
                    break;
                case "检查更新":
                    CheckLatestVersion(true);
                    break;
                case "商家后台":
                    GoShopBackstage();
                    break;
                case "重打单":
                    PrintLastOrder();
                    break;
                case "会员登录":
                    OnClickMemberContainer();
                    break;
                case "现金结算":
                    // The cash flag is set only inside the confirm callback, so cancelling leaves
                    // the payment mode untouched and Pay is not called.
                    AlertDialog("确定使用现金结算吗", () =>
                    {
                        isShoppingCashPay = true;
                        Pay();
                    });
                    break;
                case "无码商品":
                    CodeLess();
                    break;
                case "挂单":
                    Hangup();
                    break;
                case "删除商品":
                    ClickDeletePro();
                    break;
                case "商品查询":
                    new CheckProPriceDialog(this).ShowDialog();
                    break;
                case "预包装":
                    new PrepackagingWindow().ShowDialog();
                    break;
                default:
                    ActionQuickMenuClick?.Invoke(name);
                    break;
            }
        }

        /// <summary>
        /// Same dispatch as OnClickListViewMenu. Only the fallback differs: unknown labels go to
        /// mQuickMenuEventHandler, which must be set before a label outside this switch arrives.
        /// </summary>
        public void OnClickNewMenu(string name)
        {
            ShowHintMessage(name);
            switch (name)
            {
                case "退款":
                case "退货":
                    Refund();
                    break;
                case "会员卡":
                case "会员卡充值":
                    MemberInfo();
                    break;
                case "购物卡":
                case "购物卡充值":
                    ShoppingCardInfo();
                    break;
                case "更新商品":
                    ShowSyncProDialog();
                    break;
                case "单价搜索":
                    SearchPrice();
                    break;
                case "取重":
                    TakeWeight();
                    break;
                case "助记码":
                    SearchMnemonicCode();
                    break;
                case "预设商品":
                    SetPresetProduct();
                    break;
                case "检查更新":
                    CheckLatestVersion(true);
                    break;
                case "商家后台":
                    GoShopBackstage();
                    break;
                case "重打单":
                    PrintLastOrder();
                    break;
                case "会员登录":
                    OnClickMemberContainer();
                    break;
                case "现金结算":
                    AlertDialog("确定使用现金结算吗", () =>
                    {
                        isShoppingCashPay = true;
                        Pay();
                    });
                    break;
                case "无码商品":
                    CodeLess();
                    break;
                case "挂单":
                    Hangup();
                    break;
                case "删除商品":
                    ClickDeletePro();
                    break;
                case "商品查询":
                    new CheckProPriceDialog(this).ShowDialog();
                    break;
                case "预包装":
                    new PrepackagingWindow().ShowDialog();
                    break;
                default:
                    mQuickMenuEventHandler.Handle(name);
                    break;
            }
        }

        /// <summary>
        /// Opens the merchant back office in the default browser after a permission check.
        /// </summary>
        private void GoShopBackstage()
        {
            if (AuthManager.Get().unable("打开商家后台"))
            {
                // ShowDialog blocks until the request dialog closes, so comeOn shows whether the
                // listener fired. Without it the method returns and the window is left as it was.
                bool comeOn = false;
                ApplyForRightDialog d = new ApplyForRightDialog(this, "打开商家后台");
                d.SetListener(param =>
                {
                    comeOn = true;
                });
                d.ShowDialog();
                if (!comeOn)
                {
                    return;
                }

            }
            // The window is minimized before launch, so it stays minimized even when starting the
            // browser fails.
            WindowState = WindowState.Minimized;
            string url = "http://backstage.shop.example/";
            try
            {
                // Process.Start given a URL asks the shell to open it with the registered handler.
                System.Diagnostics.Process.Start(url);
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Only a Win32Exception with this exact error code is logged; other Win32 failures
                // end here without a log entry.
                if (ex.ErrorCode == unchecked((int)0x80004005))
                {
                    LogHelper.Warn("打开商家后台失败", ex.Message);
                }
            }
            catch (Exception ex)
            {

                // Any other failure is logged and swallowed, so the menu tap does not throw.
                LogHelper.Warn("打开商家后台失败", ex.Message);

            }
        }

        /// <summary>
        /// Toggles mnemonic-code search, and does nothing in product-entry mode.
        /// </summary>
        private void SearchMnemonicCode()
        {
            if (NewModel.Equals("录入商品"))
            {
                return;
            }
            // When the keyboard is showing and not pinned by cbFullkeyboard, a second tap closes
            // search. The mode is cleared, the grid returns to its full size, and the current
            // category or preset list is paged back in.
            if ((FullKeyboard.Visibility == Visibility.Visible) && !cbFullkeyboard.IsChecked.GetValueOrDefault())
            {
                SearchMode = "";
                FullKeyboard.Visibility = Visibility.Collapsed;
                SetWAndHNumber("noskip");
                if (NewModel.Equals("商品选择"))
                    SetProFirstPaging(GetProListByCateId(mCateId));

                if (NewModel.Equals("预设模式"))
                    SetProFirstPaging(mPresetProducts);
            }
            else
            {
                // Otherwise the mode is set even if the keyboard is already visible, which
                // switches an open unit-price search over to this one.
                SearchMode = "助记码搜索";
                if (FullKeyboard.Visibility != Visibility.Visible)
                {
                    FullKeyboard.Visibility = Visibility.Visible;
                    // Opening the keyboard shrinks the grid, so the list is repaged to fit the new
                    // cell count.
                    SetWAndHNumber("skip");
                    if (NewModel.Equals("商品选择"))
                        SetProFirstPaging(GetProListByCateId(mCateId));

                    if (NewModel.Equals("预设模式"))
                        SetProFirstPaging(mPresetProducts);
                }
                // The letter pad (ButtonGrid1) is swapped in unless the number keyboard is
                // configured.
                if (!IsNumberKeyboard && FullKeyboard.ButtonGrid1.Visibility != Visibility.Visible)
                {
                    FullKeyboard.ButtonGrid1.Visibility = Visibility.Visible;
                    FullKeyboard.ButtonGrid2.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Refilters products by mnemonic code as crlSearch changes. The work goes to
        /// TaskManager.CoverTask with 400 and the key mnemonicCodeSearch, and the list is built on
        /// the UI thread because it reads crlSearch and repages the grid.
        /// </summary>
        private void SearchTextChange(object sender, TextChangedEventArgs e)
        {
            TaskManager.CoverTask(() =>
            {
                // Acts only in mnemonic search, outside product-entry mode, and while
                // _isSearchMnemonicCode is true. AddProduct clears that flag after a pick, so text
                // changes made after a pick do not refilter.
                if (!SearchMode.Equals("助记码搜索") || NewModel.Equals("录入商品"))
                {
                    return;
                }

                if (!_isSearchMnemonicCode)
                {
                    return;
                }

                RunOnUiThread(() =>
                {
                    string input = crlSearch.Text;
                    // Products already on show come first: the preset list in preset mode,
                    // otherwise the current category's list, which is empty when no category is
                    // chosen.
                    var currentProductList = NewModel.Equals("预设模式") ? mPresetProducts : GetNewProductList();
                    var addProList = new List<Product>();
                    if (currentProductList != null && currentProductList.Count > 0)
                    {
                        if (input.Length > 0)
                        {
                            // The first pass keeps shown products whose cn_py contains the input;
                            // products with an empty cn_py never match.
                            addProList = currentProductList
                                .Select(pro => new
                                {
                                    pro,
                                    proMnemonic = pro.cn_py
                                })
                                .Where(a => a.proMnemonic.NotEmpty() && a.proMnemonic.Contains(input))
                                .Select(a => a.pro)
                                .ToList();
                        }
                    }
                    // Ids are joined with a comma on each side, so ids 12 and 7 give ",12,7,". The
                    // check below for ",1," therefore cannot match inside 12.
                    string proIdSplicing = addProList.Aggregate("," , (current, pro) => current + pro.proid + ",");
                    // The second pass searches the whole pool when IsSelectAllPro is set,
                    // otherwise only the loose-product map.
                    var pros = IsSelectAllPro 
                        ? ProPool.Get().MapPro.Values.ToList() 
                        : ProPool.Get().LooseProMap.Values.ToList();

                    // Pool products not already listed are added when cn_py or bar_code contains
                    // the input, each passed through Copy().
                    addProList.AddRange(pros.Where(product => !proIdSplicing.Contains("," + product.proid + ",")).Where(product => (product.cn_py.NotEmpty() && product.cn_py.Contains(input)) || (product.bar_code.NotEmpty() && product.bar_code.Contains(input))).Select(product => product.Copy()));
                    // With empty input the passes above match every product that has a cn_py.
                    // SetProSequence returns null for empty input, however, so the grid keeps its
                    // current page.
                    var sortedList = SetProSequence(addProList, input);
                    // No match also leaves the previous page in place rather than showing an empty
                    // grid.
                    if (sortedList == null || sortedList.Count <= 0)
                    {
                        return;
                    }

                    SetProFirstPaging(sortedList);
                });
            }, 400, "mnemonicCodeSearch");
        }

        /// <summary>
        /// Orders the matches with HeapSortWay.Sort using the search text and cuts them to one grid
        /// page. Returns null for an empty list or empty text, which the caller treats as no
        /// result.
        /// </summary>
        private List<Product> SetProSequence(List<Product> list, string include)
        {
            if (!(list != null && list.Count > 0)) return null;
            if (!(include.Length > 0)) return null;

            List<Product> newList = new List<Product>(list);
            if (newList == null || newList.Count <= 0) return newList;

            // Sorting works on a new list, so the caller's list keeps its order.
            newList = new List<Product>(HeapSortWay.Sort(newList,include));

            // Only the first WNumber times HNumber items are kept; with a 4 by 5 grid, 30 matches
            // become 20.
            if (newList.Count > WNumber * HNumber) newList = new List<Product>(newList.GetRange(0, WNumber * HNumber));

            return newList;
        }

        /// <summary>
        /// Toggles unit-price search with the same open and close rules as mnemonic search. It
        /// shows the digit pad (ButtonGrid2) instead, and it does not repage the grid on open or
        /// close.
        /// </summary>
        public void SearchPrice() {
            if (NewModel.Equals("录入商品"))
            {
                return;
            }
            if ((FullKeyboard.Visibility == Visibility.Visible) && !cbFullkeyboard.IsChecked.GetValueOrDefault())
            {
                SearchMode = "";
                FullKeyboard.Visibility = Visibility.Collapsed;
                SetWAndHNumber("noskip");
            }
            else
            {
                SearchMode = "单价搜索";
                if (FullKeyboard.Visibility != Visibility.Visible)
                {
                    FullKeyboard.Visibility = Visibility.Visible;
                    SetWAndHNumber("skip");
                }
                if (FullKeyboard.ButtonGrid2.Visibility != Visibility.Visible)
                {
                    FullKeyboard.ButtonGrid1.Visibility = Visibility.Collapsed;
                    FullKeyboard.ButtonGrid2.Visibility = Visibility.Visible;
                }
                // The filter runs on text changes only while SearchMode is unit-price search. The
                // work goes to TaskManager.CoverTask with 100 and the key underprices.
                crlSearch.TextChanged += (sender, e) => {
                    TaskManager.CoverTask(() =>
                    {

                        if (!SearchMode.Equals("单价搜索")) return;

                        RunOnUiThread(() =>
                        {

                            string input = crlSearch.Text;
                            // Input longer than six characters is ignored and leaves the grid as
                            // it was.
                            if (input.Length > 6) return ;

                            List<Product> currentProductList = NewModel.Equals("预设模式") ? mPresetProducts : GetNewProductList();
                            if (currentProductList == null) return;
                            if (input.Length > 0)
                            {
                                // Price text is matched as a substring, so input 5 matches 5.00
                                // and 15.80. Shown products come first, then pool products whose
                                // proid is not yet listed.
                                var addProList = currentProductList.Where(pro => pro.price.Contains(input)).ToList();
                                var pros = ProPool.Get().MapPro.Values;
                                addProList.AddRange(pros.Where(pro => pro.price.Contains(input) && !addProList.Any(a => a.proid == pro.proid)).ToList());
                                // The result is cut to one grid page of WNumber times HNumber.
                                if (addProList.Count > WNumber * HNumber) addProList = new List<Product>(addProList.GetRange(0, WNumber * HNumber));
                                SetProFirstPaging(addProList);
                            }
                            else
                            {
                                // Clearing the input restores the unfiltered current list.
                                SetProFirstPaging(currentProductList);
                            }
                        });

                    }, 100, "underprices");
                };
            }
        }

        /// <summary>
        /// Returns the current category's products, or an empty list when no category is selected,
        /// in which case the search passes have nothing shown to start from.
        /// </summary>
        private List<Product> GetNewProductList()
        {
            return mCateId.IsEmpty() ? new List<Product>() : GetProListByCateId(mCateId);

        }

        /// <summary>
        /// Sets the selected cart line's quantity from the scale reading.
        /// </summary>
        private void TakeWeight()
        {
            object item = lvOrderPro.SelectedItem;
            if (item == null)
            {
                AlertDialog("请先选中商品");
                return;
            }
            // A selection that is not an OrderPro is ignored without a message.
            if (!(item is OrderPro orderPro))
            {
                return;
            }

            if (!ProductUtils.isUnitOfWeight(orderPro.UnitName))
            {
                AlertDialog("该商品不是称重商品");
                return;
            }

            // An unsettled scale reading is refused.
            if (!isStable)
            {
                AlertDialog("称重未稳定");
                return;
            }

            // The raw mWeight is converted to the line's unit and trimmed to four decimals, one
            // more than AddProduct keeps.
            float newNum = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, orderPro.UnitName), 4);
            RevampProNum(orderPro, newNum, true);
            ShowHintMessage(string.Format("修改<{0}>的重量为{1}", orderPro.Barcode, newNum));
            RefreshUi();
        }

        private void Up()
        {
            // Moves the selection one line up. Nothing happens at the first line or with no
            // selection, since SelectedIndex is then 0 or -1.
            int position = lvOrderPro.SelectedIndex;
            if (position <= 0)
            {
                return;
            }
            position--;
            lvOrderPro.SelectedIndex = position;
            OnAutoScrollToCurrentItem(lvOrderPro, position);
        }

        private void Down()
        {
            if (!lvOrderPro.HasItems)
            {
                return;
            }
            int position = lvOrderPro.SelectedIndex;
            int size = lvOrderPro.Items.Count;
            if (position == size)
            {
                return;
            }
            if (position < size)
            {
                position++;
            }
            lvOrderPro.SelectedIndex = position;
            OnAutoScrollToCurrentItem(lvOrderPro, position);
        }

        /// <summary>
        /// Builds this window's key map: fixed keys for close, backspace, delete and Enter, then
        /// each new-menu item's shortcut mapped to that item's label.
        /// </summary>
        private void RegisterHetKeyEvent()
        {
            var keyEvents = new Map<Key, Action>();
            keyEvents.Put(Key.Escape, () => { OnClickCloseButton(); }, KeyAlreadyExistAction.REPLACE);
            keyEvents.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            keyEvents.Put(Key.Delete, ClickDeletePro, KeyAlreadyExistAction.REPLACE);
            keyEvents.Put(Key.Enter, OnEnter, KeyAlreadyExistAction.REPLACE);
            // With REPLACE, a menu shortcut equal to one of the fixed keys, or to an earlier
            // item's shortcut, overrides that binding.
            foreach(var item in mListNewMenuItem)
            {
                // The label is read into a local, so each lambda keeps the label it was registered
                // with.
                var name = item.Name;
                keyEvents.Put(item.ShortCut, () => { mQuickMenuEventHandler?.Handle(name); }, KeyAlreadyExistAction.REPLACE);
            }
            HotKeyManager.Get().Register(this, keyEvents);
        }

        /// <summary>
        /// Escape and the close button either leave refund mode or, outside it, start shift
        /// handover through the quick-menu handler. True is returned in both cases.
        /// </summary>
        protected override bool OnClickCloseButton()
        {
            if (IsRefundOrder())
            {
                // Leaving refund mode drops the refund lines and restores the normal colours and
                // the checkout caption.
                mOrderMng.Clear();
                MOrderPros.Clear();
                ivRefundMode.Visibility = Visibility.Collapsed;
                tbTotalPrice.Foreground = Brushes.White;
                tbFunction.Foreground = Brushes.White;
                tbFunction.Text = "结算";
                return true;
            }
            else
            {
                mQuickMenuEventHandler.Handle("交接班");
                return true;
            }
        }
        /// <summary>
        /// Resolves a code on Enter, taken from the search box text or, when that is empty, from
        /// the characters buffered in mProCode.
        /// </summary>
        private void OnEnter()
        {

            string input = crlSearch.Text;
            if (string.IsNullOrEmpty(input) && mProCode.IsEmpty())
            {
                return;
            }
            // The buffer is used up, and focus moves back to the search box so that further typing
            // lands there.
            if (input.IsEmpty())
            {
                input = mProCode;
                mProCode = "";
                crlSearch.Focus();
            }

            // With fuzzy query on, typing speed decides FindProByCode's second argument; otherwise
            // that argument is always true.
            if (IsAllowFuzzyQuery)
            {
                long currentTime = DateUtils.getTimeStamp();

                if (string.IsNullOrEmpty(input))
                {
                    ShowHintMessage("输入为空");
                    return;
                }

                // firstInputTime is 0 when no character was timed since the last Enter. It is then
                // stamped after currentTime, so the difference is zero or slightly negative and
                // the check below passes.
                if (firstInputTime == 0)
                {
                    firstInputTime = DateUtils.getTimeStamp();
                }

                // Elapsed time per character must be under 200, using integer division. 13
                // characters over 650 give 50 and pass, while 13 over 3900 give 300 and fail.
                bool isLongin = ((currentTime - firstInputTime) / input.Length) < 200;
                FindProByCode(input, isLongin);
                // Re-arms timing, so OnPreviewTextInput records a fresh start at the next first
                // character.
                isFirstInputTime = true;
                firstInputTime = 0;

            }
            else
            {
                FindProByCode(input, true);
            }
            // Both code sources are cleared after every lookup.
            mProCode = "";
            crlSearch.Clear();
        }

        /// <summary>
        /// Stamps the first character's time after each Enter. When the search box lacks focus, it
        /// appends the text to mProCode and marks the event handled, so the text stays out of the
        /// focused control.
        /// </summary>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (isFirstInputTime)
            {
                firstInputTime = DateUtils.getTimeStamp();
                isFirstInputTime = false;
            }
            // Without the search box focused, typed or scanned characters are collected for OnEnter.
            if (crlSearch.IsFocused) return;
            mProCode += e.Text;
            e.Handled = true;
        }
        //挂单
        public void Hangup()
        {
            // Holds the current order when it has lines, otherwise restores a held one. A refund
            // order is neither held nor used to restore.
            if (mOrder.IsRefundOrder())
            {
                return;
            }
            if (mListPro.Count > 0)
            {
                var lSize = HangupOrderManager.Get().getSize();
                var hangUpCountSetting = ShopConfigUtils.Get().GetMaxHangupCount();
                // An empty max-hold setting means no limit and 0 forbids holding. Any other value
                // caps the count, so with 5 orders held and a setting of 5 the hold is refused.
                var isMax = !hangUpCountSetting.Equals(string.Empty);
                if (isMax)
                {
                    var maxSize = DecimalUtils.ParseInt(hangUpCountSetting);
                    if (maxSize == 0)
                    {
                        ShowHintMessage("当前不允许挂单");
                        AlertDialog("当前不允许挂单");
                        return;
                    }
                    else
                    {
                        if (lSize >= maxSize)
                        {
                            ShowHintMessage("已超出最高挂单数");
                            AlertDialog("已超出最高挂单数");
                            return;
                        }
                    }
                }
                // The order goes to HangupOrderManager and its serial number is saved before the
                // cart is cleared.
                HangupOrderManager.Get().hangUp(mOrder);
                ShopConfigUtils.Get().saveHangUpNo(mOrder.getSerialNoInt());
                mOrderMng.Clear();
                MOrderPros.Clear();
                ShowHintMessage("订单已挂起");
                OsdContentMarker.Get().hangupOrder();
                // Both badges show the number of held orders.
                tvBadge.Value = tvBadgeV2.Value = HangupOrderManager.Get().getSize();
                RefreshUi();
                MemberLoginRefreshUI();
            }
            else
            {
                var size = HangupOrderManager.Get().getSize();
                // With one held order it is restored at once; with two or more, a list dialog
                // picks one through ActionFetch.
                switch (size)
                {
                    case 0:
                        ShowHintMessage("暂无挂起单");
                        break;
                    case 1:
                        var maps = HangupOrderManager.Get().getMap();
                        foreach (var item in maps)
                        {
                            // The entry is removed before it is restored, and the method returns
                            // inside the loop, so only that single entry is touched.
                            HangupOrderManager.Get().remove(item.Key);
                            ReplaceByHangupOrder(item.Value);
                            ViewUtils.Focus(lvOrderPro, 0);
                            RefreshUi();
                            MemberLoginRefreshUI();
                            tvBadge.Value = tvBadgeV2.Value = HangupOrderManager.Get().getSize();
                            return;
                        }
                        break;
                    default:
                        ShowHintMessage("挂单界面");
                       
                        NewHangupOrderListDialog dialog = new NewHangupOrderListDialog(this)
                        {
                            ActionFetch = ReplaceByHangupOrder
                        };
                        // The badge is recounted once the dialog has closed.
                        dialog.Closed +=(sender,args)=>
                        {
                           Focus(); // 焦点聚焦这里 为了使Windows_KeyDown能有效
                            tvBadge.Value = tvBadgeV2.Value = HangupOrderManager.Get().getSize();
                        } ;
                        // ShowDialog blocks, so the refresh below runs after the dialog is gone.
                        dialog.ShowDialog();
                        ViewUtils.Focus(lvOrderPro, 0);
                        RefreshUi();
                        MemberLoginRefreshUI();
                        ShowHintMessage("欢迎使用客无忧收银系统");
                        break;
                }
            }
        }
        /// <summary>
        /// Loads a held order into the cart. Its lines replace the current ones, its number and
        /// creation time are kept, and its member is logged in again.
        /// </summary>
        private void ReplaceByHangupOrder(HangupOrder order)
        {
            if (IsPayFinish.Visibility != Visibility.Collapsed)
                IsPayFinish.Visibility = Visibility.Collapsed;
            Reporter.Get().put("挂单", "挂单恢复：" + JsonUtils.ToJson(order));
            mOrderMng.Clear();
            mOrderMng.addPro(order.pro_list);
            RefreshShoppingCart();
            // Any current member is logged out first so that the held order's member takes over.
            mOrder.LogoutMenber();
            if (!string.IsNullOrEmpty(order.order_no)) mOrder.setNo(order.order_no);
            // hang_up_id is divided by 1000 with integer division before use as the creation time,
            // so 12345 becomes 12.
            if (!string.IsNullOrEmpty(order.hang_up_id)) mOrder.setCraetTime(DecimalUtils.ParseLong(order.hang_up_id) / 1000 + "");
            mOrder.loginMember(order.member, false);
            RefreshUi();
        }
        /// <summary>
        /// Entry point for a picked product. It closes an unpinned keyboard, fills the quantity
        /// from the scale when auto-weighing applies, then adds the product through
        /// Add2ShoppingCart.
        /// </summary>
        private void AddProduct(Product pro)
        {
            // Stops the mnemonic search from refiltering after a pick.
            if (StringExtensions.NotEmpty(SearchMode) && SearchMode.Equals("助记码搜索")) _isSearchMnemonicCode = false;
            if (cbFullkeyboard.IsChecked == false && (gFullkeyboard.Visibility == Visibility.Visible) && FullKeyboard.Visibility == Visibility.Visible)
            {
                FullKeyboard.Visibility = Visibility.Collapsed;
                SetWAndHNumber("noskip");
                if (NewModel.Equals("商品选择"))
                    SetProFirstPaging(GetProListByCateId(mCateId));

                if (NewModel.Equals("预设模式"))
                    SetProFirstPaging(mPresetProducts);

            }
            if (AutoTakeWeight && ProductUtils.isUnitOfWeight(pro.unit_name) && !mOrder.IsRefundOrder())
            {
                // The scale is read unless two things hold together: a 13- or 18-character
                // bar_code or loose_bar_code is present, and NoAutoTakeWeightIfCodeIsThirteen is
                // set. Such codes skip weighing and keep pro.num.
                if (!((pro.bar_code.NotEmpty()
                        && (pro.bar_code.Length == 13 || pro.bar_code.Length == 18))
                    || (pro.loose_bar_code.NotEmpty()
                        && (pro.loose_bar_code.Length == 13 || pro.loose_bar_code.Length == 18))) || !GlobalSetting.Get().CommonSetting.NoAutoTakeWeightIfCodeIsThirteen)
                {
                    // A zero or negative weight, or an unsettled scale, stops the add entirely.
                    if (mWeight <= 0f)
                    {
                        ShowHintMessage("重量错误，不能小于等于0");
                        AlertDialog("重量错误，不能小于等于0");
                        return;
                    }

                    if (!isStable)
                    {
                        ShowHintMessage("称重未稳定，请稍后");
                        AlertDialog("称重未稳定，请稍后");
                        return;
                    }

                    // ContinuousWeight accumulates the raw reading of each weighed add.
                    ContinuousWeight += mWeight;
                    // The reading is converted to the product's unit, trimmed to three decimals,
                    // then formatted with Format3 into pro.num.
                    float num = DecimalUtils.Trim(ProductUtils.getWeightByUnit(mWeight, pro.unit_name), 3);
                    pro.num = DecimalUtils.Format3(num);
                }
            }
            Add2ShoppingCart(pro);
        }

        /// <summary>
        /// Turns a product into an order line and adds it. Before that it hides the paid banner,
        /// checks expiry and routes zero-price items to an editor.
        /// </summary>
        public void Add2ShoppingCart(Product pro)
        {
            if (IsPayFinish.Visibility != Visibility.Collapsed)
                IsPayFinish.Visibility = Visibility.Collapsed;
            #region 商品临期提醒
            // Expiry is checked only for a non-empty date not starting with 0000, when IsJudgeDate
            // holds and outside refund orders. A date not in yyyy-MM-dd skips all expiry checks.
            if (StringExtensions.NotEmpty(pro.expire_date) && IsJudgeDate() && !pro.expire_date.StartsWith("0000") && !mOrder.IsRefundOrder())
            {
                string expireDate = pro.expire_date;

                // 将到期日期字符串转换为DateTime类型  
                if (DateTime.TryParseExact(expireDate, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime expireDates))
                {
                    // 获取系统日期  
                    DateTime currentDate = DateTime.Now.Date;
                    //提前商品临期天数 , 0为当天过期
                    string expiredWarning = ShopConfigUtils.Get().ProductExpiredWarning();
                    //提前天数临期品类 
                    string expiredClass = ShopConfigUtils.Get().GetExpiredProListClassId();

                    // A warning toast shows from expiry minus the warning days through the expiry
                    // day. With 3 days and expiry on day D, days D-3 to D warn; D-1 shows 1 day
                    // left and D shows due today.
                    if (StringExtensions.NotEmpty(expiredWarning))
                    {
                        //计算出从那天开始提醒 过期前几天
                        DateTime dateExpiredWarning = expireDates.AddDays(-DecimalUtils.Parse(expiredWarning));
                        // With a category setting, only products whose cate_id occurs in that text
                        // are warned, since Contains is a substring test.
                        if (StringExtensions.NotEmpty(expiredClass))
                        {
                            //在品类之内
                            if (expiredClass.Contains(pro.cate_id))
                            {
                                if ((currentDate >= dateExpiredWarning) && (currentDate <= expireDates))
                                {
                                    int distance = (expireDates - currentDate).Days;
                                    ToastWaring(distance == 0 ? "商品" + pro.name + "今天到期，请注意" : $"商品{pro.name}还有{distance}天到期，请注意", 2);
                                }
                            }
                        }
                        else
                        {
                            if ((currentDate >= dateExpiredWarning) && (currentDate <= expireDates))
                            {
                                int distance = (expireDates - currentDate).Days;
                                ToastWaring(distance == 0 ? "商品" + pro.name + "今天到期，请注意" : $"商品{pro.name}还有{distance}天到期，请注意", 2);
                            }
                        }
                    }
                    // Past expiry, selling needs consent unless it is forbidden outright.
                    if (currentDate > expireDates)
                    {
                        //过期
                        bool comeOn = false;
                        //售卖过期商品
                        bool isExpireIsNotAllow = ShopConfigUtils.Get().IsAllowSalesExpiredPro().Equals(string.Empty);
                        // An empty allow setting forbids the sale, with a toast and no add.
                        // Otherwise a second setting picks either a confirm dialog or a card swipe
                        // with password, and each dialog's callback sets comeOn.
                        if (!isExpireIsNotAllow)
                        {
                            bool isSalesExpiredWay = ShopConfigUtils.Get().SwipingCardSalesExpiredPro();
                            if (!isSalesExpiredWay)
                            {
                                new InputDialog.SalesExpiredProDialog(() =>
                                {
                                    comeOn = true;
                                }, this).ShowDialog();
                            }
                            else
                            {
                                BrushCardInputPswDialog d = new BrushCardInputPswDialog(this, "售卖过期商品");
                                d.SetListing((isRight) =>
                                {
                                    comeOn = isRight;
                                });
                                d.ShowDialog();
                            }
                        }
                        else
                        {
                            ToastWaring("商品:" + pro.name + "已过期,不允许售卖",2);
                            ShowHintMessage("商品:" + pro.name + "已过期,不允许售卖");
                            return;
                        }

                        // ShowDialog blocks, so comeOn holds the dialog's answer here; without
                        // consent nothing is added.
                        if (!comeOn) return;
                    }
                }
            }

            #endregion

            // In a cash refund order each new line is flagged as a refund and its quantity
            // negated, so 2 becomes -2.
            OrderPro orderPro = new OrderPro(pro);
            if (mOrder.IsCashRefundOrder())
            {
                orderPro.IsRefundPro = true;
                orderPro.Num = -orderPro.Num;
            }
            // Outside refund orders, a price that trims to 0.00 opens the line editor after a
            // short delay instead of adding. The editor's listener sends the edited line back into
            // Add2ShoppingCart, where it meets these checks again.
            if (DecimalUtils.Trim(orderPro.Price, 2) == 0 && !mOrder.IsRefundOrder())
            {
                RunOnUiThread(() =>
                {
                    PostDelay(() =>
                    {
                        ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, orderPro, "");
                        dialog.SetUnusedCount();
                        dialog.SetListener(Add2ShoppingCart);
                        dialog.ShowDialog();
                    }, 100, true);

                });
            }
            else
            {
                // Promotions are applied unless the line opts out with intercept_promotion.
                if (!orderPro.intercept_promotion) PromotionUtils.get().onSale(orderPro);
                // The voice announcement happens once: the flag is cleared when used.
                if (isReportProName)
                {
                    isReportProName = false;
                    TaskManager.Get().Add2Stack(new VoiceBroadcastTask(orderPro?.Name));
                }
                AddOrderProToShoppingCart(orderPro);
                LogHelper.OpRecord("添加商品到购物车", orderPro.Name, orderPro.Barcode, orderPro.Num);

                RefreshUi();
                // The first add after isSeceltLastItem is cleared only sets the flag again. Later
                // adds select the last line and scroll to it.
                if (!isSeceltLastItem)
                {
                    isSeceltLastItem = true;
                }
                else
                {
                    if (lvOrderPro.HasItems) lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                    ScrollToBottom();
                }
            }
        }
        /// <summary>
        /// True for either kind of refund order; close handling uses it, while other paths here
        /// check IsRefundOrder alone.
        /// </summary>
        private bool IsRefundOrder()
        {
            return mOrder.IsRefundOrder() || mOrder.IsCashRefundOrder();
        }

        /// <summary>
        /// Same keyboard handling as AddProduct(Product) but with no weighing, for items that are
        /// already OrderPro lines.
        /// </summary>
        private void AddProduct(OrderPro pro)
        {
            if (StringExtensions.NotEmpty(SearchMode) && SearchMode.Equals("助记码搜索")) _isSearchMnemonicCode = false;
            if (cbFullkeyboard.IsChecked == false && (gFullkeyboard.Visibility == Visibility.Visible) && FullKeyboard.Visibility == Visibility.Visible)
            {
                FullKeyboard.Visibility = Visibility.Collapsed;
                SetWAndHNumber("noskip");
                if (NewModel.Equals("商品选择"))
                    SetProFirstPaging(GetProListByCateId(mCateId));

                if (NewModel.Equals("预设模式"))
                    SetProFirstPaging(mPresetProducts);
            }
            Add2ShoppingCart(pro);
        }
    }
}
