/*
 * Turns a quick-menu entry name into an action: opening a dialog or window owned by the given
 * window, or opening the cash box directly. Handle switches on the exact display string; names
 * with an empty case, or names not listed, do nothing. Many entries refuse to run in offline mode
 * with a warning, and several first check a permission, a password setting or the current cart.
 * Checks made after some ShowDialog calls rely on that call returning only once the dialog has
 * closed.
 */
using System;
using System.Windows;
using Ride.module.order;
using Ride.module.shop;
using Ride.util;
using Ride.view;
using Ride.view.dialog;
using InputDialog = Ride.view.dialog.InputDialog;
using Ride.view.window;
using MainWindow = Ride.view.window.TouchScreenMainWindowDialog;
using SettingWindow = Ride.view.window.SettingWindow;

namespace Ride.module.other
{
    public class QuickMenuEventHandler
    {
        /// <summary>
        /// The window that owns the dialogs opened here; the handover exit closes it.
        /// </summary>
        private Window mOwner;

        public QuickMenuEventHandler(Window owner)
        {
            mOwner = owner;
        }

        public void Handle(string name)
        {
            // name must match a case string exactly; any other value passes through the switch
            // with no effect.
            switch (name)
            {
                case "聚合接单":
                    // Offline mode blocks this entry, as it does the stock, product, member, card,
                    // price tag, scale, update and credits entries.
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }
                    new ThirdPartyLogisticsDialog(mOwner).ShowDialog();
                    break;
                case "历史订单":
                    // Without the "历史账单" right a request dialog opens; comeOn is set only by its
                    // listener, so the order list opens only if that listener ran before the
                    // dialog closed.
                    if (AuthManager.Get().unable("历史账单"))
                    {
                        bool comeOn = false;
                        var applyForRightDialog = new ApplyForRightDialog(mOwner, "历史账单");
                        applyForRightDialog.SetListener(s => { comeOn = true; });
                        applyForRightDialog.ShowDialog();
                        if (!comeOn)
                            return;
                    }
                    new OrderListWindow(mOwner).ShowDialog();
                    break;
                case "打印记录":
                    break;
                case "打印机管理":
                    break;
                case "交接班":
                    // This setting decides both the hint wording and whether held orders block the
                    // exit.
                    bool allowOrder =
                        ShopConfigUtils.Get().GetAllowExitWhenHasHangup(); //有挂单是否允许退出
                    // Rows in the cart always block handover; the hint mentions holding the order
                    // only when held orders are allowed at exit.
                    if (OrderManager.Get().GetOrder().pro_list.Count > 0)
                    {
                        (mOwner as BaseWindow)
                            ?.HintDialog(allowOrder ? "还有订单商品未处理，删除或挂单后再退出" : "还有订单商品未处理，删除后再退出");
                        return;
                    }


                    // Held orders block handover only when the setting does not allow exit with
                    // them.
                    if (!allowOrder && HangupOrderManager.Get().getSize() > 0)
                    {
                        (mOwner as BaseWindow)?.HintDialog(
                            "还有挂单未处理，删除或结算后再退出");
                        return;
                    }

                    new HandoverDialog(mOwner)
                    {
                        // On exit the login window opens with mFromHandover set, then the owner
                        // window closes.
                        ActionExit = () =>
                        {
                            new LoginWindow() { mFromHandover = true }.Show();
                            mOwner.Close();
                        }
                    }.ShowDialog();
                    break;
                case "软件版本":
                    break;
                case "设置中心":
                    var settingWindow = new SettingWindow(mOwner);
                    // Returns focus to the owner whichever way the settings window closes.
                    settingWindow.Closed += (sender, args) => { mOwner?.Focus(); };
                    // A dynamic operator password guards the settings window unless
                    // Debug.psw_ignore is set; the window then opens from the password dialog's
                    // callback.
                    if (ShopConfigUtils.Get().DynamicOpPassword() && !Debug.psw_ignore)
                        new InputDialog.InputOpPswDialog(() =>
                            {
                                settingWindow.ShowDialog();
                            }, mOwner)
                            { tvTitle = { Text = "请输入密码验证以便打开设置中心" } }
                            .ShowDialog();
                    else settingWindow.ShowDialog();

                    break;
                case "库存查询":
                case "库存管理":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new StockMenuFragmentV2(mOwner).ShowDialog();
                    break;
                case "添加商品":
                case "新增商品":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new QuickCreatProductDialog(mOwner, "").ShowDialog();
                    break;
                case "会员管理":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new Ride.view.dialog.SearchMemberWindow(mOwner).ShowDialog();
                    break;
                case "购物卡查询":
                    break;
                case "消息中心":
                    break;
                case "订货申请":
                    break;
                case "调货":
                    break;
                case "进货":
                    break;
                case "盘点":
                    break;
                case "沽清":
                    break;
                case "货流通知":
                    break;
                case "退货":
                    break;
                case "快速退款":

                    // Quick refund needs an empty cart and shows the same hint as handover.
                    if (OrderManager.Get().GetOrder().pro_list.Count > 0)
                    {
                        (mOwner as BaseWindow)?.HintDialog("还有订单商品未处理，删除或挂单后再退出");
                        return;
                    }

                    var baseWindow = mOwner as BaseWindow;
                    // Confirming opens the refund dialog; declining sets the current order's type
                    // to "现金退货单" instead of opening anything.
                    baseWindow?.AlertDialog("请问是否按单退货", () => { new NewRefundDialogV2(mOwner).ShowDialog(); },
                        () => { OrderManager.Get().GetOrder().type = "现金退货单"; });

                    break;
                case "收款待确认单":
                    // Opens with no offline check, unlike most dialog entries.
                    new WaitGatheringOrderDialog(mOwner).ShowDialog();
                    break;
                case "次卡销售":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new BuySecondaryCardDialog(mOwner).ShowDialog();
                    break;
                case "次卡核销":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new WriteOffSecondaryCardDialog(mOwner).ShowDialog();
                    break;
                case "备用金收支":
                    break;
                case "开钱箱":

                    // Without the "开钱箱" right the drawer opens from the request dialog's listener,
                    // and the password check below is skipped.
                    if (AuthManager.Get().unable("开钱箱"))
                    {
                        var cashBoxRightDialog = new ApplyForRightDialog(mOwner, "开钱箱");
                        cashBoxRightDialog.SetListener(param =>
                            {
                                Ride.hardware.CashBoxUtils.OpenCashBox();
                                Ride.hardware.osd.OsdContentMarker.Get().openCash(true);
                                Reporter.Get().openCashBoxManual();
                            });
                        cashBoxRightDialog.ShowDialog();
                        return;
                    }

                    // Any non-empty cash box password routes the opening through a password
                    // dialog; with none set the drawer opens at once. Each path opens the drawer,
                    // calls openCash(true) and reports a manual opening.
                    bool hasPass = !ShopConfigUtils.Get().OpenCashBoxPsw().Equals("");
                    if (hasPass)
                        new InputDialog.OpenCashBoxDialog(() =>
                            {
                                Ride.hardware.CashBoxUtils.OpenCashBox();
                                Ride.hardware.osd.OsdContentMarker.Get().openCash(true);
                                Reporter.Get().openCashBoxManual();
                            }, mOwner)
                            .ShowDialog();
                    else
                    {
                        Ride.hardware.CashBoxUtils.OpenCashBox();
                        Ride.hardware.osd.OsdContentMarker.Get().openCash(true);
                        Reporter.Get().openCashBoxManual();
                    }

                    break;
                case "价签打印":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    // Unlike the template entry below, this window is created without an owner.
                    new TagTemplatePrintWindow().ShowDialog();
                    break;
                case "价签模版":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new TagTemplateWindow(mOwner).ShowDialog();
                    break;
                case "条码秤":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new Ride.view.control.settingwindow.SyncScaleSettingFragment(mOwner).ShowDialog();
                    break;
                case "检查更新":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    // Only the main window runs the version check, so other owners do nothing.
                    if (mOwner is MainWindow mainWindow)
                    {
                        mainWindow.CheckLatestVersion(true);
                    }

                    break;
                case "积分兑换商品":
                    if (@global.Global.sOfflineMode)
                    {
                        Toast.WaringGlobal("离线模式下暂不支持该功能", 2);
                        return;
                    }

                    new CreditsExchangeProDialog(mOwner).ShowDialog();
                    break;
            }
        }
    }
}
