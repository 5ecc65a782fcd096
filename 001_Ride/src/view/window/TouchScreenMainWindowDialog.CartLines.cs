/*
 * Implements the cart-line and weighing behaviour of the touch-screen cashier window, plus a few
 * menu actions that open dialogs. Row clicks and toolbar actions on lvOrderPro first check gift,
 * weighed-item, refund-mode and permission rules. They then change quantities through
 * RevampProNum, which updates mOrderMng and puts the row back at its old index in MOrderPros.
 * Scale callbacks (OnGet, OnKeep, OnFloating) share isStable, mWeight and mAIProMap with
 * IsAutoAddPro and AiRecognition, so AI matches and auto-add follow the live weight.
 * CheckLatestVersion, StartDownloadUpdateFile and InitPressureTimer share mTaskDownload and
 * mPressureTimer to run one update download at a time.
 */
using Microsoft.Web.WebView2.Wpf;
using Newtonsoft.Json;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.net.websocket;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using Ride.view.control.touchScreenMaindow;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ZXing;
using Path = System.IO.Path;
using Ride.hardware.scale.aiscale;
using Ride.hardware.scale;
using System.Windows.Media;
using Ride.@global;
using Ride.module.setting.model;
using System.Diagnostics;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Timers;

namespace Ride.view.window
{
    /// <summary>
    /// 全方位触屏收银台
    /// </summary>
    public partial class TouchScreenMainWindowDialog : BaseWindow, WebSocketWatcher, ScaleWeighListener, KeyboardEventListener
    {
        /// <summary>
        /// Handles a click on a row's unit-price cell: it finds the clicked cart line and opens the
        /// editor in "单价" mode. When the editor confirms, the edited quantity is written back
        /// without recording.
        /// </summary>
        private void OnClickProPrice(object sender, MouseButtonEventArgs e)
        {          
            // ContainerFromElement walks up from the clicked visual to its ListBoxItem; clicks
            // outside any row, or on a row whose DataContext is not an OrderPro, do nothing.
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listViewItem &&
                listViewItem.DataContext is OrderPro p)
            {
                // Lines added as promotion gifts ("促销搭赠") are locked against every edit in this
                // file; other gift sources pass through to the editor.
                if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
                {
                    ToastWaring("活动赠送商品禁止编辑",2);
                    ShowHintMessage("活动赠送商品禁止编辑");
                }
                else
                {
                    // The third argument picks which field the shared ProEditorMessageDialog
                    // edits; the same pattern repeats below with "折扣", "数量", "小计" and "".
                    ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, p, "单价");
                    // The listener only passes editedPro.Num to RevampProNum with isRecord false,
                    // so the quantity change goes through mOrderMng without being recorded as a
                    // tracked operation.
                    dialog.SetListener(editedPro =>
                    {
                        RevampProNum(p, editedPro.Num, false);
                        // After 500 ms the product grid is rebuilt from the current category, but
                        // only when the window is in the "商品选择" layout.
                        PostDelay(() =>
                        {
                            if (NewModel.Equals("商品选择"))
                            {
                                SetProFirstPaging(GetProListByCateId(mCateId));
                            }
                        }, 500);
                    });
                    dialog.ShowDialog();
                    // Marks the mouse event handled so it stops bubbling past this cell to
                    // handlers further up the tree.
                    e.Handled = true;
                }
            }            
        }

        /// <summary>
        /// Keyboard or toolbar version of the unit-price edit: it acts on the selected cart line
        /// instead of a clicked one and runs the same gift check and editor flow.
        /// </summary>
        private void OnEditProPrice()
        {
            // Returns quietly when nothing is selected or the selection is not an OrderPro.
            object obj = lvOrderPro.SelectedItem;
            if (!(obj is OrderPro p))
                return;

            if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
            {
                ToastWaring("活动赠送商品禁止编辑", 2);
                ShowHintMessage("活动赠送商品禁止编辑");
            }
            else
            {

                ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, p, "单价");
                dialog.SetListener(editedPro =>
                {
                    RevampProNum(p, editedPro.Num, false);
                    PostDelay(() =>
                    {
                        if (NewModel.Equals("商品选择"))
                        {
                            SetProFirstPaging(GetProListByCateId(mCateId));
                        }
                    }, 500);
                });
                dialog.ShowDialog();
            }

            
        }

        /// <summary>
        /// Opens the editor in "折扣" mode on the selected line, with the same gift lock and the same
        /// non-recorded quantity write-back as the price editor.
        /// </summary>
        private void OnEditProDiscount()
        {
            object obj = lvOrderPro.SelectedItem;
            if (!(obj is OrderPro p))
                return;

            if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
            {
                ToastWaring("活动赠送商品禁止编辑", 2);
                ShowHintMessage("活动赠送商品禁止编辑");
            }
            else
            {
                ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, p, "折扣");
                dialog.SetListener(editedPro =>
                {
                    RevampProNum(p, editedPro.Num, false);
                    PostDelay(() =>
                    {
                        if (NewModel.Equals("商品选择"))
                        {
                            SetProFirstPaging(GetProListByCateId(mCateId));
                        }
                    }, 500);
                });
                dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Click handler for a row's quantity cell; it opens the editor in "数量" mode and follows
        /// the same flow as OnClickProPrice.
        /// </summary>
        private void OnClickProNum(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listViewItem &&
                listViewItem.DataContext is OrderPro p)
            {
                if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
                {
                    ToastWaring("活动赠送商品禁止编辑", 2);
                    ShowHintMessage("活动赠送商品禁止编辑");
                }
                else
                {
                    ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, p, "数量");
                    dialog.SetListener(editedPro =>
                    {
                        RevampProNum(p, editedPro.Num, false);
                        PostDelay(() =>
                        {
                            if (NewModel.Equals("商品选择"))
                            {
                                SetProFirstPaging(GetProListByCateId(mCateId));
                            }
                        }, 500);
                    });
                    dialog.ShowDialog();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Click handler for a row's subtotal cell; it opens the editor in "小计" mode and follows
        /// the same flow as OnClickProPrice.
        /// </summary>
        private void OnClickProTotalPrice(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listViewItem &&
                listViewItem.DataContext is OrderPro p)
            {
                if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
                {
                    ToastWaring("活动赠送商品禁止编辑", 2);
                    ShowHintMessage("活动赠送商品禁止编辑");
                }
                else
                {
                    ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, p, "小计");
                    dialog.SetListener(editedPro =>
                    {
                        RevampProNum(p, editedPro.Num, false);
                        PostDelay(() =>
                        {
                            if (NewModel.Equals("商品选择"))
                            {
                                SetProFirstPaging(GetProListByCateId(mCateId));
                            }
                        }, 500);
                    });
                    dialog.ShowDialog();
                    e.Handled = true;
                }
            }   
        }

        /// <summary>
        /// "+" button on a cart row: it adds one to the line's quantity after the gift,
        /// weighed-item, refund-mode and permission checks, in that order.
        /// </summary>
        private void OnAddPro(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listViewItem &&
                listViewItem.DataContext is OrderPro p)
            {
                if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
                {
                    ToastWaring("活动赠送商品禁止修改数量", 2);
                    ShowHintMessage("活动赠送商品禁止修改数量");
                    return;
                }
                // Loose ("散称") items sold by a weight unit keep the weighed quantity unless the
                // AllowLooseProChangeNum setting allows changes.
                if (p.Type.Equals("散称") && ProductUtils.isUnitOfWeight(p.UnitName) && !GlobalSetting.Get().CommonSetting.AllowLooseProChangeNum)
                {
                    ToastWaring("散称称重商品不能修改数量", 2);
                    ShowHintMessage("散称称重商品不能修改数量");
                }
                else if (IsRefundOrder())
                {
                    // Refund orders cannot be increased from the row button.
                    ToastWaring("当前模式不支持增加数量", 2);
                    ShowHintMessage("当前模式不支持增加数量");
                }
                else
                {
                    // With permission, the cap is the most a line may rise above its OriginalNum;
                    // without it, ApplyForRightDialog asks another user to grant the right.
                    if (AuthManager.Get().able("增加商品数量", true))
                    {
                        //校验修改允许的最大数量
                        float maxChange = AuthManager.Get().getMaxOrMinNum("增加商品数量");
                        // Example: OriginalNum 2, cap 3, Num 5 gives newNum 6, and 6 − 2 = 4 > 3,
                        // so the change is refused with "最高为5".
                        float newNum = p.Num + 1f;
                        if (newNum - p.OriginalNum > maxChange)
                        {
                            ShowHintMessage($"该员工增加商品数量最高为{p.OriginalNum + maxChange} ");
                            AlertDialog($"该员工增加商品数量最高为{p.OriginalNum + maxChange}");
                            return;
                        }
                        // isRecord true records this step through mOrderMng, unlike the editor
                        // dialogs, which pass false.
                        RevampProNum(p, newNum, true);
                        RefreshUi();
                    }
                    else
                    {
                        // The granted parameter comes back as a string and is turned into the same
                        // cap used in the direct-permission branch above.
                        ApplyForRightDialog dialog = new ApplyForRightDialog(this, "增加商品数量");
                        dialog.SetListener(param =>
                        {
                            // An empty grant string means a cap of 100; anything else goes through
                            // DecimalUtils.Trim as the cap.
                            float maxChange = param.IsEmpty() ? 100f : DecimalUtils.Trim(param);
                            float newNum = p.Num + 1f;
                            if (newNum - p.OriginalNum > maxChange)
                            {
                                ShowHintMessage($"该员工增加商品数量最高为{p.OriginalNum + maxChange}");
                                AlertDialog($"该员工增加商品数量最高为{p.OriginalNum + maxChange}");
                            }
                            else
                            {
                                RevampProNum(p, newNum, true);
                                RefreshUi();
                            }
                        });
                        dialog.ShowDialog();
                    }
                    // Set only on the paths that reach the permission step; the gift, weighed-item
                    // and refund refusals leave the event unhandled.
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Sets a cart line's quantity in the order manager and keeps the row at the same list
        /// position and selected. Every quantity path in this file except EditProduct goes through
        /// here.
        /// </summary>
        private void RevampProNum(OrderPro p, float num = 0f, bool isRecord = true)
        {
            // The index is taken before removal so the line can go back into the same slot.
            int index = MOrderPros.IndexOf(p);
            
            // The order manager is updated before the list is touched; the list only mirrors the
            // line object.
            mOrderMng.SetNum(p, num,isRecord);
            MOrderPros.Remove(p);
            try
            {
                // If p was not in MOrderPros, IndexOf gave -1 and Insert throws; the catch then
                // appends the line at the end.
                MOrderPros.Insert(index, p);
            }
            catch (Exception ex)
            {
                LogHelper.Error(ex, "插入商品列表异常");
                MOrderPros.Add(p);
            }
            // Selection is set to the original index; after the append fallback that index is -1,
            // which clears the selection.
            lvOrderPro.SelectedIndex = index;
        }

        /// <summary>
        /// "−" button on a cart row: it decrements the quantity, or deletes the line when the
        /// quantity would drop too low. The gift, weighed-item, refund-mode and permission checks
        /// match OnAddPro.
        /// </summary>
        private void OnReduePro(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listViewItem &&
                listViewItem.DataContext is OrderPro p)
            {
                if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
                {
                    ToastWaring("活动赠送商品禁止修改数量", 2);
                    ShowHintMessage("活动赠送商品禁止修改数量");
                    return;
                }
                if(p.Type.Equals("散称") && ProductUtils.isUnitOfWeight(p.UnitName) && !GlobalSetting.Get().CommonSetting.AllowLooseProChangeNum)
                {
                    ToastWaring("散称称重商品不能修改数量", 2);
                    ShowHintMessage("散称称重商品不能修改数量");
                }
                else if (IsRefundOrder())
                {
                    // In refund mode the row button is refused and the hint points the user to the
                    // product details editor.
                    ToastWaring("当前模式修改数量请到商品详情中",2);
                    ShowHintMessage("当前模式修改数量请到商品详情中");
                }
                else
                {
                    if (AuthManager.Get().able("减少商品数量", true))
                    {
                        //校验修改允许的最低数量
                        float maxChange = AuthManager.Get().getMaxOrMinNum("减少商品数量");
                        float newOrigNum = p.Num;
                        // The floor is OriginalNum − cap. Example: OriginalNum 5, cap 2, Num 3 → 5
                        // − 2 = 3 > 2, so the change is refused with "最低为3".
                        if (p.OriginalNum - maxChange > p.Num - 1f)
                        {
                            // The floor shown to the user is clamped at 0, so a large cap never
                            // displays a negative minimum.
                            float minNum = p.OriginalNum - maxChange < 0f ? 0f : p.OriginalNum - maxChange;
                            ShowHintMessage($"该员工减少商品数量最低为{minNum}");
                            AlertDialog($"该员工减少商品数量最低为{minNum}");
                            return;
                        }
                        // In this branch a line at quantity 1 or less is removed instead of
                        // decremented.
                        if (newOrigNum <= 1f)
                        {                     
                            // When isImpower is set, deletion needs a confirmation dialog, and the
                            // removal runs only inside that dialog's callback; the return below
                            // keeps the immediate removal from also running.
                            if(isImpower)
                            {
                                // isHandInputPsw chooses ClearOrDeleteDialog; otherwise the
                                // card-password dialog collects the confirmation.
                                if (isHandInputPsw)
                                {
                                    new ClearOrDeleteDialog(() =>
                                    {
                                        MOrderPros.Remove(p);
                                        mOrderMng.DelPro(p);
                                        RefreshUi();
                                        MemberLoginRefreshUI();
                                        lvOrderPro.Items.Refresh();
                                        ShowHintMessage("<" + p.Barcode + "> 已从购物车删除");
                                        // After a removal, selection and scroll move to the last
                                        // remaining row; if the cart is now empty, nothing is
                                        // selected.
                                        if (!lvOrderPro.HasItems)
                                            return;
                                        lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                                        OnAutoScrollToCurrentItem(lvOrderPro, lvOrderPro.Items.Count - 1);
                                    }, this).ShowDialog();
                                }
                                else
                                {
                                    BrushCardInputPswDialog pswDialog = new BrushCardInputPswDialog(this, "");
                                    // The removal runs in the callback once the password dialog
                                    // reports back; its isRight value is not read.
                                    pswDialog.SetListing(isRight =>
                                    {
                                        MOrderPros.Remove(p);
                                        mOrderMng.DelPro(p);
                                        RefreshUi();
                                        MemberLoginRefreshUI();
                                        lvOrderPro.Items.Refresh();
                                        ShowHintMessage("<" + p.Barcode + "> 已从购物车删除");
                                        if (!lvOrderPro.HasItems)
                                            return;
                                        lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                                        OnAutoScrollToCurrentItem(lvOrderPro, lvOrderPro.Items.Count - 1);
                                    });
                                    pswDialog.ShowDialog();
                                }
                                return;
                            }
                            // The line must be removed from both MOrderPros (the display list) and
                            // mOrderMng (the order) so the two stay in step.
                            MOrderPros.Remove(p);
                            mOrderMng.DelPro(p);
                            RefreshUi();
                            MemberLoginRefreshUI();
                            lvOrderPro.Items.Refresh();
                            ShowHintMessage("<" + p.Barcode + "> 已从购物车删除");
                            if (!lvOrderPro.HasItems)
                                return;
                            lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                            OnAutoScrollToCurrentItem(lvOrderPro, lvOrderPro.Items.Count - 1);
                            return;
                        }
                        RevampProNum(p, p.Num - 1f, true);
                        RefreshUi();
                    }
                    else
                    {
                        // Without the right, a grant through ApplyForRightDialog supplies the cap,
                        // and the same floor check and delete-or-decrement decision run in its
                        // callback.
                        ApplyForRightDialog dialog = new ApplyForRightDialog(this, "减少商品数量");
                        dialog.SetListener(param =>
                        {
                            // An empty grant means a cap of 100, as in OnAddPro.
                            float maxChange = param.IsEmpty() ? 100f : DecimalUtils.Trim(param);
                            float newOrigNum = p.Num;
                            if (p.OriginalNum - maxChange > p.Num - 1f)
                            {
                                float minNum = p.OriginalNum - maxChange < 0f ? 0f : p.OriginalNum - maxChange;
                                ShowHintMessage($"该员工减少商品数量最低为{minNum}");
                                AlertDialog($"该员工减少商品数量最低为{minNum}");
                            }
                            else if (p.Num - 1f <= 0f)
                            {
                                // This granted-right path deletes only when the decrement reaches
                                // 0 or below, and no hint message is shown. For example, Num 1.5
                                // becomes 0.5 here, while the direct-permission branch would
                                // delete it.
                                MOrderPros.Remove(p);
                                mOrderMng.DelPro(p);
                                RefreshUi();
                                MemberLoginRefreshUI();
                                lvOrderPro.Items.Refresh();
                                if (!lvOrderPro.HasItems)
                                    return;
                                lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
                                OnAutoScrollToCurrentItem(lvOrderPro, lvOrderPro.Items.Count - 1);
                                return;
                            }
                            else
                            {
                                RevampProNum(p, p.Num - 1f, true);
                                RefreshUi();
                            }
                        });
                        dialog.ShowDialog();
                    }
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Opens member recharge for the order's member. When the dialog closes and a member is
        /// still logged in, the member is queried again by card number and logged in anew, so the
        /// cart shows current member data.
        /// </summary>
        public void MemberInfo()
        {
            // Recharge is refused in offline mode and in practice mode.
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                return;
            }
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                ShowHintMessage("练习模式下不支持该操作");
                return;
            }
            //会员充值
            MemberRechargeDialog dialog = new MemberRechargeDialog(this, mOrder?.member);
            // The refresh is hooked to Closed, so it runs once after the dialog goes away whether
            // or not a recharge was made.
            dialog.Closed += (object sender, EventArgs args) =>
            {
                if (!mOrder.isLogined())
                    return;
                RunOnUiThread(() =>
                {
                    // The query runs through TaskManager, and the result handler updates the
                    // order's member.
                    TaskManager.Get().Enqueue(new QueryMemberTask(mOrder.member.getCardNo()),
                        (TaskResult<Member> result) =>
                        {
                            // The window may have closed while the query ran; isClosed stops the
                            // UI update in that case, and a failed query leaves the old member
                            // data in place.
                            if (isClosed) return;
                            if (!result.IsSucceed)
                                return;
                            mOrder.loginMember(result.Data);
                            MemberLoginRefreshUI();
                        });
                });
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Opens the stored-value card recharge dialog, with the same offline and practice-mode
        /// guards as MemberInfo.
        /// </summary>
        public void ShoppingCardInfo()
        {
            if (Global.sOfflineMode)
            {
                Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                return;
            }
            if (GlobalSetting.Get().CommonSetting.PracticeMode)
            {
                ShowHintMessage("练习模式下不支持该操作");
                return;
            }
            //储值卡充值
            ShoppingCardRechargeDialog dialog = new ShoppingCardRechargeDialog(this);
            dialog.ShowDialog();
        }

        /// <summary>
        /// Shows the modal dialog that lists the shortcut keys.
        /// </summary>
        public void ShortcutKeyTable()
        {
            ShortcutKeyTableDialog dialog = new ShortcutKeyTableDialog(this);
            dialog.ShowDialog();
        }

        /// <summary>
        /// 商品查询
        /// </summary>
        public void CheckProPrice()
        {
            new CheckProPriceDialog(this).ShowDialog();
        }

        /// <summary>
        /// Opens the preset-product editor and rebuilds the preset shortcuts through
        /// TouchScreenMainShotCut once it closes.
        /// </summary>
        private void SetPresetProduct() {
            PersetProductDialog dialog = new PersetProductDialog(this);
            dialog.Closed += (sender,e) =>
            {
                TouchScreenMainShotCut.Get().SetPreSetProduct();
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Row click that opens the general product editor (empty mode string) for the clicked
        /// line; it follows the same flow as OnClickProPrice.
        /// </summary>
        private void OnEditorPro(object sender, MouseButtonEventArgs e)
        {
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listViewItem &&
                listViewItem.DataContext is OrderPro p)
            {
                if (p.IsGift && p.GiftFrom.Equals("促销搭赠"))
                {
                    ToastWaring("活动赠送商品禁止编辑", 2);
                    ShowHintMessage("活动赠送商品禁止编辑");
                }
                else
                {
                    ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, p, "");
                    dialog.SetListener(editedPro =>
                    {
                        RevampProNum(p, editedPro.Num, false);
                        PostDelay(() =>
                        {
                            if (NewModel.Equals("商品选择"))
                            {
                                SetProFirstPaging(GetProListByCateId(mCateId));
                            }
                        }, 500);
                    });
                    dialog.ShowDialog();
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Opens the full product editor on the selected line. In refund mode it passes "退货" as the
        /// mode and calls SetUnusedCount before showing the dialog.
        /// </summary>
        public void EditProduct()
        {
            object obj = lvOrderPro.SelectedItem;
            if (!(obj is OrderPro pro))
                return;

            // Promotion-gift lines are refused here too, though with a different hint text from
            // the other edit paths.
            if (pro.IsGift && pro.GiftFrom.Equals("促销搭赠"))
            {
                ToastWaring("活动赠送商品单品议价", 2);
                ShowHintMessage("活动赠送商品单品议价");
            }
            else
            {
                ProEditorMessageDialog dialog = new ProEditorMessageDialog(this, pro, IsRefundOrder()?"退货":"");
                dialog.SetUnusedCount();
                dialog.SetListener(p =>
                {
                    // This inlines RevampProNum on the object the dialog returns, with isRecord
                    // true and no grid refresh afterwards.
                    int index = MOrderPros.IndexOf(p);
                    mOrderMng.SetNum(p, p.Num, true);
                    MOrderPros.Remove(p);
                    try
                    {
                        MOrderPros.Insert(index, p);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex, "插入商品列表异常");
                        MOrderPros.Add(p);
                    }
                    lvOrderPro.SelectedIndex = index;
                });
                dialog.ShowDialog();
            }
        }
        //列表向上切换
        public void GoLixtBoxTop()
        {
            // Moves the selection up one page. The page size is ShoppingCarNumber − 4 rows, and
            // the result is clamped to the first row.
            int index = lvOrderPro.SelectedIndex;
            // Example: ShoppingCarNumber 10 and selected index 15 give 15 − 6 = 9; selected index
            // 3 gives −3, so the selection goes to 0.
            int index1 = index - ShoppingCarNumber + 4;
            if (index1 >= 0)
            {
                lvOrderPro.SelectedIndex = index1;
                OnAutoScrollToCurrentItem(lvOrderPro, index1);
            }
            else
            {
                lvOrderPro.SelectedIndex = 0;
                OnAutoScrollToCurrentItem(lvOrderPro, 0);
            }
        }
        //列表向下切换
        public void GoListBoxNext()
        {
            // Moves the selection down one page of ShoppingCarNumber − 4 rows, clamped to the last
            // row.
            int index = lvOrderPro.SelectedIndex;
            int count = lvOrderPro.Items.Count - 1;
            // When the selection is already on the last row it is scrolled into view; the clamp
            // below then selects the same row again.
            if (index == count)
            {
                OnAutoScrollToCurrentItem(lvOrderPro, index);
            }
            int index1 = index + ShoppingCarNumber - 4;
            if (index1 <= count)
            {
                lvOrderPro.SelectedIndex = index1;
                OnAutoScrollToCurrentItem(lvOrderPro, index1);
            }
            else
            {
                lvOrderPro.SelectedIndex = count;
                OnAutoScrollToCurrentItem(lvOrderPro, count);
            }
        }

        /// <summary>
        /// Opens the new-member dialog; it is refused in offline mode.
        /// </summary>
        public void AddNewMember() {
            if (Global.sOfflineMode) {
                Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                return;
            }
            CreateNewMemberDialogV2 dialog = new CreateNewMemberDialogV2(this);
            dialog.ShowDialog();
        }
        /// <summary>
        /// 升级系统
        /// </summary>
        public void UpgradeVersion()
        {
            CheckLatestVersion(true);
        }
        /// <summary>
        /// 查看到账明细
        /// </summary>
        public void ShowWaterBills()
        {
            ShowHintMessage("查看到账明细");
            ShowWaterBillsDialog dialog = new ShowWaterBillsDialog(this);
            dialog.ShowDialog();
        }
        /// <summary>
        /// Adds a scanned or chosen product to the cart. For a product sold by a weight unit, it
        /// waits until the scale reports a stable weight.
        /// </summary>
        public void IsAutoAddPro(Product mPro)
        {
            // While isStable is false it re-checks every 300 ms; isStable changes only through
            // OnKeep and OnFloating.
            if (ProductUtils.isUnitOfWeight(mPro.unit_name) && !isStable)
            {
                PostDelay(() =>
                {
                    IsAutoAddPro(mPro);
                }, 300);
            }
            else
                AddProduct(mPro);
        }
        /// <summary>
        /// Asks the update API for the latest version. active true means the user asked, so
        /// "already latest" and error results are shown; passive checks honour a version the user
        /// chose to ignore and flag the top bar instead.
        /// </summary>
        public void CheckLatestVersion(bool active = false)
        {
            // No check runs in offline mode or when Debug.IsAutoUpdata returns true.
            if (Global.sOfflineMode)
                return;
            if (Ride.util.Debug.IsAutoUpdata())
                return;
            ParamsMap map = this.Map();
            String shopId = ShopConfigUtils.Get().GetShop().id;
            String CompanyId = ShopConfigUtils.Get().GetShop().company_id;
            map.Put("soft_key", "YOUR_SOFT_KEY");
            map.Put("shop_id", shopId);
            map.Put("company_id", CompanyId);
            try
            {
                HttpRequester.Post<QueryLatestVersionResult>(ApiClient.CHECK_UPDATE, map, r =>
                {
                    QueryLatestVersionResult.Result soft = r.result;
                    // A failed response or a missing result object ends the check silently, even
                    // when active.
                    if (!r.IsSucceed() || soft == null)
                        return;
                    String latestVersion = soft?.version_name;
                    if (latestVersion.IsEmpty())
                    {
                        return;
                    }
                    // A status of "-1" skips the older-or-equal test, so the prompt appears even
                    // when the server version is not newer. Example: server 1.2.0, local 1.3.0,
                    // status "0" → "当前已是最新版本".
                    if (!soft.status.Equals("-1") && new Version(latestVersion) <= new Version(AppInfo.getVerNo()))
                    {
                        if (active)
                            ShowHintMessage("当前已是最新版本");
                        return;
                    }
                    // An exact string match with the local version always ends the check, even
                    // when status is "-1".
                    if (latestVersion == AppInfo.getVerNo())
                    {
                        if (active)
                            ShowHintMessage("当前已是最新版本");
                        return;
                    }
                    // Passive checks stop here if this version was stored as ignored; otherwise
                    // they mark the top bar with "有新版本" before the prompt.
                    if (!active)
                    {
                        if (LocalData.Get("IGNORE_UPDATE_VERSION", "").Equals(latestVersion))
                            return;
                        tpTopInfo.tvVersion.Text = "有新版本";
                        ShowHintMessage("有新版本");
                    }
                    if (soft.status.Equals("-1") || new Version(latestVersion) > new Version(AppInfo.getVerNo()))
                    {
                        // The negative button reads "取消" for a user-initiated check and "近期不提醒"
                        // for a passive one.
                        String negativeText = active ? "取消" : "近期不提醒";
                        AlertDialog("检查到新版本,是否下载更新? \r\n" +
                            "版本号:" + latestVersion,
                            () => { StartDownloadUpdateFile(active, soft); },
                            () =>
                            {
                                // Only a passive check stores the declined version under
                                // IGNORE_UPDATE_VERSION, so the next passive check returns early
                                // at the ignore test above.
                                if (!active)
                                    LocalData.Put("IGNORE_UPDATE_VERSION", latestVersion, 7f);
                            },
                            "下载", negativeText);
                    }
                }, err =>
                {
                    // Request errors are shown only for user-initiated checks.
                    if (active)
                        ShowHintMessage(err);
                });
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Downloads the installer from soft.soft_url, shows progress in the top bar, and on
        /// success launches the file and exits the application.
        /// </summary>
        private void StartDownloadUpdateFile(bool active, QueryLatestVersionResult.Result soft)
        {
            // A non-null mTaskDownload means a download is running, so a second request only shows
            // "正在下载".
            if (mTaskDownload != null)
            {
                ShowHintMessage("正在下载");
                return;
            }
            mTaskDownload = new DownLoadTask(soft.soft_url, null, null, FileMode.Create);
            mTaskDownload.SetDoneAction(res =>
            {
                // The field is cleared first in the done callback so a later update can start a
                // new download, even if the window is already closed.
                mTaskDownload = null;
                if (isClosed)
                    return;
                tpTopInfo.tvVersion.Text = "正在下载...100%";
                // Stopping the timer ends the simulated percentage before the final status text is
                // written.
                mPressureTimer?.Stop();

                if (res.IsSucceed)
                {
                    tpTopInfo.tvVersion.Text = "下载完成";
                    ShowHintMessage("下载完成");

                    try
                    {
                        // res.Data is passed to Process.Start as the file to open; the application
                        // exits 500 ms later so the launched installer runs on its own.
                        Process.Start(new ProcessStartInfo(res.Data));
                        PostDelay(() => {
                            Environment.Exit(0);
                        },500);
                    }
                    catch (Exception e)
                    {
                        // If the file cannot be opened, the application stays running and the
                        // failure is shown and logged.
                        ShowHintMessage("打开文件失败:" + e.Message);
                        LogHelper.Warn("打开安装文件失败:" + e.Message);
                    }
                }
                else
                {
                    tpTopInfo.tvVersion.Text = "下载失败";
                    ShowHintMessage("下载失败");
                    if (active)
                        ShowHintMessage("下载失败:" + res.ErrMsg);
                }
            });
            ShowHintMessage("更新程序正在后台运行..");
            // The download runs asynchronously, and the timer started next drives the progress
            // text while it runs.
            mTaskDownload.ExecAsync();
            InitPressureTimer();
        }

        /// <summary>
        /// Starts a one-second timer that advances the percentage in the top bar. The percentage is
        /// not tied to bytes received; it rises by one per tick and stops at 100 until the done
        /// callback stops the timer.
        /// </summary>
        private void InitPressureTimer()
        {
            // Any earlier timer is stopped before a new one replaces it, so only one timer updates
            // the text.
            mPressureTimer?.Stop();
            mPressureTimer = new System.Timers.Timer(1000);
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the percent update
            // and text write are marshalled to the UI thread.
            mPressureTimer.Elapsed += (o, e) => {
                RunOnUiThread(() => {
                    percent++;
                    if (percent > 100)
                        percent = 100;
                    tpTopInfo.tvVersion.Text = $"正在下载... {percent}%";
                });
            };
            mPressureTimer.Start();
        }

        /// <summary>
        /// Writes a message to the hint bar, replacing whatever was shown before.
        /// </summary>
        public void ShowHintMessage(String hint)
        {
            tbHintmessage.Text = hint;
        }
        /// <summary>
        /// Last weight passed through OnGet, after the continuous-weighing offset is taken off.
        /// </summary>
        private float mWeight { get; set; }
        /// <summary>
        /// Scale reading callback. It shows the weight, runs one AI match each time an item is put
        /// on the scale, and clears AI results when the scale is emptied. Weights are divided by
        /// 1000 for display, matching the "kg" text used elsewhere.
        /// </summary>
        public void OnGet(float weight)
        {
            // The scale calls back off the UI thread; readings are dropped while this window is
            // not active.
            RunOnUiThread(() =>
            {
                 if (!IsActive)
                    return;
                // In continuous weighing, ContinuousWeight is taken off each reading; a reading of
                // 0 or less first resets that offset to 0.
                if (ContinuousTakeWeight)
                {
                    if (weight <= 0)
                        ContinuousWeight = 0;
                    // Example: offset 250 and a raw reading of 730 give 480, which displays as
                    // 0.480.
                    weight = DecimalUtils.Trim(weight - ContinuousWeight);
                }
                mWeight = weight;
                tbWeighNumber.Text = DecimalUtils.Format3(weight / 1000);
                // Above 10 an item counts as placed, and below 10 the scale counts as empty; a
                // reading of exactly 10 matches neither branch.
                if (weight > 10)
                {
                    // _firstRecognize allows one AI match per placement; it is set back to true
                    // only when the weight drops below 10.
                    if (SetOpenAI && _firstRecognize)
                    {
                        // If AI is not initialised, it returns before the flag is cleared, so
                        // later readings of the same placement try again.
                        if (!IsInitAi)
                            return;
                        ReturnProMessage returnProMessage = AIScaleManager.Get().AiMatch(false,weight);
                        // The flag is cleared right after AiMatch, so an empty or null result is
                        // not retried until the item is lifted off.
                        _firstRecognize = false;
                        if (returnProMessage == null)
                            return;
                        // requestId stores the match's request id for later use.
                        requestId = returnProMessage.requestId;
                        List<ReturnPro> list = returnProMessage.data;
                        if (list != null && list.Count > 0)
                        {                            
                            AiRecognition(list);
                        }
                        else
                        {
                            ToastWaring("未识别到商品，请点击商品添加学习", 2);
                            ShowHintMessage("未识别到商品，请点击商品添加学习");
                        }
                    }
                }
                else if (weight < 10)
                {
                    // Emptying the scale re-arms recognition and drops the AI products; the
                    // product grid is rebuilt from the current category only in "商品选择" mode.
                    if (!_firstRecognize)
                        _firstRecognize = true;
                    if (mAIProMap.Count > 0)
                    {
                        mAIProMap.Clear();
                        if(NewModel.Equals("商品选择")) 
                            SetProFirstPaging(GetProListByCateId(mCateId));
                    }
                }
            });
        }

        /// <summary>
        /// Stable-weight callback: it sets isStable, which IsAutoAddPro polls, and turns both
        /// indicators and the weight text green.
        /// </summary>
        public void OnKeep(float weight)
        {
            RunOnUiThread(() =>
            {
                if (!IsActive)
                    return;
                isStable = true;
                bdStableInfo.Background = new SolidColorBrush()
                {
                    Color = Color.FromRgb(81, 187, 123)
                };
                bdNetWeightInfo.Background = new SolidColorBrush()
                {
                    Color = Color.FromRgb(81, 187, 123)
                };
                tbWeighNumber.Foreground = new SolidColorBrush()
                {
                    Color = Color.FromRgb(81, 187, 123)
                };
            });
        }

        /// <summary>
        /// Weight-changing callback: it clears isStable so weight-unit products wait in
        /// IsAutoAddPro. Only the stable indicator is reset to white; the net-weight indicator and
        /// the weight text keep their colour.
        /// </summary>
        public void OnFloating()
        {
            RunOnUiThread(() =>
            {
                 if (!IsActive)
                    return;
                isStable = false;
                bdStableInfo.Background = new SolidColorBrush()
                {
                    Color = Color.FromRgb(255, 255, 255)
                };
            });
        }

        /// <summary>
        /// Shared between the scale callbacks and IsAutoAddPro; it starts false, so weight-unit
        /// products wait until the first stable reading.
        /// </summary>
        private bool isStable { get; set; }

        //AI识别
        private void AiRecognition(List<ReturnPro> list)
        {
            if (!(list != null && list.Count > 0))
                return;
            // In dialog mode any open recognition dialog is closed and replaced, so only the
            // latest match is on screen; both its product and order-line callbacks go to
            // Add2ShoppingCart.
            if (ResultIsShowDialog)
            {
                mAIRecognitionDialog?.Close();
                mAIRecognitionDialog = new AIRecognitionDialog(list, this);
                mAIRecognitionDialog.SetListen(Add2ShoppingCart);
                // The dialog's weight callback writes the same grams-to-kg display as OnGet,
                // adding the "kg" suffix.
                mAIRecognitionDialog.SetWeightListen((float weight) =>{
                        tbWeighNumber.Text = DecimalUtils.Format3(weight / 1000) + "kg";
                });
                mAIRecognitionDialog.SetOrderProListen(Add2ShoppingCart);
                mAIRecognitionDialog.Show();
            }
            else
            {
                // Codes that ProPool cannot resolve are skipped. Results build up in mAIProMap
                // across matches until OnGet clears it when the scale is emptied.
                foreach (var product in list.Select(p => ProPool.Get().GetProByBarcode(p?.code)).Where(product => product != null))
                {
                    if (mAIProMap.ContainsKey(product.bar_code))
                        continue;
                    // With IsShowLoosePro on, "普通" products are left out, so only the other
                    // product types appear.
                    if (IsShowLoosePro)
                    {
                        if(!product.type.Equals("普通"))
                            mAIProMap.Put(product.bar_code, product, KeyAlreadyExistAction.REPLACE);
                    }
                    else
                    {
                        mAIProMap.Put(product.bar_code, product, KeyAlreadyExistAction.REPLACE);
                    }
                }
                // The grid shows every product collected so far; if the filtering left none, a
                // toast is shown and the grid is unchanged.
                Dictionary<string, Product>.ValueCollection productsValues = mAIProMap.Values;
                if (productsValues == null || !(productsValues.Count > 0))
                {
                    ToastWaring("未识别到商品",2);
                    return;
                }
                SetProFirstPaging(productsValues.ToList());
                // When IsReportAIProName is on, isReportProName is set after the grid is filled.
                if (IsReportAIProName)
                    isReportProName = true;
            }
        }
    }
}
