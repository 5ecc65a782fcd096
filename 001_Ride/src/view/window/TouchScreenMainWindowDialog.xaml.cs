/*
 * Sets up the touch-screen cashier window: InitView attaches click, key, mouse and size handlers
 * to the window's controls and then picks a starting layout. Most handlers mark their event
 * handled and call an order, menu, paging or search action on the window. When Debug.isLorvaNor is
 * set, a second group of bottom buttons and search-as-you-type is wired; otherwise the stored
 * TouchMainSetting mode chooses the layout. SetMenuStyle keeps one bottom-menu button highlighted.
 * Three top-bar handlers share isDragging and startPoint to let the window be dragged.
 * OnclickProsetMode switches to the preset layout and, through ToLoad, fills mPresetProducts from
 * local storage and pages it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using log4net;
using RestSharp;
using Ride.module.other;
using Ride.module.product;
using Ride.module.product.model;
using Ride.Resources;
using Ride.util;
using Ride.view.dialog;
using Newtonsoft.Json.Linq;
using Ride.module.setting;
using Ride.net.result;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.view.dialog.InputDialog;
using Ride.module.order;
using System.Windows.Input;
using Ride.hardware;
using Ride.module.hotkey;
using Application = System.Windows.Application;
using TabItem = System.Windows.Controls.TabItem;
using Keyboard = System.Windows.Input.Keyboard;
using Microsoft.Win32;
using Ride.view.model;
using Ride.view.control;
using System.Windows.Media;
using System.Windows.Interop;
using Ride.net.websocket;
using Ride.hardware.scale;
using Ride.view.converter;
using System.IO;
using ZXing;
using ZXing.QrCode;
using Ride.view.control.keyboard;
using Ride.net;
using HandyControl.Data;

namespace Ride.view.window
{
    /// <summary>
    /// TouchScreenMainWindowDialog.xaml 的交互逻辑
    /// </summary>
    public partial class TouchScreenMainWindowDialog : BaseWindow, WebSocketWatcher, ScaleWeighListener, KeyboardEventListener
    {
        /// <summary>
        /// 初始化界面
        /// </summary>
        public override void InitView()
        {
            // The full-screen call and screen check come first, so SquareScreen is already set
            // when the menu and widths below are built.
            FullScreen(false);
            // 获取屏幕的分辨率
            GetScreenMode();

            // 获取功能菜单数据
            GetMenuList();

            //设置订单栏的宽度
            gLeftArea.Width = Width * 0.35;

            //清空订单
            crlClearOrder.OnClickDown((sender, e) =>
            {
                this.ClearOrder();
                // Marking the click handled stops it from bubbling to parent elements. Every
                // handler in this method ends with this step.
                e.Handled = true;
            });

            //结算按钮
            crlPay.OnClickDown((sender, e) =>
            {
                this.Pay();
                e.Handled = true;
            });
            // borPay is a second way to start the same Pay flow as crlPay.
            borPay.OnClickDown((sender, e) =>
            {
                this.Pay();
                e.Handled = true;
            });

            //挂单
            btnHangup.OnClickDown((sender, e) =>
            {
                // The bottom-menu buttons all follow the same three steps: ViewUtils.Focus on the
                // side menu with -1, SetMenuStyle to highlight this button, and then the action.
                Ride.Resources.ViewUtils.Focus(ListViewMenu, -1);
                SetMenuStyle("挂单");
                this.Hangup();
                e.Handled = true;
            });

            //无码商品
            rbCodeLess.OnClickDown((sender, e) =>
            {
                Ride.Resources.ViewUtils.Focus(ListViewMenu, -1);
                SetMenuStyle("无码商品");
                CodeLess();
                e.Handled = true;
            });

            //关闭页面
            crlExit.OnClickDown((sender, e) =>
            {
                this.OnClickCloseButton();
                e.Handled = true;
            });

            // 点击现金退款
            gCashRefund.OnClickDown((sender, e) =>
            {
                OnClickNewMenu("退货");
                e.Handled = true;
            });

            // 点击三方物流
            gThirdPartyLogistics.OnClickDown((sender, e) =>
            {
                // The pending-orders entry is hidden before the dialog opens. ShowDialog is modal,
                // so it blocks until the logistics dialog closes.
                gThirdPartyLogistics.Visibility = Visibility.Collapsed;
                new ThirdPartyLogisticsDialog(this).ShowDialog();
                e.Handled = true;
            });

            // 窗口关闭按钮
            tpTopInfo.gExit.OnClickDown((sender, e) =>
            {
                // The top bar's close button runs the same close path as crlExit.
                this.OnClickCloseButton();
                e.Handled = true;
            });

            // 最小化窗口
            tpTopInfo.gMinimize.OnClickDown((sender, e) =>
            {
                WindowState = WindowState.Minimized;
                e.Handled = true;
            });


            // These three handlers implement dragging the window by its top bar. Preview events
            // reach the bar before any of its child elements can handle the press.
            tpTopInfo.gTopLeftWidth.PreviewMouseLeftButtonDown += Grid_MouseLeftButtonDown;
            tpTopInfo.gTopLeftWidth.PreviewMouseLeftButtonUp += Grid_MouseLeftButtonUp;
            tpTopInfo.gTopLeftWidth.PreviewMouseMove += Grid_MouseMove;

            tbEmpty.OnClickDown((sender, e) =>
            {
                this.Zero();
                e.Handled = true;
            });

            gZero.OnClickDown((sender, e) =>
            {
                this.RemoveThePeel();
                e.Handled = true;
            });

            #region 底部按钮
            rbDeletePro.OnClickDown((sender, e) =>
            {
                Ride.Resources.ViewUtils.Focus(ListViewMenu, -1);
                SetMenuStyle("删除商品");
                ClickDeletePro();
                e.Handled = true;
            });
            rbCashPay.OnClickDown((sender, e) =>
            {
                Ride.Resources.ViewUtils.Focus(ListViewMenu, -1);
                SetMenuStyle("现金结算");
                OnClickNewMenu("现金结算");
                e.Handled = true;
            });

            gMemberLogin.OnClickDown((sender, e) =>
            {
                OnClickMemberContainer();
                e.Handled = true;
            });

            gLoginOut.OnClickDown((sender, e) =>
            {
                OnClickLoginOutMember();
                e.Handled = true;
            }); 
            #endregion
            

            //进入时根据分类商品个数调整每页的个数
            widthCount = (int)Math.Floor((Width - gLeftArea.Width) / 110) - 2;
            // Worked example of widthCount: with Width 1920 the order area is 1920 * 0.35 = 672,
            // so widthCount = floor((1920 - 672) / 110) - 2 = floor(11.34) - 2 = 9.
            SetWAndHNumber("noskip");

            //菜单选项选中
            ListViewMenu.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                // ContainerFromElement finds the ListBoxItem that holds the clicked element. A
                // click on empty space gives null, and the handler returns without marking the
                // event handled.
                var item = ItemsControl.ContainerFromElement(ListViewMenu, args.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                item.IsSelected = true;
                NewMenuItemModel model = item.DataContext as NewMenuItemModel;
                if (model != null)
                {
                    // Clearing the style puts every bottom-menu button back at full opacity,
                    // because the side menu now holds the selection.
                    SetMenuStyle("");
                    OnClickListViewMenu(model.Name);
                }
                args.Handled = true;
            };

            //按键，键盘按键下上按键
            crlSearch.PreviewKeyDown += (sender, e) =>
            {
                // Keyboard.IsKeyDown reads the live key state, not e.Key. The two checks are
                // independent, so Up and Down held together run both moves.
                if (Keyboard.IsKeyDown(Key.Up))
                {
                    Up();
                    e.Handled = true;
                }
                if (Keyboard.IsKeyDown(Key.Down))
                {
                    Down();
                    e.Handled = true;
                }
            };


            // Quick-menu names arrive through ActionQuickMenuClick and go to the same
            // OnClickNewMenu used by the buttons.
            mQuickMenuEventHandler = new QuickMenuEventHandler(this);
            ActionQuickMenuClick = (name) =>
            {
                OnClickNewMenu(name);
            };

            void setValueMsg(HandyControl.Controls.Badge badge, int isShow)
            {
                // The badge shows only for a positive count. A count of zero or less hides it.
                badge.ShowBadge = isShow > 0;
            }

            tvBadge.ValueChanged += (o, e) =>
            {
                setValueMsg(tvBadge, e.Info);
                e.Handled = true;
            };
            tvBadgeV2.ValueChanged += (o, e) =>
            {
                setValueMsg(tvBadgeV2, e.Info);
                e.Handled = true;
            };

            //更多功能按钮
            crlMenu.OnClickDown((sender, e) =>
            {
                Ride.Resources.ViewUtils.Focus(ListViewMenu, -1);
                SetMenuStyle("功能菜单");
                ShowNewMenuDialog();
                e.Handled = true;
            });

            //向下翻页
            gNext.OnClickDown((sender, e) =>
            {
                GoListBoxNext();
                e.Handled = true;
            });

            //向上翻页
            gGotop.OnClickDown((sender, e) =>
            {
                GoLixtBoxTop();
                e.Handled = true;
            });

            ggLastPageInfo.Click += (sender, args) =>
            {
                this.LastPage();
                args.Handled = true;
            };
            ggNextPageInfo.Click += (sender, args) =>
            {
                this.NextPage();
                args.Handled = true;
            };

            //版本更新按钮
            tpTopInfo.tvVersion.OnClickDown((sender, e) =>
            {
                CheckLatestVersion(true);
                e.Handled = true;
            });

            // 商品数量调试
            tpTopInfo.tvProVerId.OnClickDown((sender, e) =>
            {
                ShowSyncProDialog();
                e.Handled = true;
            });

            // 界面锁定按钮
            tpTopInfo.bdLock.OnClickDown((sender, e) =>
            {
                LockScreen();
                e.Handled = true;
            });
            // 打印订单
            tpTopInfo.bdPrintLastOrder.OnClickDown((sender, e) =>
            {
                // Each click flips the print-on-finish setting. For example, if it was true it
                // becomes false and the icon dims to 0.5; a second click restores true and opacity
                // 1.
                var orderFinishIsPrintReceive = GlobalSetting.Get().DeviceSetting.OrderFinishIsPrintReceive;
                GlobalSetting.Get().DeviceSetting.OrderFinishIsPrintReceive = !orderFinishIsPrintReceive;
                tpTopInfo.bdPrintLastOrder.Opacity = (orderFinishIsPrintReceive) ? 0.5 : 1;
                e.Handled = true;
            });

            tpTopInfo.bdServeInfo.OnClickDown((sender, e) =>
            {
                new InputServeTelDialog("", this).ShowDialog();
                e.Handled = true;
            });

            gMkServev.OnClickDown((sender, e) =>
            {
                MKResult mkResult = Debug.MkResult;
                // With no MkResult, no dialog appears, but the click is still marked handled.
                if (mkResult != null)
                {
                    string message = "公司名称：" + mkResult.C_公司名称
                   + " \r\n联系人：" + mkResult.C_联系人

                   + " \r\n电话：" + mkResult.C_电话;
                    AlertDialog(message, null, null, "确定", "取消", "售后服务人员");
                }
                e.Handled = true;
            });

            tpTopInfo.bdProVerId.OnClickDown((sender, e) =>
            {
                ShowSyncProDialog();
                e.Handled = true;
            });

            gMkSyncPro.OnClickDown((sender, e) =>
            {
                ShowSyncProDialog();
                e.Handled = true;
            });

            // 强制确认收银
            tpTopInfo.bdConfirmPayOrder.OnClickDown((sender, e) =>
            {
                ConfirmPayOrder();
                e.Handled = true;
            });


            // 商品选择模式
            tpTopInfo.gProSelect.OnClickDown((sender, e) =>
            {
                OnclickProSelect();
                e.Handled = true;
            });
            // 预设模式
            tpTopInfo.gProsetMode.OnClickDown((sender, e) =>
            {
                OnclickProsetMode();
                e.Handled = true;
            });


            tpTopInfo.gEnteringPro.OnClickDown((sender, e) =>
            {
                OnclickEnteringPro();
                e.Handled = true;
            });

            //调整键盘与商品列表宽度一致
            var gParent = FullKeyboard.Parent;
            // The keyboard follows its parent's width only when that parent is a Panel. Any other
            // parent leaves FullKeyboard's width unchanged.
            if (gParent is Panel panel)
            {
                panel.SizeChanged += (sender, args) =>
                {
                    var size = args.NewSize;
                    FullKeyboard.Width = size.Width;
                };
            }
            FullKeyboard.ActionFun = (string s) =>
            {
                // Function keys arrive as their label text. A label not listed here does nothing
                // except the focus change below.
                switch (s)
                {
                    case "字母":
                        IsNumberKeyboard = false;
                        break;
                    case "数字":
                        IsNumberKeyboard = true;
                        break;
                    case "退格":
                        // After a backspace the view scrolls to the end and the caret moves to the
                        // end of the text, so new input keeps appending there.
                        BackSpace();
                        crlSearch.ScrollToEnd();
                        crlSearch.SelectionStart = crlSearch.Text.Length;
                        break;
                    case "确定":
                        OnEnter();
                        break;
                    case "清空":
                        crlSearch.Clear();
                        break;
                    case "关闭":
                        // Closing the keyboard also clears SearchMode.
                        SearchMode = "";
                        FullKeyboard.Visibility = Visibility.Collapsed;
                        break;
                }

                // After any function key, focus returns to the order list.
                lvOrderPro.Focus();
            };

            FullKeyboard.ActionInput = (string s) =>
            {
                // 语音话关闭
                mAIRecognitionDialog?.Close();
                // Character keys append to the search text and keep focus in the search box,
                // unlike function keys, which move focus to the order list.
                Append(s);
                crlSearch.Focus();
            };


            gGeneralities.OnClickDown((sender, args) =>
            {
                this.LastFirstClassPage();
                args.Handled = true;
            });
            gNextGeneralities.OnClickDown((sender, args) =>
            {
                this.NextFirstClassPage();
                args.Handled = true;
            });
            gListName.OnClickDown((sender, args) =>
            {
                this.LastSecondClassPage();
                args.Handled = true;
            });
            gNextListName.OnClickDown((sender, args) =>
            {
                this.NextSecondClassPage();
                args.Handled = true;
            });

            cbFullkeyboard.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                // The handler flips IsChecked itself and marks the event handled, so the check
                // box's own click toggle does not also run. IsChecked is a nullable bool, so a
                // null state stays null and counts as unchecked.
                cbFullkeyboard.IsChecked = !cbFullkeyboard.IsChecked;
                FullKeyboard.Visibility = cbFullkeyboard.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
                // The new keyboard state is saved to LocalData. The tile counts are recomputed
                // because the keyboard takes up space.
                LocalData.PutObj("TOUCH_SCREEN_IS_SHOW_FULLKEY_BOARD ", cbFullkeyboard.IsChecked == true);
                SetWAndHNumber("noskip");
                // Only the two product-grid modes are re-paged. Any other NewModel value keeps its
                // current page.
                if (NewModel.Equals("商品选择")) SetProFirstPaging(GetProListByCateId(mCateId));
                if (NewModel.Equals("预设模式")) SetProFirstPaging(mPresetProducts);
                args.Handled = true;
            };
            cbWeigh.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                cbWeigh.IsChecked = !cbWeigh.IsChecked;
                if (cbWeigh.IsChecked == true)
                {
                    LocalData.PutObj("TOUCH_SCREEN_IS_SHOW_WEIGHINT_MODE", true);
                    // The weighing strip is shown or hidden by setting its height to 50 or 0, not
                    // by changing its visibility.
                    gWeighPattern.Height = 50;
                }
                else
                {
                    LocalData.PutObj("TOUCH_SCREEN_IS_SHOW_WEIGHINT_MODE", false);
                    gWeighPattern.Height = 0;
                }
                args.Handled = true;
            };

            // 一级列表
            lbProductGeneralities.PreviewMouseLeftButtonUp += OnMouseLeftButtonDownGeneralities;
            // IClassIsDown is cleared on the bubbling button-up, after the preview handler has
            // already processed the selection.
            lbProductGeneralities.MouseLeftButtonUp += (sender, args) => { IClassIsDown = false; };

            // 二级列表
            lbProductListName.PreviewMouseLeftButtonUp += OnMouseLeftButtonDownListName;
            lbProductListName.MouseLeftButtonUp += (sender, args) => { IIClassIsDown = false; };
            GetProMap();

            // 加载支付动画
            SetPayMonitor();
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空");
            // 初始化收银员
            Staff curStaff = ShopConfigUtils.Get().GetCurStaff();
            // With no current staff, the cashier label keeps whatever text it already had.
            if (curStaff != null) tbStaffNo.Text = "收银员:" + curStaff.no;
            tbModel.Text = "型号:" + GetMachineModel();
            tbSN.Text = "SN:" + DeviceUtils.getSN();
            tvMemberInfo.Text = "会员登录";
            tbThirdPartyLogisticsText.Text = "有待处理订单(" + TouchScreenMainShotCut.Get().ThirdPartyLogistics.ToString() + ")";
            // When the order list has lines, the newest one (the last item) is selected.
            if (lvOrderPro.HasItems) lvOrderPro.SelectedIndex = lvOrderPro.Items.Count - 1;
            // Continuous weighing is marked with a green background on bdContinuousInfo.
            if (ContinuousTakeWeight) bdContinuousInfo.Background = new SolidColorBrush() { Color = Color.FromRgb(81, 187, 123) };

            // 底部菜单的操作按钮
           
            if(Debug.isLorvaNor){
                // This button group is wired only when Debug.isLorvaNor is set. The else branch
                // below instead chooses the starting layout.
                btRufend.OnClickDown((sender, args) =>
                {
                    QuickRefun();
                    args.Handled = true;
                });
                //折扣
                btDiscount.OnClickDown((sender, args) =>
                {
                    OnEditProDiscount();
                    args.Handled = true;
                });
                //价格
                btEditPrice.OnClickDown((sender, args) =>
                {
                    OnEditProPrice();
                    args.Handled = true;
                });
                btClear.OnClickDown((sender, args) =>
                {
                    this.ClearOrder();
                    args.Handled = true;
                });
                btDelectedPro.OnClickDown((sender, args) =>
                {
                    ClickDeletePro();
                    args.Handled = true;
                });
                btDelected.OnClickDown((sender, args) =>
                {
                    ClickDeletePro();
                    args.Handled = true;
                });
                btHangup.OnClickDown((sender, args) =>
                {
                    this.Hangup();
                    args.Handled = true;

                });

                imgDown.OnClickDown((sender, e) =>
                {
                    GoListBoxNext();
                    e.Handled = true;
                });
                imgUp.OnClickDown((sender, e) =>
                {
                    GoLixtBoxTop();
                    e.Handled = true;
                });

                bdCreatePro.OnClickDown((sender, e) =>
                {
                    OnClickNewMenu("新增商品");
                    e.Handled = true;
                });
                bdSettlement.OnClickDown((sender, e) =>
                {
                    this.Pay();
                    e.Handled = true;
                });

               
                
                spOrderPayInfo.OnClickDown((sender, e) =>
                {
                    this.Pay();
                    e.Handled = true;
                });

                gMkMoreFunc.OnClickDown((sender, e) =>
                {
                    ShowNewMenuDialog();
                    e.Handled = true;
                });
                gMkCreatMember.OnClickDown((sender, e) =>
                {

                    AddNewMember();
                    e.Handled = true;

                });
                gMkOrderLisst.OnClickDown((sender, e) =>
                {
                    mQuickMenuEventHandler?.Handle("历史订单");
                    e.Handled = true;
                });
                gMkHand.OnClickDown((sender, e) =>
                {
                    // Unlike the order-list button, this call and the cash-box call use
                    // mQuickMenuEventHandler without a null check. It is assigned earlier in this
                    // method, so it is set by the time these run.
                    mQuickMenuEventHandler.Handle("交接班");
                    e.Handled = true;
                });
                gMkOpenCasebox.OnClickDown((sender, e) =>
                {
                    mQuickMenuEventHandler.Handle("开钱箱");
                    e.Handled = true;
                });
                gMkPrintLast.OnClickDown((sender, e) =>
                {
                    OnClickListViewMenu("重打单");
                    e.Handled = true;
                });
                bdCodeLess.OnClickDown((sender, e) =>
                {
                    CodeLess();
                    e.Handled = true;
                });
                btSearch.OnClickDown((sender, e) =>
                {
                    //调用扫码
                    var txt = crlSearch.Text;
                    // An empty search box makes the search button do nothing apart from marking
                    // the click handled.
                    if (string.IsNullOrEmpty(txt))
                    {
                        e.Handled = true;
                        return;
                    }

                    FindProByCode(txt, false);
                    // After the lookup, the scan-timing state and the buffered code are reset, and
                    // the box is cleared, so the next entry starts fresh.
                    isFirstInputTime = true;
                    firstInputTime = 0;
                    mProCode = "";
                    crlSearch.Clear();
                    e.Handled = true;
                });
                imgShowKeyBoard.OnClickDown((sender, e) =>
                {
                    // Toggles the on-screen keyboard, then recomputes the tile counts and re-pages
                    // the current category to fit the new space.
                    FullKeyboard.Visibility = FullKeyboard.Visibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed;
                    SetWAndHNumber("noskip");
                    SetProFirstPaging(GetProListByCateId(mCateId));
                    e.Handled = true;
                });

                SearchMode = "助记码搜索";
                // In this branch, searching by mnemonic code runs on every text change through
                // SearchTextChange.
                crlSearch.TextChanged += SearchTextChange;
            }
            else
            {
                // Any stored mode other than the two named ones, including an empty one, falls
                // through to product selection.
                var selectedModel = GlobalSetting.Get().TouchMainSetting.SelectedModel;
                switch(selectedModel)
                {
                    case "录入商品":
                        OnclickEnteringPro();
                        break;
                    case "预设模式":
                        OnclickProsetMode();
                        break;
                    case "商品选择":
                    default:
                        OnclickProSelect();
                        break;
                }

                //监听内容区的Grid响应变化事件
                var window = Window.GetWindow(this);
                // selectedModel is captured once here. Resizes therefore use the mode chosen at
                // startup, not later switches: at width 1280 the order area becomes 448 in preset
                // or selection mode and 896 otherwise.
                window.SizeChanged += (sender, args) =>
                {
                    var size = args.NewSize;
                    if (selectedModel.EqualsAnyOne("预设模式", "商品选择")){
                        gLeftArea.Width = size.Width * 0.35;
                    }else{
                        gLeftArea.Width = size.Width * 0.7;
                    }

                };
            }
        }

        /// <summary>
        /// Marks the chosen bottom-menu button: it stays fully opaque and the others are dimmed.
        /// An empty name, or a name that is not one of these buttons, shows all of them normally.
        /// </summary>
        private void SetMenuStyle(string name)
        {
            // The map is rebuilt on every call, and it lists exactly the five buttons that can be
            // highlighted.
            var menus = new Dictionary<string, UIElement>
            {
                { "挂单", btnHangup },
                { "无码商品", rbCodeLess },
                { "删除商品", rbDeletePro },
                { "现金结算", rbCashPay },
                { "功能菜单", crlMenu }
            };
            bool selected = menus.ContainsKey(name);
            foreach (var menu in menus)
            {
                // For example, SetMenuStyle("挂单") leaves btnHangup at 1 and dims the other four to
                // 0.4. An empty or unknown name matches no key, so all five stay at 1.
                menu.Value.Opacity = !selected || menu.Key.Equals(name) ? 1 : 0.4;
            }
        }

        /// <summary>
        /// Registered for every element in the constructor, so a release anywhere ends a drag of the
        /// window by its top bar, even when the pointer has left the bar.
        /// </summary>
        private void GlobalPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            isDragging = false;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button press starts a drag, and it records the grab point relative to
            // the window.
            if (e.ChangedButton != MouseButton.Left) return;
            isDragging = true;
            startPoint = e.GetPosition(this);
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            if (!isDragging) return;
            Point currentPoint = e.GetPosition(this);
            // The position is window-relative, so the point under the cursor stays fixed while
            // dragging.
            Left += currentPoint.X - startPoint.X;
            Top += currentPoint.Y - startPoint.Y;
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button over the bar ends the drag.
            isDragging = false;
        }

        /// <summary>
        /// 商品一级分类
        /// </summary>
        private void OnMouseLeftButtonDownGeneralities(object sender, MouseButtonEventArgs e)
        {
            // Clicks outside any item return early without marking the event handled. Items whose
            // data is not a ProGeneralities are selected but trigger no category change.
            if (!(ItemsControl.ContainerFromElement(lbProductGeneralities, e.OriginalSource as DependencyObject) is ListBoxItem item)) return;
            item.IsSelected = true;
            if (item.DataContext is ProGeneralities proGeneralities) OnClickProGeneralitiesTypeName(proGeneralities);
            e.Handled = true;
        }

        /// <summary>
        /// 商品二级分类
        /// </summary>
        private void OnMouseLeftButtonDownListName(object sender, MouseButtonEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lbProductListName, e.OriginalSource as DependencyObject) is ListBoxItem item)) return;
            item.IsSelected = true;
            // Only items bound to a Cate open that second-level category.
            if (item.DataContext is Cate cate) OnClickProTypeName(cate);
            e.Handled = true;
        }

        public void GetScreenMode()
        {
            var primaryScreen = System.Windows.Forms.Screen.PrimaryScreen;
            var width = primaryScreen.Bounds.Width;   //总的宽度
            var height = primaryScreen.Bounds.Height;   //项目高度
            // Both sizes are whole pixels, so the tolerance check holds only for a primary screen
            // of exactly 1024 by 768.
            SquareScreen = Math.Abs(height - 768) < 1 && Math.Abs(width - 1024) < 1;
        }

        //设置助记码模式
        public void SetMnemonicCodeMode()
        {
            SetMenuStyle("");
            // If no scanned item is named 助记码, index stays -1 and the side-menu selection is
            // cleared. If several items match, the last one scanned wins.
            int index = -1;
            ItemCollection items = ListViewMenu.Items;
            for (int i = 0; i < items.Count - 1; i++)
            {
                object item = items[i];
                if (item is NewMenuItemModel model)
                {
                    if (model.Name == "助记码")
                    {
                        index = i;
                    }
                }
            }
            ListViewMenu.SelectedIndex = index;
        }

        // 打开预设商品界面
        private void OnclickProsetMode()
        {
            // NewModel is set before the guard. If bProsetMode is already visible, the method
            // returns and leaves the layout and product list unchanged.
            NewModel = "预设模式";
            if(tpTopInfo.bProsetMode.Visibility==Visibility.Visible) return;
            tpTopInfo.OnClickModel(NewModel);
            // The preset layout uses the same 35% order-area width as product selection.
            gLeftArea.Width = this.Width * 0.35;
            gEnteringProTotil.Visibility = Visibility.Collapsed;
            gEnteringProPayAndNum.Visibility = Visibility.Collapsed;
            gMemberLogin.Visibility = Visibility.Collapsed;
            gNextGeneralities.Visibility = Visibility.Collapsed;
            gGeneralities.Visibility = Visibility.Collapsed;
            gListName.Visibility = Visibility.Collapsed;
            gNextListName.Visibility = Visibility.Collapsed;
            lbProductListName.Visibility = Visibility.Collapsed;
            lbProductGeneralities.Visibility = Visibility.Collapsed;
            gWeigh.Visibility = Visibility.Collapsed;
            productMapBar.Visibility = Visibility.Visible;
            gProSelectTotil.Visibility = Visibility.Visible; 
            gFullkeyboard.Visibility = Visibility.Visible;
            // The full keyboard reappears only if its check box is checked. Its container was just
            // made visible, so the check box alone decides.
            if (cbFullkeyboard.IsChecked.HasValue && cbFullkeyboard.IsChecked.Value
                                                  && gFullkeyboard.Visibility == Visibility.Visible) FullKeyboard.Visibility = Visibility.Visible;
            // The preset layout uses a 40-point font for changePrice.
            changePrice.FontSize = 40;
            SetWAndHNumber("noskip");
            ToLoad();
            // The page index is reset after ToLoad has already paged the preset list.
            nowPage = 0;

        }

        private void ToLoad(){
           // The preset list is stored as JSON under SET_PRESET_PRODUCT, with an empty string as
           // the default. A null parse result becomes an empty list, so the loop simply runs zero
           // times.
           var  str = JsonUtils.FromJson<List<PresetProduct>>(LocalData.Get("SET_PRESET_PRODUCT", ""), false)??new List<PresetProduct>();
            // mPresetProducts is cleared before refilling, so repeated mode switches do not stack
            // duplicate tiles.
            mPresetProducts.Clear();
            foreach (PresetProduct presetProduct in str)
            {
               // Each stored bar code is looked up in ProPool, and the callback adds only the
               // first product in the result's list.
               ProPool.Get().FindProByCode(presetProduct.bar_code, result=>mPresetProducts.Add(result.Data.ProList[0]));
            }  
            // The first page is built from whatever mPresetProducts holds when this line runs.
            SetProFirstPaging(mPresetProducts);
        }

    }

}
