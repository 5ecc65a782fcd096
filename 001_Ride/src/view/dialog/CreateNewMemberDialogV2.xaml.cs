/*
 * A WPF dialog that registers a new member from a phone number, name, card number and password,
 * then either stops at a common grade or goes on to buy a Plus upgrade. InitData keeps at most
 * three payment methods and registers hotkeys. InitView wires list clicks, arrow-key focus moves
 * and the on-screen keyboard target. AfterInit loads grades and Plus options from the server.
 * Submitting posts a create request. A common member is then offered a recharge, while a Plus
 * member is upgraded by direct payment or through a code-scan payment dialog. mIsPaying blocks
 * repeat payments and makes closing ask for confirmation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using HandyControl.Controls;
using Newtonsoft.Json;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.Resources;
using Ride.util;
using Ride.view.control.keyboard;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using DataGrid = System.Windows.Controls.DataGrid;
using Keyboard = Ride.util.Keyboard;
using ListBox = System.Windows.Controls.ListBox;
using Point = System.Windows.Point;
using TextBox = System.Windows.Controls.TextBox;
using ToolTip = System.Windows.Controls.ToolTip;
using UserControl = System.Windows.Controls.UserControl;
using Window = System.Windows.Window;
using Ride.module.order.model;

namespace Ride.view.dialog
{
    /// <summary>
    /// CreateNewMemberDialogV2.xaml 的交互逻辑
    /// </summary>
    public partial class CreateNewMemberDialogV2 : BaseDialog, KeyboardEventListener
    {
        private Action<String> mAction;

        string startTime;
        /// <summary>
        /// Expiry date picked in dpEndTime, formatted by DateUtils.SimpleFormat; it is sent as
        /// expire_time when the member is created, or as an empty string if nothing was picked.
        /// </summary>
        string endTime;

        /// <summary>
        /// False means the password box is masked; each click on gShowPsd flips it and reapplies
        /// the matching box style.
        /// </summary>
        bool mIsShowPsd = false;

        /// <summary>
        /// Set just before any upgrade request and cleared on failure, on success or when the
        /// code-scan payment dialog closes; while it is true a second upgrade is refused and
        /// closing the window asks for confirmation.
        /// </summary>
        bool mIsPaying;

        /// <summary>
        /// Common grade currently chosen. Its price index is shown in both modes, and its id, index
        /// and discount rate go into the create request.
        /// </summary>
        Grade nowGrade { get; set; }=null;

        /// <summary>
        /// Plus option currently chosen; after the options load, the first one becomes the default.
        /// </summary>
        PlusConfig nowPlusConfig { get; set; } = null;

        List<Grade> memberGradeList { get; set; }

        /// <summary>
        /// Filled from the create response only when Plus mode is active. Once set, a later submit
        /// in Plus mode skips creation and retries just the upgrade, so the same member is not
        /// registered twice.
        /// </summary>
        Member mMember = null;

        /// <summary>
        /// Which tab is active; it decides which labels are shown and whether a successful create
        /// continues to the upgrade.
        /// </summary>
        bool IsPlusVip;

        List<PlusConfig> mListPlusConfig;

        /// <summary>
        /// Input that the on-screen keyboard writes into and F11 clears; it starts at the phone box
        /// and follows focus through TboxOnGotFocus.
        /// </summary>
        TextBox mTextBox;

        public CreateNewMemberDialogV2(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected List<PayItemModel> mListPayItem;
        /// <summary>
        /// Payment method currently marked Selected; the upgrade sends its Name as payType and uses
        /// it to choose between direct payment and code-scan payment.
        /// </summary>
        protected PayItemModel mCurPayItem;
        protected override void InitData()
        {
            memberGradeList = new List<Grade>();
            mListPlusConfig = new List<PlusConfig>();
            mListPayItem = new List<PayItemModel>();
            enableHotKeyFuse = false;
            // Only the first three payment methods are kept, so only three pay hotkeys exist.
            mListPayItem = new List<PayItemModel>(BsDataProvider.GetPayItemList());
            if (mListPayItem.Count > 3)
            {
                mListPayItem.RemoveRange(3, mListPayItem.Count - 3);
            }
            Map<Key, Action> hotKeyAction = new Map<Key, Action>();
            foreach (var item in mListPayItem)
            {
                // Each payment method's own hotkey selects it; REPLACE means a later item with the
                // same key overrides an earlier one.
                hotKeyAction.Put(item.HotKey, (() => SelectPayItem(item)), KeyAlreadyExistAction.REPLACE);
            }
            hotKeyAction.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE); //ESC关闭窗口
            hotKeyAction.Put(Key.Enter, OnSubmit, KeyAlreadyExistAction.REPLACE);
            hotKeyAction.Put(Key.F11, OnClickFunctionButton, KeyAlreadyExistAction.REPLACE); //清空当前输入框内容
            hotKeyAction.Put(Key.Tab, ChangeSelectedType, KeyAlreadyExistAction.REPLACE); //TAB切换会员类型
            HotKeyManager.Get().Register(this, hotKeyAction);
            // Routes the on-screen keyboard's key presses to the KeyboardEventListener methods at
            // the end of this class.
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空(F11)");
        }
        

        public override void InitView()
        {
            // The password starts masked, matching mIsShowPsd being false.
            SetPswType();
            ViewOnClick.OnClickDown(ClickClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(bdCommonVip, (sender, args) =>
            {
                SelectedCommonVip();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(bdPlusVip, (sender, args) =>
            {
                SelectedPlusVip();
                args.Handled = true;
            });
            // Finds the list item under the click and ignores clicks that fall outside any item.
            // Labels are refreshed even when the already selected grade is clicked again, which
            // SelectionChanged alone would not report.
            lvGrade.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                var item = ItemsControl.ContainerFromElement(lvGrade, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null)
                    return;

                item.IsSelected = true;

                if (item.DataContext is Grade grade)
                {
                    nowGrade = grade;
                    SeletMemberGrade();
                }
                e.Handled = true;
            };
            // Same click handling for the Plus list; unlike its SelectionChanged handler, it
            // refreshes the Plus labels without checking IsPlusVip.
            ListPlusConfig.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                var item = ItemsControl.ContainerFromElement(ListPlusConfig, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null)
                    return;

                item.IsSelected = true;

                if (item.DataContext is PlusConfig plus)
                {
                    nowPlusConfig = plus;
                    SeletMemberGradeV2();
                }
                e.Handled = true;
            };
            lvGrade.SelectionChanged += (sender, args) =>
            {
                object tItem = lvGrade.SelectedItem;
                if (tItem is Grade grade)
                {
                    nowGrade = grade;
                    SeletMemberGrade();
                }
                args.Handled = true;
            };
            ListPlusConfig.SelectionChanged += (sender, args) =>
            {
                object tItem = ListPlusConfig.SelectedItem;
                if (tItem is PlusConfig plus)
                {
                    nowPlusConfig = plus;
                    // Labels change only on the Plus tab, so the default selection made after
                    // loading does not overwrite the common-grade discount shown on the other tab.
                    if (IsPlusVip) SeletMemberGradeV2();
                }
                args.Handled = true;
            };
            ListPayItem.PreviewMouseLeftButtonUp += (o, e) =>
            {
                var item = ItemsControl.ContainerFromElement(ListPayItem, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                if (item.DataContext is PayItemModel payItem) SelectPayItem(payItem);
                e.Handled = true;
            };
            ViewOnClick.OnClickDown(gShowPsd, (sender, args) =>
            {
                mIsShowPsd = !mIsShowPsd;
                if (mIsShowPsd)
                {
                    ClearPswType();
                }
                else
                {
                    SetPswType();
                }
                args.Handled = true;
            });
            dpEndTime.SelectedDateChanged += (sender, args) =>
            {
                // Only a real DateTime from AddedItems updates endTime; clearing the picker leaves
                // the previous value.
                if (args.AddedItems.Count > 0 && args.AddedItems[0] is DateTime time)
                {
                    endTime = DateUtils.SimpleFormat(time);
                }
            };

            // Up and Down arrows move focus in the order phone, name, card number, password, then
            // the grade list or the Plus list, depending on IsPlusVip. The key is read from
            // Keyboard state rather than e.Key, and e is not marked handled.
            tbVipName.PreviewKeyDown += (s, e) =>
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Up))
                    tbCellPhoneNumber.Focus();
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Down))
                    tbVipNumber.Focus();
            };
            tbCellPhoneNumber.PreviewKeyDown += (s, e) =>
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Down))
                    tbVipName.Focus();
            };
            tbVipNumber.PreviewKeyDown += (s, e) =>
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Up))
                    tbVipName.Focus();
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Down))
                    pbPassword.Focus();
            };
            pbPassword.PreviewKeyDown += (s, e) =>
            {
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Up))
                    tbVipNumber.Focus();
                if (System.Windows.Input.Keyboard.IsKeyDown(Key.Down))
                {
                    if (IsPlusVip)
                    {
                        ListPlusConfig.Focus();
                    }
                    else
                    {
                        lvGrade.Focus();
                    }
                }
            };

           

            // The list shows the shared model objects, so the Selected flags set by SelectPayItem
            // appear after each Refresh.
            ListPayItem.ItemsSource = mListPayItem;
            ListPayItem.Items.Refresh();
            // The first payment method is the default, so at least one must exist or the index
            // throws.
            SelectPayItem(mListPayItem[0]);

            //初始化光标在手机号输入框
            tbCellPhoneNumber.Focus();

            // The card number and phone boxes accept only digit input.
            tbVipNumber.PreviewTextInput += PreviewTextInput;
            tbCellPhoneNumber.PreviewTextInput += PreviewTextInput;
            mTextBox = tbCellPhoneNumber;
            tbCellPhoneNumber.GotFocus += TboxOnGotFocus;
            tbVipName.GotFocus += TboxOnGotFocus;
            tbVipNumber.GotFocus += TboxOnGotFocus;
            pbPassword.GotFocus += TboxOnGotFocus;
        }

        /// <summary>
        /// All four inputs, pbPassword included, are registered here, so each must be a TextBox for
        /// this cast to succeed.
        /// </summary>
        private void TboxOnGotFocus(object sender, RoutedEventArgs e)
        {
            var textbox = (TextBox)sender;
            mTextBox = textbox;
        }

        protected override void AfterInit()
        {
            //获取会员等级
            HttpRequester.Post<MemberGradeListResult>(ApiClient.GET_MEMBER_GGREAD_LIST, Map(), data =>
            {
                // A response that arrives after the dialog has closed is dropped, so controls of a
                // closed window are never touched.
                if (isClosed) return;
                if (!data.IsSucceed()) return;
                // ItemsSource is bound before the list is reordered, which is why Items.Refresh is
                // called after the move below.
                memberGradeList = data.result.data;
                lvGrade.ItemsSource = memberGradeList;
                // The grade with the fixed common-member name is moved to the front and selected.
                // The break matters because the list is changed during the Where enumeration, and
                // continuing the loop would fail.
                foreach (Grade grade in memberGradeList.Where(grade => grade.vip_name.Equals("普通会员")))
                {
                    memberGradeList.Remove(grade);
                    memberGradeList.Insert(0, grade);
                    lvGrade.SelectedIndex = 0;
                    lvGrade.Items.Refresh();
                    nowGrade = grade;
                    SeletMemberGrade();
                    break;
                }
            });

            string shopId = ShopConfigUtils.Get().GetShop().id;
            var pMap = Map("shopId", shopId);
            // Plus options are requested for the current shop only.
            HttpRequester.Post<GetPlusConfigResult>(ApiClient.GET_PLUSCONFIG, pMap, data =>
            {
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    mListPlusConfig = data.result;
                    ListPlusConfig.ItemsSource = mListPlusConfig;
                    // When any options come back, the first becomes both nowPlusConfig and the
                    // list selection; the labels update only if the Plus tab is already active.
                    if (ListPlusConfig.HasItems)
                    {
                        nowPlusConfig = mListPlusConfig[0];
                        ListPlusConfig.SelectedIndex = 0;
                    }
                }
                else
                {
                    ToastWaring(data.getErrMsg());
                }
            });

        }

        /**
         * 选择支付方式
         */
        private void SelectPayItem(PayItemModel payItem)
        {
            // Clears every Selected flag first so exactly one method is marked, then refreshes the
            // list because the flags are plain field changes.
            mListPayItem.ForEach(p => p.Selected = false);
            payItem.Selected = true;
            mCurPayItem = payItem;
            ListPayItem.Items.Refresh();
        }

        /// <summary>
        /// The Tab hotkey switches between the common and Plus tabs.
        /// </summary>
        private void ChangeSelectedType()
        {
            if (IsPlusVip)
            {
                SelectedCommonVip();
            }
            else
            {
                SelectedPlusVip();
            }
        }

        private void SelectedCommonVip()
        {
            IsPlusVip = false;
            // A 1.5 bottom border underlines the active tab.
            bdCommonVip.BorderThickness = new Thickness(0, 0, 0, 1.5);
            bdPlusVip.BorderThickness = new Thickness(0, 0, 0, 0);
            SeletMemberGrade();
            ListPlusConfig.Visibility = Visibility.Collapsed;
            // Hidden rather than Collapsed keeps the Plus price panel's space in the layout, so
            // the dialog does not resize between tabs.
            spPlusInfo.Visibility = Visibility.Hidden;
            lvGrade.Visibility = Visibility.Visible;
            lvGrade.Focus();
        }


        private void SelectedPlusVip()
        {
            IsPlusVip = true;
            bdCommonVip.BorderThickness = new Thickness(0, 0, 0, 0);
            bdPlusVip.BorderThickness = new Thickness(0, 0, 0, 1.5);
            SeletMemberGradeV2();
            lvGrade.Visibility = Visibility.Collapsed;
            ListPlusConfig.Visibility = Visibility.Visible;
            spPlusInfo.Visibility = Visibility.Visible;
            ListPlusConfig.Focus();
        }

        /// <summary>
        /// 设置密码不可见
        /// </summary>
        private void SetPswType()
        {
            pbPassword.SetValue(InfoElement.PlaceholderProperty, "");
            ViewUtils.SetPasswordType(pbPassword);
        }

        /// <summary>
        /// 设置密码可见
        /// </summary>
        private void ClearPswType()
        {
            pbPassword.SetValue(InfoElement.PlaceholderProperty, "");
            ViewUtils.SetClearPasswordType(pbPassword);
        }

        /// <summary>
        /// The Plus tab mixes sources: the price index comes from the common grade, while the
        /// discount and pay price come from the Plus option. For example, a discount_rate of 0.95
        /// trims to 0.95 and shows as 95%. tbPayPrice is later parsed as the amount to charge.
        /// </summary>
        private void SeletMemberGradeV2()
        {
            tvMemberPriceScheme.Text = "享受会案" + nowGrade?.vip_price_index + "会员价";
            tvMemberDiscount.Text = DecimalUtils.Trim(nowPlusConfig?.discount_rate, 2) * 100 + "%折扣";
            tbPayPrice.Text = nowPlusConfig?.price.Format2();
        }
        /// <summary>
        /// The common tab leaves tbPayPrice untouched, since nothing is paid there.
        /// </summary>
        private void SeletMemberGrade()
        {
            tvMemberPriceScheme.Text = "享受会案" + nowGrade?.vip_price_index + "会员价";
            tvMemberDiscount.Text = DecimalUtils.Trim(nowGrade?.discount_rate, 2) * 100 + "%折扣";
        }

        /**
         * 提交开卡信息
         */
        private void OnSubmit()
        {
            // A phone number and a selected grade in lvGrade are required even in Plus mode,
            // because the member is always created with a common grade before any upgrade.
            if (string.IsNullOrEmpty(tbCellPhoneNumber.Text))
            {
                ToastWaring("手机号不能为空");
                tbCellPhoneNumber.Focus();
                return;
            }
            else if (lvGrade.SelectedItem is Grade)
            {
            }
            else
            {
                ToastWaring("请先选择普通会员等级");
                return;
            }

            GoToCreatVip();
        }

        private void GoToCreatVip()
        {
            // After a create in Plus mode has already succeeded, submitting again goes straight to
            // the upgrade.
            if (mMember != null && IsPlusVip)
            {
                GoToUpgradeVip();
                return;
            }

            string vipNo = tbVipNumber.Text;
            string cellPhoneNumber = tbCellPhoneNumber.Text;
            string name = tbVipName.Text ?? "";
            string psd = pbPassword.Text.NotEmpty() ? pbPassword.Text : "";
            string startDate = startTime.NotEmpty() ? startTime : "";
            string endDate = endTime.NotEmpty() ? endTime : "";

            // The member fields travel as one JSON string inside vip_info, alongside op=create.
            // Fields the dialog does not collect are sent as empty strings, and sex is fixed.
            var map = Map("op", "create");
            var param = new RestSharp.JsonObject
            {
                ["name"] = name,
                ["tel"] = cellPhoneNumber,
                ["vip_no"] = vipNo,
                ["password"] = psd,
                ["start_time"] = startDate,
                ["expire_time"] = endDate,
                ["sex"] = "男",
                ["card_id"] =  "",
                ["land_line"] = "",
                ["id_card"] = "",
                ["birthday"] = "",
                ["vip_price_index"] = nowGrade.vip_price_index,
                ["grade_id"] = nowGrade.id,
                ["p_vip_no"] = "",
                ["discount_rate"] = nowGrade.discount_rate,
                ["son_vip_no"] = "" };
            var q = JsonConvert.SerializeObject(param);
            map.Put("vip_info", q);
            HttpRequester.Post<GetCreateMemberResult>(ApiClient.CREAT_MAMBER_INFO, map, result =>
            {
                if (result.IsSucceed())
                {
                    // In Plus mode the new member is kept and the upgrade starts at once. In
                    // common mode the dialog offers a recharge for the returned vip_no and then
                    // closes.
                    if (IsPlusVip)
                    {
                        mMember = result.result;
                        GoToUpgradeVip();
                    }
                    else
                    {
                        Toast.SuccessGlobal("注册成功");
                        GotoRecharge(result.result.vip_no);
                        Close();
                    }
                    
                }
                else
                {
                    ToastWaring(result.getErrMsg());
                }
                    

            });

        }

        /**
         * 升级为Plus会员
         */
        private void GoToUpgradeVip()
        {
            // Checks run in order: payment method, Plus option, created member, option name and an
            // upgrade already in progress. Only the first failing one is reported.
            if (mCurPayItem == null)
            {
                ToastWaring("未选择支付方式");
                return;
            }
            else if (mListPlusConfig == null || nowPlusConfig == null)
            {
                ToastWaring("请选择Plus升级类型");
                return;
            }
            else if (mMember == null)
            {
                ToastWaring("请先注册会员");
                return;
            }

            string vipName = nowPlusConfig.vip_name;
            string gradeId = nowPlusConfig.grade_id;
            // card_type gets the suffix _card, for example month becomes month_card, which the
            // switch below and the server both use.
            string typeString = nowPlusConfig.card_type + "_card";
            if (vipName.IsEmpty())
            {
                ToastWaring("未选择升级的类型");
                return;
            }
            else if (mIsPaying)
            {
                ToastWaring("正在支付，请稍后");
                return;
            }
            // The amount charged is whatever tbPayPrice shows, trimmed to two decimals. Negative
            // values are refused and zero is allowed.
            var payPrice = new decimal(DecimalUtils.Trim(tbPayPrice.Text, 2));
            if (payPrice < 0)
            {
                ToastWaring("错误的金额");
                return;
            }
            // Days added per card type, for example season_card adds 90. An unknown type adds 0,
            // so the expiry equals the start point.
            int cardCount = typeString switch
            {
                "week_card" => 7,
                "month_card" => 30,
                "season_card" => 90,
                "year_card" => 365,
                "forever_card" => 36500,
                _ => 0,
            };

            //计算充值后的到期时间
            DateTime now = DateTime.Now;
            // An existing Plus expiry that is not in the past becomes the start point, so time is
            // added on top. For example, an expiry two days ahead with month_card gives that
            // expiry plus 30 days; an expired or empty expiry counts from now.
            if (mMember.plus_expire_time.NotEmpty())
            {
                // ParseExact throws if the stored expiry is in any other format.
                DateTime expireTime = DateTime.ParseExact(mMember.plus_expire_time, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

                if (!(expireTime.CompareTo(now) < 0)) now = expireTime;
            }

            var endDate = now.AddDays(cardCount);

            // The flag is raised before either request is sent, so a second Enter press during the
            // request is refused.
            mIsPaying = true;
            string cardNo = mMember.getCardNo();
            string shopId = ShopConfigUtils.Get().GetShop().id;
            // Formatted with the F fixed-point specifier before being sent as price.
            var payPriceString = payPrice.ToString("F");
            var map = Map("vip_no", cardNo);
            map.Put("price", payPriceString);
            map.Put("card_type", typeString);
            map.Put("nick_name", vipName);
            map.Put("grade_id", gradeId);
            map.Put("channel", "3");
            map.Put("shopId", shopId);
            map.Put("remark", "");
            map.Put("payType", mCurPayItem.Name);
            map.Put("expire_time", endDate.ToString("yyyy-MM-dd"));


            //当支付方式不是刷码支付的时候，直接充值
            if (!mCurPayItem.Name.Equals("刷码支付"))
            {
                HttpRequester.Post<GetUpgradeVipReSult>(ApiClient.CASE_AND_BINK_PAY_FOR_PLUSVIP, map, data =>
                {
                    if (isClosed) return;
                    if (!data.IsSucceed())
                    {
                        mIsPaying = false;
                        ToastWaring(data.getErrMsg());
                        return;
                    }
                    mIsPaying = false;
                    ToastSuccess("操作成功");
                    DelayClose();
                });
                return;
            }

            //根据用户填写的信息请求订单code
            HttpRequester.Post<GetUpgradeVipNo>(ApiClient.PLUS_VIP_BUY_ORDER, map, data =>
            {
                if (isClosed) return;
                if (data.IsSucceed())
                {
                    string orderId = data.result;
                    UpgradeVipMicroPayDialog upgradeDialog = new UpgradeVipMicroPayDialog(orderId, payPrice, cardNo, "", this);
                    upgradeDialog.Closed += (sender, args) =>
                    {
                        mIsPaying = false;
                    };
                    upgradeDialog.SetListener(result =>
                    {
                        string errMsg = result.getErrMsg();
                        // Only the exact success message counts. Any other result is ignored here,
                        // leaving the payment dialog open to handle it.
                        if (!errMsg.Equals("支付成功")) return;
                        mIsPaying = false;
                        ToastSuccess("操作成功");
                        DelayClose();
                    });
                    upgradeDialog.ShowDialog();
                }
                else
                {
                    // A failed order request clears the flag so the user can try again, and the
                    // error is also logged.
                    mIsPaying = false;
                    ToastWaring(data.getErrMsg());
                    LogHelper.Error("升级会员创建订单失败   " + data.getErrMsg());
                    return;
                }
            });
        }


        /// <summary>
        /// Seconds left in the closing countdown. It is never reset, so the countdown runs once: 3,
        /// then the label shows 2 and 1, then the window closes on the third tick.
        /// </summary>
        private int timeCount = 3;

        private bool IsClosing = false;

        /// <summary>
        /// Each call schedules one tick a second later, and each tick schedules the next; a window
        /// closed meanwhile stops the chain.
        /// </summary>
        private void DelayClose()
        {
            PostDelay(() =>
            {
                if (isClosed)
                    return;

                timeCount--;
                if (timeCount <= 0)
                {
                    IsClosing = false;
                    Close();
                    return;
                }

                ClickClose.Text = timeCount + "秒后关闭";

                DelayClose();
            }, 1000, true);
        }


        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // With no payment in progress, closing goes ahead normally.
            if (!mIsPaying) return;

            // The close is cancelled, and the confirmation is shown afterwards rather than inside
            // the closing event. Confirming clears mIsPaying first, so the second Close passes
            // this check.
            e.Cancel = true;
            PostDelay(() =>
            {
                this.AlertDialog("顾客可能正在支付，是否关闭窗口?", () =>
                {
                    mIsPaying = false;
                    Close();
                });
            });
        }



        private void GotoRecharge(string vipNo)
        {
            this.AlertDialog("是否前往充值", () =>
            {
                // On confirmation the member is looked up by card number through the task queue,
                // and the recharge dialog opens with the result.
                TaskManager.Get().Enqueue(new QueryMemberTask(vipNo), result =>
                {
                    new MemberRechargeDialog(null, result.Data).ShowDialog();
                });
            });
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            //正则表达式匹配字符，如果是数字就执行相关操作，不是数字取消相关操作
            e.Handled = new Regex("[^0-9]").IsMatch(e.Text);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // Toast notifications go to this dialog's GrowlPanel only while the dialog is the
            // active window.
            Growl.SetGrowlParent(GrowlPanel, false);
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        #region 找到键盘后的键盘事件

        private void Append(string input)
        {
            // Only single characters are accepted; empty or longer input is ignored.
            if (string.IsNullOrEmpty(input) || input.Length > 1)
            {
                return;
            }

            if (!(mTextBox is TextBox tb))
            {
                return;
            }

            tb.AppendText(input);
            tb.ScrollToEnd();
            // Puts the caret after the new character so the next key press appends in order.
            tb.SelectionStart = tb.Text.Length; //光标末尾

        }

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
            // Simulates a hardware Back key, so it acts on whichever element has keyboard focus
            // rather than on mTextBox.
            Keyboard.Press(Key.Back);
        }

        public void OnClickFunctionButton()
        {
            // Shared by the keyboard's function key and the F11 hotkey; it clears only the current
            // target input.
            mTextBox?.Clear();
        }

        public void OnClickConfirm()
        {
            // The keyboard's confirm key behaves like the Enter hotkey.
            OnSubmit();
        }
        #endregion
    }
}
