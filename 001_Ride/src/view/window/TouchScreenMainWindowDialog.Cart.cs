/*
 * Runs the touch-screen cart: it adds, edits, gifts, deletes and clears order items, and opens
 * several side dialogs. An added product first goes through Add2ShoppingCart, which checks expiry
 * and applies promotions. It then goes to AddOrderProToShoppingCart, which applies the cart-size,
 * refund, stock, below-cost and pending-quantity rules. The item is then stored both in mOrderMng
 * and in the bound MOrderPros list, and RefreshUi redraws totals, the list and the secondary
 * screen. Quantity edits compare against OriginalNum and the staff limits from AuthManager.
 * Clearing and deleting can first require a typed password or a card swipe.
 */
using Microsoft.Win32;
using Ride.@global;
using Ride.abcp;
using Ride.hardware.scale;
using Ride.hardware.scale.aiscale;
using Ride.module.hotkey;
using Ride.module.order.@event;
using Ride.module.order.model;
using Ride.module.product.model;
using Ride.module.promotion.promotionplan;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net.websocket;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using InputDialog = Ride.view.dialog.InputDialog;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Ride.view.window
{
    /// <summary>
    /// 触屏主界面
    /// </summary>
    public partial class TouchScreenMainWindowDialog : BaseWindow, WebSocketWatcher, ScaleWeighListener, KeyboardEventListener
    {
        #region 事件处理
        /// <summary>
        /// 添加至购物车
        /// </summary>
        /// <param name="pro"></param>
        public void Add2ShoppingCart(Ride.module.order.model.OrderPro pro)
        {
            // The pay-finished overlay is hidden on every add, so a leftover overlay cannot cover
            // the cart once a new sale starts.
            if (IsPayFinish.Visibility != Visibility.Collapsed)
            {
                // 防止意外情况未关闭
                IsPayFinish.Visibility = Visibility.Collapsed;
            }
            //判断是否为过期时间小于0商品
            if (IsJudgeDate() && pro.Expire_date.NotEmpty() && !pro.Expire_date.StartsWith("0000") && !mOrder.IsRefundOrder())
            {
                // The expiry checks run only when date checking is enabled, the expiry string is
                // non-empty and does not start with "0000", and the order is not a refund. A date
                // that fails exact "yyyy-MM-dd" parsing skips every check below.
                string dateString = pro.Expire_date;
                DateTime orderTime;
                if (DateTime.TryParseExact(dateString, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out orderTime))
                {
                    // Only the date part of now is used, so a product expiring today counts as not
                    // yet expired until the day changes.
                    DateTime todayTime = DateTime.Now.Date;
                    string expiredMsg = ShopConfigUtils.Get().ProductExpiredWarning();
                    string expiredClassId = ShopConfigUtils.Get().GetExpiredProListClassId();
                    if (expiredMsg.NotEmpty())
                    {
                        // The configured warning value is a day count subtracted from the expiry
                        // date. For example, with a value of 3 and expiry day D, the warning shows
                        // from D-3 through D, and the toast reports (D - today).Days, from 3 down
                        // to 0 ("today").
                        DateTime promptTime = orderTime.AddDays(-expiredMsg.Parse());
                        // When a class-id setting exists, the warning applies only to products
                        // whose CateId appears in that string, using a substring test. With no
                        // setting, every dated product is checked.
                        if (expiredClassId.NotEmpty())
                        {
                            if (expiredClassId.Contains(pro.CateId))
                            {
                                if (todayTime >= promptTime && todayTime <= orderTime)
                                {
                                    var expiredTime = (orderTime - todayTime).Days;
                                    ToastWaring(expiredTime == 0 ? "商品" + pro.Name + "今天到期，请注意" : $"商品{pro.Name}还有{expiredTime}天到期，请注意",2);
                                }
                            }
                        }
                        else
                        {
                            if (todayTime >= promptTime && todayTime <= orderTime)
                            {
                                var expiredTime = (orderTime - todayTime).Days;
                                ToastWaring(expiredTime == 0 ? "商品" + pro.Name + "今天到期，请注意" : $"商品{pro.Name}还有{expiredTime}天到期，请注意", 2);
                            }
                        }
                       
                    }
                    // The block that decides about expired sales runs independently of the warning
                    // above, so an expired product with no warning setting still reaches it.
                    if (todayTime > orderTime)
                    {
                        // comeOn is captured by the dialog callbacks. Both dialogs are opened with
                        // ShowDialog, so the callbacks have finished before the check after the
                        // branch reads it.
                        var comeOn = false;
                        //判断是否可以售卖过期商品
                        var isAllow = ShopConfigUtils.Get().IsAllowSalesExpiredPro().Equals("");
                        if (!isAllow)
                        {
                            //true 刷卡
                            var states = ShopConfigUtils.Get().SwipingCardSalesExpiredPro();
                            // The setting picks how authorization happens: false shows a password
                            // dialog, true shows a card-swipe dialog. The password dialog only
                            // ever sets comeOn to true, while the swipe result is copied as given.
                            if (!states)
                            {
                                //不是刷卡输入密码
                                new InputDialog.SalesExpiredProDialog(() =>
                                {
                                    comeOn = true;
                                }, this).ShowDialog();
                            }
                            else
                            {
                                //刷卡
                                BrushCardInputPswDialog dialog = new BrushCardInputPswDialog(this,"售卖过期商品");
                                dialog.SetListing(isRight =>
                                {
                                    comeOn = isRight;
                                });
                                dialog.ShowDialog();
                            }
                        }
                        else
                        {
                            ToastWaring("商品:" + pro.Name + "已过期,不允许售卖", 2);
                            ShowHintMessage("商品:" + pro.Name + "已过期,不允许售卖");
                            // 商品已过期 未开启允许售卖
                            return;
                        }
                        // 商品已过期 开启售卖
                        if (!comeOn)
                        {
                            // The sale is dropped when neither dialog granted permission,
                            // including when it was dismissed without a callback.
                            return;
                        }
                    }
                }
            }
            //是否口令折扣
            if (!pro.intercept_promotion)
            {
                // Promotions run only when the product is not flagged to intercept them, and they
                // run before the item is stored, so the cart gets the adjusted product.
                PromotionUtils.get().onSale(pro);
            }
            if (isReportProName)
            {
                // The flag is reset before queuing the voice task, so only one product is
                // announced per time the flag is set.
                isReportProName = false;
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask(pro?.Name));
            }
            AddOrderProToShoppingCart(pro);
            LogHelper.OpRecord("添加商品到购物车", pro.Name, pro.Barcode, pro.Num);
            RefreshUi();
            // AddPro clears isSeceltLastItem when it reuses an existing row, so the selection
            // stays on that row for this add. Only the next add selects the last row and scrolls
            // down again.
            if (!isSeceltLastItem)
            {
                isSeceltLastItem = true;
            }
            else
            {
                if (lvOrderPro.HasItems)
                {
                    lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                }
                ScrollToBottom();
            }
        }
        /// <summary>
        /// 将商品添加至购物车列表
        /// </summary>
        /// <param name="orderPro"></param>
        private void AddOrderProToShoppingCart(Ride.module.order.model.OrderPro orderPro)
        {
            // 商品数量添加判断
            if (lvOrderPro.Items.Count > 300)
            {
                // The check uses "> 300", so with exactly 300 rows one more item is still
                // accepted.
                ShowHintMessage("订单购物车商品不允许大于300个");
                HintDialog("订单购物车商品不允许大于300个", true);
                return;
            }

            // In a refund order, a product can be added only if it matches the first entry in
            // need_refund_pro_list with the same proid. That entry is removed, so the same refund
            // line cannot be added twice.
            if (mOrder.IsRefundOrder())
            {
                var mProduct = mOrder.need_refund_pro_list;
                bool addPro = false;
                for (int i = 0; i < mProduct.Count; i++)
                {
                    Product product = mProduct[i];
                    if (!product.proid.Equals(orderPro.ProId))
                    {
                        continue;
                    }
                    mProduct.RemoveAt(i);
                    // The price is made positive while the quantity is negated, so refund lines
                    // carry a negative quantity and a positive unit price.
                    product.price = Math.Abs(product.price.Trim(2)).Format();
                    orderPro = new OrderPro(product);
                    orderPro.Num = -orderPro.Num;
                    orderPro.IsRefundPro = addPro = true;
                    break;
                }
                if (!addPro)
                {
                    AlertDialog("当前订单不包含或已添加该商品");
                    return;
                }
            }
            //库存判断
            else if (orderPro.ProId.NotEmpty() && orderPro.StockNum <= 0)
            {
                if (orderPro.IsJointVenture() && JointVentureSales)
                {
                    Toast.Waring("联营商品不允许负库存销售", 2);
                    return;
                }
                else if (!orderPro.IsJointVenture() && NegativeInventorySales)
                {
                    Toast.Waring("不允许负库存销售", 2);
                    return;
                }
            }

            //判断是否售价小于进价
            if (orderPro.Barcode.NotEmpty() && SellProMode.NotEmpty() &&  orderPro?.CostPrice > orderPro?.Price)
            {
                // This runs only when the cost price is above the selling price. An unrecognised
                // mode string matches no case and lets the sale continue, like the first case.
                switch (SellProMode)
                {
                    case "允许不提示":
                        break;
                    case "允许但提示":
                        ToastWaring("当前商品:" + orderPro.Name + " 的售价低于进价",2);
                        break;
                    case "不允许":
                        Toast.WaringGlobal($"当前商品:{orderPro.Name}售价低于进价(进价:{orderPro?.CostPrice}),不允许销售",2);
                        return;
                }
            }

            if (!mOrder.IsRefundOrder())
            {
                // A quantity stashed by the modify-number shortcut is applied to this item before
                // it is stored. Refund orders skip this because their quantity comes from the
                // refund list.
                OnPreProAdded(orderPro);
            }
            // 刷码 开始AI学习
            if (Debug.isAiScaleTouch && SetOpenAI && requestId.NotEmpty())
            {
                // requestId is used once: after one learning call it is emptied, so later scans
                // are not tied to the same recognition request.
                AIScaleManager.Get().AILearn(requestId, orderPro);
                requestId = "";
            }
            // The order manager is updated first, then the bound list. AddPro may reuse an
            // existing row instead of adding one, so the two collections can differ in count;
            // RefreshLvorderList resyncs them when the counts differ.
            mOrderMng.addPro(orderPro, overlay);
            AddPro(orderPro, overlay);
            if (mOrder.GetIsDiscount())
            {
                // After a discount the whole list is refreshed and the flag is cleared, so the
                // next add does not refresh again.
                lvOrderPro.Items.Refresh();
                mOrder.SetIsDiscount(false);
            }
            ShowHintMessage($"交易1个<{orderPro?.Barcode}>");
        }

        private bool IsJudgeDate()
        {
            return GlobalSetting.Get().CommonSetting.IsJudgeDate;
        }
        /// <summary>
        /// Puts an item into the list bound to lvOrderPro. Gifts are not inserted here. Split or
        /// loose items always get their own row, at insert_index when it is 0 or more, otherwise at
        /// the end. Other items with a barcode reuse the first non-loose row that Equals them.
        /// </summary>
        private void AddPro(Ride.module.order.model.OrderPro orderPro, bool split, int insert_index = -1)
        {
            if (orderPro.IsGift)
            {
                return;
            }
            var observableCollection = MOrderPros;
            if (split || orderPro.IsLoose)
            {
                if (insert_index >= 0)
                {
                    observableCollection.Insert(insert_index, orderPro);
                }
                else
                {
                    observableCollection.Add(orderPro);
                }
                return;
            }
            else
            {
                if (orderPro.Barcode.NotEmpty())
                {
                    // Only the first match matters because the loop returns. The matched row is
                    // selected and scrolled to, and nothing new is added.
                    foreach (var pro in observableCollection.Where(pro => !pro.Type.Equals("散称")).Where(pro => !pro.Barcode.IsEmpty()).Where(pro => pro.Equals(orderPro)))
                    {
                        var index = observableCollection.IndexOf(pro);
                        DependencyObject scrollViewerBorder = null;
                        ScrollViewer sv = null;
                        try
                        {
                            isSeceltLastItem = false;
                            lvOrderPro.SelectedIndex = index;
                            scrollViewerBorder = VisualTreeHelper.GetChild(lvOrderPro, 0);
                            sv = (ScrollViewer)VisualTreeHelper.GetChild(scrollViewerBorder, 0);
                            sv.ScrollToVerticalOffset(index);
                        }
                        catch (Exception)
                        {
                            // If the visual tree does not yet have the expected
                            // Border/ScrollViewer children, the cast or lookup throws. The code
                            // then falls back to selecting the last row.
                            lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                        }
                        finally
                        {
                            scrollViewerBorder = null;
                            sv = null;
                        }

                        // The row object is not replaced, so a refresh is needed to redraw its
                        // changed values.
                        lvOrderPro.Items.Refresh();
                        return;
                    }
                }
                observableCollection.Add(orderPro);
            }
        }
        private void ScrollToBottom()
        {
            try
            {
                //拉滚动条到最后
                var scrollViewerBorder = VisualTreeHelper.GetChild(lvOrderPro, 0);
                // The ListView template is assumed to hold a ScrollViewer as the first child of
                // its first child. Any failure is ignored, and the list simply does not scroll.
                var sv = (ScrollViewer)VisualTreeHelper.GetChild(scrollViewerBorder, 0);
                sv.ScrollToBottom();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Redraws everything after a cart change: auto-pay erasing, closing the AI recognition
        /// dialog, resyncing the list, totals, the secondary screen, the product menu and the
        /// offline signal. Exceptions are logged, not thrown, so a failing step skips the steps
        /// after it.
        /// </summary>
        private void RefreshUi()
        {
            try
            {
                //判断订单
                if (IsShoppingCartAutoPay)
                    PayBsProxy.AutoEraseOnlyMobile(mOrder, "刷码支付");

                mAIRecognitionDialog?.Close();
                RefreshLvorderList();
                TotailRefreshUi();
                // In the entry mode the list is refreshed even when RefreshLvorderList did not
                // rebuild it, so values changed in place are redrawn.
                if (NewModel.Equals("录入商品"))
                {
                    lvOrderPro.Items.Refresh();
                }
                ViceScreenManager.Get().ShowOrder(mOrder);
                // Focus returns to the search box so the next scan or typed code goes there.
                crlSearch.Focus();
                QtUtils.Get().ShowProMenu(mOrder);
                if (lvOrderPro.HasItems && IsPayFinish.Visibility == Visibility.Visible)
                {
                    IsPayFinish.Visibility = Visibility.Collapsed;
                }

                //离线模式信号修改
                if (Global.sOfflineMode)
                {
                    tbSignal.Text = "离线登录";
                    tbSignal.Foreground = Brushes.Red;
                    if (imgSignal.Visibility == Visibility.Visible)
                        imgSignal.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "RefreshUIError");
            }
        }
        private void RefreshLvorderList()
        {
            // The list is rebuilt only when the counts differ. A change that keeps the same count,
            // such as a quantity merge, relies on Items.Refresh elsewhere.
            if (mOrderMng.GetPros().Count == MOrderPros.Count)
            {
                return;
            }
            MOrderPros.Clear();
            foreach (var orderPro in mOrderMng.GetPros())
            {
                MOrderPros.Add(orderPro);
            }
            if (lvOrderPro.HasItems)
                lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
        }
        /// <summary>
        /// 预修改商品数量
        /// </summary>
        public void OnClickEditNum()
        {
            var selectedItem = lvOrderPro.SelectedItem;
            if (selectedItem == null)
            {
                return;
            }
            var pro = selectedItem as OrderPro;
            if (pro == null)
            {
                return;
            }
            // The new quantity comes from the search box. If that is empty, the stored mProCode is
            // used and cleared so it is not used again.
            var numStr = crlSearch.Text;
            if (numStr.IsEmpty())
            {
                numStr = mProCode;
                mProCode = "";
            }
            if (pro.IsGift && pro.GiftFrom.Equals("促销搭赠"))
            {
                ToastWaring("活动赠送商品禁止修改数量",2);
                ShowHintMessage("活动赠送商品禁止修改数量");
                return;
            }
            var num = numStr.Trim(4);
            if (num <= 0)
            {
                ShowHintMessage("修改商品数量错误");
                return;
            }
            // In a refund, pro.Num is negative, so its absolute value caps the typed quantity. The
            // typed quantity is then negated to match the refund sign.
            if (mOrder.IsRefundOrder() && num > Math.Abs(pro.Num))
            {
                ToastWaring("退货数量不能不大于售卖数量", 2);
                ShowHintMessage("退货数量不能不大于售卖数量");
                return;
            }
            if (IsRefundOrder())
            {
                num = -num;
            }
            // Entering the current quantity does nothing and leaves the search text in place.
            if (num.Equals(pro.Num))
            {
                return;
            }
            switch (pro.Type)
            {
                // Loose items may change quantity when their unit is not a weight unit, or when
                // the loose-change setting is on. Weighed loose items are refused.
                case "散称":
                    // 散称
                    if (!ProductUtils.isUnitOfWeight(pro.UnitName) || GlobalSetting.Get().CommonSetting.AllowLooseProChangeNum)
                    {
                    }
                    else
                    {
                        ShowHintMessage("散称称重商品不能修改数量");
                        return;
                    }
                    break;
                case "普通":
                    if (!IsInteger(numStr))
                    {
                        ShowHintMessage("普通商品修改数量只能为整数");
                        return;
                    }
                    break;
                default:
                    break;
            }
            // Limits are measured against OriginalNum, not the current Num. For example, with
            // OriginalNum 2 and a staff increase limit q of 3, a new quantity of 6 gives 6-2=4>3
            // and is refused, and the message shows the maximum 2+3=5.
            if (num > pro.OriginalNum)
            {
                if (AuthManager.Get().able("增加商品数量"))
                {
                    var q = AuthManager.Get().getMaxOrMinNum("增加商品数量");
                    if (num - pro.OriginalNum > q)
                    {
                        crlSearch.Clear();
                        ShowHintMessage(string.Format("该员工增加商品数量最高为{0} ", pro.OriginalNum + q));
                        AlertDialog(string.Format("该员工增加商品数量最高为{0}", pro.OriginalNum + q));
                        return;
                    }
                }
                else
                {
                    var comeOn = false;
                    var maxNum = 0f;
                    var dialog = new ApplyForRightDialog(this,"增加商品数量");
                    dialog.SetListener(param =>
                    {
                        comeOn = true;
                        // An empty grant parameter means a default limit of 100. If the dialog
                        // closes without calling the listener, maxNum stays 0 and the method
                        // returns silently.
                        maxNum = param.IsEmpty() ? 100 : DecimalUtils.Trim(param, 3);
                        if (num - pro.OriginalNum > maxNum)
                        {
                            comeOn = false;
                        }
                    });
                    dialog.ShowDialog();
                    if (!comeOn)
                    {
                        if (maxNum == 0) return;
                        crlSearch.Clear();
                        ShowHintMessage(string.Format("该员工增加商品数量最高为{0}", pro.OriginalNum + maxNum));
                        AlertDialog(string.Format("该员工增加商品数量最高为{0}", pro.OriginalNum + maxNum));
                        return;
                    }
                }
            }
            else
            {
                if (AuthManager.Get().able("减少商品数量"))
                {
                    var q = AuthManager.Get().getMaxOrMinNum("减少商品数量");
                    // For example, with OriginalNum 10 and a decrease limit q of 4, a quantity of
                    // 5 is refused because 10-4=6>5, and the minimum shown is 6. When q exceeds
                    // OriginalNum, the shown minimum is clamped to 0.
                    if (pro.OriginalNum - q > num)
                    {
                        var s = pro.OriginalNum - q < 0 ? 0 : pro.OriginalNum - q;
                        crlSearch.Clear();
                        ShowHintMessage(string.Format("该员工减少商品数量最低为{0}", s));
                        AlertDialog(string.Format("该员工减少商品数量最低为{0}", s));
                        return;
                    }
                }
                else
                {
                    var comeOn = false;
                    float quantity = 0;
                    var dialog = new ApplyForRightDialog(this, "减少商品数量");
                    dialog.SetListener(param =>
                    {
                        comeOn = true;
                        // As with increases, an empty parameter means 100. quantity is set only
                        // when the grant is too small, so a dialog closed without a grant returns
                        // with no message.
                        var a = param.IsEmpty() ? 100 : param.Trim(3);
                        if (pro.OriginalNum - a > num)
                        {
                            comeOn = false;
                            quantity = pro.OriginalNum - a < 0 ? 0 : pro.OriginalNum - a;
                        }
                    });
                    dialog.ShowDialog();
                    if (!comeOn)
                    {
                        if (quantity == 0) return;
                        crlSearch.Clear();
                        ShowHintMessage(string.Format("该员工减少商品数量最低为{0}", quantity));
                        AlertDialog(string.Format("该员工减少商品数量最低为{0}", quantity));
                        return;
                    }
                }
            }
            // The quantity is changed only after every type and permission check has passed. The
            // search box is cleared last so the next input starts empty.
            RevampProNum(pro, num, true);
            ShowHintMessage($"修改<{pro.No}>的数量为{num}个");
            RefreshUi();
            crlSearch.Clear();
        }
        private bool IsInteger(string input)
        {
            // The value is scaled by 1000 and must leave no remainder. For example, "2" gives 2000
            // with remainder 0 and is accepted, while "2.5" gives 2500 with remainder 500 and is
            // rejected.
            decimal decimalValue = new decimal(input.Trim(2)) * new decimal(1000);
            return decimalValue % new decimal(1000) == decimal.Zero && decimalValue == (int)decimalValue;
        }
        private void OnPreProAdded(Ride.module.order.model.OrderPro orderPro)
        {
            // A stashed modify-number shortcut sets the quantity of the next added item. It is
            // cleared only when applied: if the type check fails, the stash stays and the item
            // keeps its own quantity.
            var keyCommandPair = mStashCommand;
            if (keyCommandPair != null && keyCommandPair.First == TouchScreenMainShotCut.Get().ModifyNum)
            {
                var num = keyCommandPair.Second.Trim(4);
                switch (orderPro.Type)
                {
                    case "散称":
                        // 散称
                        if (!ProductUtils.isUnitOfWeight(orderPro.UnitName) || GlobalSetting.Get().CommonSetting.AllowLooseProChangeNum)
                        {
                        }
                        else
                        {
                            ToastWaring("散称称重商品不能修改数量",2);
                            ShowHintMessage("散称称重商品不能修改数量");
                            return;
                        }
                        break;
                    case "普通":
                        if (!IsInteger(keyCommandPair.Second))
                        {
                            ToastWaring("普通商品修改数量只能为整数",2);
                            ShowHintMessage("普通商品修改数量只能为整数");
                            return;
                        }
                        break;
                    default:
                        break;
                }
                // A parsed value of zero or less keeps the item's default quantity, but the stash
                // is still cleared.
                if (num > 0)
                    orderPro.Num = num;
                keyCommandPair.Clear();
                return;
            }
        }
        /// <summary>
        /// 修改员工密码
        /// </summary>
        public void SetStaffPsw()
        {
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                return;
            }
            new ChangeStaffPasswordDialog(this).ShowDialog();
        }
        /// <summary>
        /// 启动向日葵远程
        /// </summary>
        public void ProcessStart()
        {
            // The client path is read from local data and falls back to a fixed default install
            // path. After a successful start, this window is minimised so the remote client is in
            // front.
            string path = LocalData.Get("SUN_LOGIN_CLIENT_PATH", "");
            if (path.IsEmpty())
            {
                path = "C:\\Program Files (x86)\\Oray\\SunLogin\\SunloginClient\\SunloginClient.exe";
            }
            try
            {
                System.Diagnostics.Process.Start(path);
                WindowState = WindowState.Minimized;
            }
            catch (Exception)
            {
                AlertDialog("当前路径中找不到向日葵启动项，请选择向日葵安装路径中的SunloginClient.exe文件");
                path = "";
                // If the start fails, the user picks the executable; cancelling ends the attempt.
                // The chosen path is saved with forward slashes and the method calls itself again.
                // It keeps asking until a start succeeds or the user cancels.
                var fileDialog = new OpenFileDialog();
                if (fileDialog.ShowDialog() == true)
                {
                    path = fileDialog.FileName;
                }
                if (path.IsEmpty())
                {
                    return;
                }
                path = path.Replace("\\", "/");
                LocalData.Put("SUN_LOGIN_CLIENT_PATH", path, 0f);
                ProcessStart();
            }
        }
        /// <summary>
        /// 核销次卡
        /// </summary>
        public void WriteOffSencondCard()
        {
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                return;
            }
            new WriteOffSecondaryCardDialog(this).ShowDialog();
        }
        /// <summary>
        /// 购买次卡
        /// </summary>
        public void BuySencondCard()
        {
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                return;
            }
            new BuySecondaryCardDialog(this).ShowDialog();
        }
        /// <summary>
        /// 第三方物流
        /// </summary>
        public void ThirdPartyLogistics()
        {
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                return;
            }
            // The logistics panel is collapsed before the dialog opens, so it does not stay shown
            // behind it.
            if (gThirdPartyLogistics.Visibility == Visibility.Visible)
            {
                gThirdPartyLogistics.Visibility = Visibility.Collapsed;
            }
            new ThirdPartyLogisticsDialog(this).ShowDialog();
        }
        /// <summary>
        /// 设为赠品
        /// </summary>
        public void SetProIsGiftPro()
        {
            if (IsRefundOrder())
            {
                ToastWaring("当前模式禁止使用该功能", 2);
                return;
            }
            // Marks the currently selected row as an ordinary gift and reports it. The selection
            // is read when the action runs, which may be after the permission dialog closes.
            Action setGift = () =>
            {
                var pro = lvOrderPro.SelectedItem as OrderPro;
                if (pro == null)
                {
                    return;
                }
                Reporter.Get().SetProAsGift($"设为赠品，商品{pro.Name}，条码：{pro.Barcode}，数量{pro.Num}");
                pro.IsGift = true;
                pro.GiftFrom = "普通赠送";
                lvOrderPro.Items.Refresh();
                RefreshUi();
            };
            // With the gift permission, the row is marked at once. Otherwise the authorization
            // dialog's listener runs the same action when a grant arrives.
            if (AuthManager.Get().able("赠品", false))
            {
                setGift();
            }
            else
            {
                var dialog = new ApplyForRightDialog(this, "赠品");
                dialog.SetListener(param => setGift());
                dialog.ShowDialog();
            }
        }
        /// <summary>
        /// 退格
        /// </summary>
        public void BackSpace()
        {
            var text = crlSearch.Text;
            var length = text.Length;
            if (length > 1)
            {
                crlSearch.Text = text.Substring(0, length - 1);
            }
            else if (length == 1)
            {
                crlSearch.Clear();
            }
        }
        /// <summary>
        /// 清空订单
        /// </summary>
        public void ClearOrder()
        {
            // There is nothing to clear when the order has no products and no payments.
            if (mListPro.Count == 0 && mOrder.pay_list.Count == 0)
            {
                ShowHintMessage("不需要清空订单");
                return;
            }
            ShowHintMessage("清空订单");
            Action clearOrder = () =>
            {
                // The manual-clear event and the log entry are produced before the manager and
                // bound list are emptied, so both still see the full order.
                OrderEventBus.Get().NotifyForManualClear(mOrder);
                LogHelper.OpRecord("清空订单：" + JsonUtils.ToJson(mOrder));
                Reporter.Get().clearOrder(mOrder);
                mOrderMng.Clear();
                MOrderPros.Clear();
                ShowHintMessage("订单已被清空");
                RefreshUi();
                MemberLoginRefreshUI();
            };
            // When authorization is required, isHandInputPsw chooses a password dialog or a card
            // swipe. Without it, a plain confirmation is shown. CutNowType runs after this branch
            // whatever the user chose.
            if (isImpower)
            {
                if (isHandInputPsw)
                {
                    new InputDialog.ClearOrDeleteDialog(clearOrder, this).ShowDialog();
                }
                else
                {
                    var dialog = new BrushCardInputPswDialog(this, "");
                    dialog.SetListing(isRight =>
                    {
                        if (isRight)
                        {
                            clearOrder();
                        }
                    });
                    dialog.ShowDialog();
                }
            }
            else
            {
                AlertDialog("是否清空订单?", clearOrder, () => ShowHintMessage("取消清空"));
            }
            CutNowType();
        }
        /// <summary>
        /// 删除选中商品
        /// </summary>
        private void ClickDeletePro()
        {
            var selectedItem = lvOrderPro.SelectedItem;
            if (selectedItem == null)
            {
                ShowHintMessage("请先选择商品");
                return;
            }
            var pro = selectedItem as OrderPro;
            if (pro == null)
            {
                return;
            }
            // Promotion gifts cannot be deleted, but ordinary gifts set by SetProIsGiftPro can.
            if (pro.IsGift && pro.GiftFrom.Equals("促销搭赠"))
            {
                ToastWaring("活动赠送商品禁止删除", 2);
                ShowHintMessage("活动赠送商品禁止删除");
                return;
            }
            ShowHintMessage("删除商品：<" + pro.Barcode + ">");
            Action deletePro = () =>
            {
                // The row is removed from the displayed list and from the order manager. An empty
                // cart then resets the mode; otherwise the last row is selected and scrolled into
                // view.
                mOrderPros.Remove(pro);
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
            };
            // Unlike ClearOrder, deletion without authorization happens at once with no
            // confirmation.
            if (isImpower)
            {
                if (isHandInputPsw)
                {
                    new InputDialog.ClearOrDeleteDialog(deletePro, this).ShowDialog();
                }
                else
                {
                    var dialog = new BrushCardInputPswDialog(this, "");
                    dialog.SetListing(isRight =>
                    {
                        if (isRight)
                        {
                            deletePro();
                        }
                    });
                    dialog.ShowDialog();
                }
            }
            else
            {
                deletePro();
            }
        }
        #endregion
    }
}
