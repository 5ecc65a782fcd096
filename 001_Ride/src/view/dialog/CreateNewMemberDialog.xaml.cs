/*
 * A WPF dialog that collects a new member's details, loads the member grades from the server and
 * posts a create request. InitData binds Escape and Enter, InitView wires the click,
 * keyboard-navigation and digit-only input handlers, and AfterInit fetches the grades and
 * preselects the one named "普通会员". Picking a grade in the popup list sets nowGrade and refreshes
 * the grade labels through SeletMemberGrade. OnSubmit checks the phone and grade, then
 * GoToCreatVip sends the form as JSON and, on success, offers to open the recharge dialog for the
 * returned member number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Newtonsoft.Json;
using RestSharp;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control;
using Keyboard = System.Windows.Input.Keyboard;


namespace Ride.view.dialog
{
    /// <summary>
    /// CreateNewMemberDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CreateNewMemberDialog : BaseDialog
    {
        /// <summary>
        /// Filled only by the date pickers' change handlers, in DateUtils.SimpleFormat form; they
        /// stay null until a date is picked, and GoToCreatVip sends an empty string unless NotEmpty
        /// reports a value.
        /// </summary>
        private string startTime;
        private string endTime;
        public List<Grade> memberGradeList{ get; set; }
        /// <summary>
        /// Stays null until AfterInit preselects a grade or the user picks one; OnSubmit refuses to
        /// submit while it is null, and SeletMemberGrade reads it without a check, so call that
        /// method only after setting it.
        /// </summary>
        public Grade nowGrade { get; set; } = null;
        public CreateNewMemberDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }
        protected override void InitData()
        {
            memberGradeList = new List<Grade>();
            enableHotKeyFuse = false;
            Map<Key, Action> keyMap = new Map<Key, Action>();
            keyMap.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            // Enter runs the same validation path as the Enter button, so submitting from the
            // keyboard is checked the same way.
            keyMap.Put(Key.Enter, OnSubmit, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, keyMap);
        }
        public override void InitView()
        {
            ViewOnClick.OnClickDown(ClickClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            btEsc.Click += (sender, args) =>
            {
                Close();
                args.Handled = true;
            };
            btEnter.Click += (sender, args) =>
            {
                OnSubmit();
                args.Handled = true;
            };
            ViewOnClick.OnClickDown(gMemberGrade, (sender, args) =>
            {
                // Toggles the grade popup; it opens only when the list has items, then focuses the
                // list and selects the first grade so arrow keys start from the top.
                if (Pop.IsOpen)
                {
                    Pop.IsOpen = false;
                }
                else
                {
                    if (!lvGrade.HasItems) return;
                    Pop.IsOpen = true;
                    lvGrade.Focus();
                    lvGrade.SelectedIndex = 0;
                }
                args.Handled = true;
            });
            lvGrade.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                // ContainerFromElement walks up from the clicked element to its ListBoxItem; a
                // click that lands outside any item yields null and is ignored without marking the
                // event handled.
                var item = ItemsControl.ContainerFromElement(lvGrade, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null)
                    return;
                item.IsSelected = true;
                var curGrade = item.DataContext as Grade;
                if (curGrade != null)
                {
                    Pop.IsOpen = false;
                    nowGrade = curGrade;
                    SeletMemberGrade();
                }
                e.Handled = true;
            };
            cbBoy.Click += (sender, e) =>
            {
                // The two checkboxes behave like a radio pair: clicking the already checked box
                // would clear it, so it is rechecked and the handler returns, while checking one
                // box clears the other.
                if (cbBoy.IsChecked == false)
                {
                    cbBoy.IsChecked = true;
                    return;
                }
                cbGirl.IsChecked = false;
                e.Handled = true;
            };
            cbGirl.Click += (sender, e) =>
            {
                if (cbGirl.IsChecked == false)
                {
                    cbGirl.IsChecked = true;
                    return;
                }
                cbBoy.IsChecked = false;
                e.Handled = true;
            };
            dpStaryTime.SelectedDateChanged += (sender, args) =>
            {
                // AddedItems is empty when the date is cleared, in which case startTime keeps its
                // previous value.
                if (args.AddedItems.Count > 0 && args.AddedItems[0] is DateTime nowDate)
                {
                    startTime = DateUtils.SimpleFormat(nowDate);
                }
            };
            dpEndTime.SelectedDateChanged += (sender, args) =>
            {
                if (args.AddedItems.Count > 0 && args.AddedItems[0] is DateTime nowDate)
                {
                    endTime = DateUtils.SimpleFormat(nowDate);
                }
            };
            tbVipName.PreviewKeyDown += (sender, e) =>
            {
                // Up and Down move focus through name, member number, phone, password and the date
                // pickers; Up on the name field refocuses its own editor, so focus stays there.
                if (Keyboard.IsKeyDown(Key.Up)) tbVipName.etPropValue.Focus();
                if (Keyboard.IsKeyDown(Key.Down)) tbVipNumber.etPropValue.Focus();
            };
            tbCellPhoneNumber.PreviewKeyDown += (sender, e) =>
            {
                if (Keyboard.IsKeyDown(Key.Up)) tbVipNumber.etPropValue.Focus();
                if (Keyboard.IsKeyDown(Key.Down)) pbPassword.etPropValue.Focus();
            };
            tbVipNumber.PreviewKeyDown += (sender, e) =>
            {
                if (Keyboard.IsKeyDown(Key.Up)) tbVipName.etPropValue.Focus();
                if (Keyboard.IsKeyDown(Key.Down)) tbCellPhoneNumber.etPropValue.Focus();
            };
            dpStaryTime.PreviewKeyDown += (sender, e) =>
            {
                // In the date pickers, Left and Right switch between start and end date, while
                // Down, and the arrow pointing toward the picker itself, refocus the same picker.
                if (Keyboard.IsKeyDown(Key.Up)) pbPassword.etPropValue.Focus();
                if (Keyboard.IsKeyDown(Key.Down)) dpStaryTime.Focus();
                if (Keyboard.IsKeyDown(Key.Left)) dpStaryTime.Focus();
                if (Keyboard.IsKeyDown(Key.Right)) dpEndTime.Focus();
            };
            pbPassword.PreviewKeyDown += (sender, e) =>
            {
                if (Keyboard.IsKeyDown(Key.Up)) tbCellPhoneNumber.etPropValue.Focus();
                if (Keyboard.IsKeyDown(Key.Down)) dpStaryTime.Focus();
            };
            dpEndTime.PreviewKeyDown += (sender, e) =>
            {
                if (Keyboard.IsKeyDown(Key.Up)) pbPassword.etPropValue.Focus();
                if (Keyboard.IsKeyDown(Key.Down)) dpEndTime.Focus();
                if (Keyboard.IsKeyDown(Key.Left)) dpStaryTime.Focus();
                if (Keyboard.IsKeyDown(Key.Right)) dpEndTime.Focus();
            };
            tbVipNumber.PreviewTextInput += PreviewTextInput;
            tbCellPhoneNumber.PreviewTextInput += PreviewTextInput;
            // Focus starts on the phone field, the one field OnSubmit requires.
            tbCellPhoneNumber.etPropValue.Focus();
        }
        protected override void AfterInit()
        {
            HttpRequester.Post<MemberGradeListResult>(ApiClient.GET_MEMBER_GGREAD_LIST, Map(), data =>
            {
                // The response can arrive after the dialog has closed, so it is dropped then. On
                // failure the list stays empty, the popup cannot open and nowGrade stays null, so
                // submit is blocked.
                if (isClosed) return;
                if (!data.IsSucceed()) return;
                memberGradeList = data.result.data;
                lvGrade.ItemsSource = memberGradeList;
                // The break keeps only the first grade with that name; if none matches, no grade
                // is preselected and the user must pick one.
                foreach (var grade in memberGradeList.Where(grade => grade.vip_name.Equals("普通会员")))
                {
                    nowGrade = grade;
                    SeletMemberGrade();
                    break;
                }
            }, null);
        }
        public void SeletMemberGrade()
        {
            tvMemberGrade.Text = nowGrade.vip_name;
            tvMemberPriceScheme.PropValue = "享受会案" + nowGrade.vip_price_index + "会员价";
            // Shows the rate as a percentage: if Trim returns 0.85, this displays "85%".
            tvMemberDiscount.PropValue = (DecimalUtils.Trim(nowGrade.discount_rate, 2) * 100f).ToString() + "%";
        }
        public void SelectBoy()
        {
            cbGirl.IsChecked = false;
            cbBoy.IsChecked = true;
        }
        public void SelectGirl()
        {
            cbBoy.IsChecked = false;
            cbGirl.IsChecked = true;
        }
        /// <summary>
        /// Only the phone number and a chosen grade are checked here; every other field may be empty.
        /// </summary>
        public void OnSubmit()
        {
            if (String.IsNullOrEmpty(tbCellPhoneNumber.PropValue))
            {
                ToastWaring("手机号不能为空", 2);
            }
            else if (nowGrade == null)
            {
                ToastWaring("请选择会员等级", 2);
            }
            else GoToCreatVip();
        }
        private void GoToCreatVip()
        {
            var vipName = tbVipName.PropValue ?? "";
            // OnSubmit has already rejected an empty phone, so this normally keeps the typed
            // value.
            var vipTel = tbCellPhoneNumber.PropValue.IsEmpty() ? "" : tbCellPhoneNumber.PropValue;
            var vipNO = tbVipNumber.PropValue;
            var vipPwd = pbPassword.PropValue.NotEmpty() ? pbPassword.PropValue : "";
            var vipStartTime = startTime.NotEmpty() ? startTime : "";
            var vipEndTime = endTime.NotEmpty() ? endTime : "";
            // Any state other than the boy box checked, including neither box checked, is sent as
            // "女".
            var vipSex = cbBoy.IsChecked.GetValueOrDefault() ? "男" : "女";
            // The request carries op=create plus the whole member record serialized as one JSON
            // string under "vip_info"; grade id, price index and discount rate come from nowGrade.
            var paramsMap = Map("op", "create");
            JsonObject vipInfo = new JsonObject
            {
                ["name"] = vipName,
                ["tel"] = vipTel,
                ["vip_no"] = vipNO,
                ["password"] = vipPwd,
                ["start_time"] = vipStartTime,
                ["expire_time"] = vipEndTime,
                ["sex"] = vipSex,
                ["card_id"] = "",
                ["land_line"] = "",
                ["id_card"] = "",
                ["birthday"] = "",
                ["vip_price_index"] = nowGrade.vip_price_index,
                ["grade_id"] = nowGrade.id,
                ["p_vip_no"] = "",
                ["discount_rate"] = nowGrade.discount_rate,
                ["son_vip_no"] = "",
            };
            var vipInfoResult = JsonConvert.SerializeObject(vipInfo);
            paramsMap.Put("vip_info", vipInfoResult);
            HttpRequester.Post<GetCreateMemberResult>(ApiClient.CREAT_MAMBER_INFO, paramsMap, result =>
            {
                if (result.IsSucceed())
                {
                    Toast.SuccessGlobal("注册成功", 2);
                    // The recharge prompt is raised before this dialog closes, using the member
                    // number the server returns.
                    GotoRecharge(result.result.vip_no);
                    Close();
                }
                else
                {
                    ToastWaring(result.getErrMsg(), 2);
                }
            }, null);
        }
        private void GotoRecharge(string vipNo)
        {
            AlertDialog("是否前往充值", () =>
            {
                // On confirm, the member is looked up by number through the task queue, and the
                // recharge dialog opens with the loaded member and no owner window.
                TaskManager.Get().Enqueue(new QueryMemberTask(vipNo), (TaskResult<Member> result) =>
                {
                    new MemberRechargeDialog(null, result.Data).ShowDialog();
                });
            }, null, "确定", "取消");
        }
        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Any typed text that contains a non-digit character is rejected, so the member-number
            // and phone fields accept only digits as they are typed.
            e.Handled = new Regex("[^0-9]").IsMatch(e.Text);
        }
        private Action<string> mAction;
        public void SetAction(Action<string> action)
        {
            this.mAction = action;
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            // The Growl host is detached from this dialog's GrowlPanel when it loses activation
            // and attached again when it is reactivated, so toasts show here only while this
            // dialog is active.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }
    }
}
