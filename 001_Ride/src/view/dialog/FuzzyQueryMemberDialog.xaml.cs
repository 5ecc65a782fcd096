/*
 * Lets the user find a member by typing digits, by using the on-screen keyboard or by face login,
 * and returns the chosen Member through the action given to SetOkAction. Hotkeys, FullKeyboard
 * callbacks and text input all edit crlSearch. Its TextChanged handler runs Search once the text
 * has at least four characters, filling lvMember from the local store in offline mode and from the
 * server otherwise. Enter, a row click or a successful registration closes the dialog and then
 * calls the OK action. If Enter finds no selection and the text looks like a mobile number, the
 * user is offered registration.
 */
namespace Ride.view.dialog
{
    using System;
    using System.Text.RegularExpressions;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Threading;
    using Ride.module.member.model;
    using Ride.net.Result;
    using Ride.net.RestCsharp;
    using module.hotkey;
    using module.runnable;
    using module.runnable.task;
    using module.runnable.task.result;
    using util;
    using Newtonsoft.Json;
    using RestSharp;
    using module.database.dbhelper;
    using @global;
    using Ride.net;
    using Ride.net.result;
    using System.Collections.Generic;
    using Ride.abcp;

    /// <summary>
    /// FuzzyQueryMemberDialog.xaml 的交互逻辑 模糊查询会员
    /// </summary>
    public partial class FuzzyQueryMemberDialog
    {
        /// <summary>
        /// Receives the picked member; every pick path closes the dialog before invoking it.
        /// </summary>
        private Action<Member> mOKAction;

        public FuzzyQueryMemberDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }


        protected override void InitData()
        {
            //设置会员搜索快捷键
            Map<Key, Action> keyMap = new Map<Key, Action>();
            keyMap.Put(Key.Back, DeleteInput, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            keyMap.Put(Key.Enter, OnClicKEnter, KeyAlreadyExistAction.REPLACE);
    
            // The map is registered for this window; lvMember's PreviewKeyDown passes key presses
            // to the manager, which is why the keyboard callbacks return focus to lvMember.
            HotKeyManager.Get().Register(this, keyMap);
    
            // Function keys from the on-screen keyboard are matched by label; any other label does
            // nothing except refocus the list.
            FullKeyboard.ActionFun = (s) =>
            {
                switch (s)
                {
                    case "退格":
                        DeleteInput();
                        break;
                    case "确定":
                        OnClicKEnter();
                        break;
                    case "清空":
                        crlSearch.Clear();
                        break;
                    case "关闭":
                        FullKeyboard.Visibility = Visibility.Collapsed;
                        break;
                    default:
                        break;
                }

                lvMember.Focus();
            };
            // Character keys go through Append, so letters from the keyboard are dropped.
            FullKeyboard.ActionInput = (s) =>
            {
                Append(s);
                lvMember.Focus();
            };
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(crlBack, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            
            // Starts the keyboard on ButtonGrid2, the grid FullKeyboard shows in its number mode.
            if (FullKeyboard.ButtonGrid2.Visibility != Visibility.Visible)
            {
                FullKeyboard.ButtonGrid1.Visibility = Visibility.Collapsed;
                FullKeyboard.ButtonGrid2.Visibility = Visibility.Visible;
            }
           
            // On success the returned number is searched on the UI thread, otherwise the message
            // is shown; OnClosed cancels this login.
            QtUtils.Get().callFaceLogin("login", (suc, msg, no) =>
            {
                if (isClosed)
                    return;
                RunOnUiThread(() =>
                {
                    if (suc)
                    {
                        Search(no);
                    }
                    else
                    {
                        ToastWaring(msg);
                    }
                    
                });
            });
            
            crlSearch.TextChanged += (sender, args) =>
            {
                // The text is captured when the event fires, so the delayed task searches that
                // value. Texts shorter than four characters never search: 123 does nothing, and
                // 1234 searches.
                string keyword = crlSearch.Text;
                //加延时限制，输入过快时处理上次输入的任务
                TaskManager.CoverTask(() =>
                {
                    if (string.IsNullOrEmpty(keyword)
                        || keyword.Length < 4)
                        return;
                    Search(keyword);
                }, 500, "searchMember");
            };
            lvMember.PreviewKeyDown += EditOnPreviewKeyDown;
        }

        private void Search(string code)
        {
            // Offline lookup runs on the calling thread. Both the success and empty paths are sent
            // to the UI thread.
            if (Global.sOfflineMode)
            {
                // An empty or null offline result clears the list and shows a warning.
                var memberList = DaoManager.Get().SaveShopVipInfoDao().FurryQueryOrderByVipNo(code);
                if (memberList != null && memberList.Count > 0)
                {
                    RunOnUiThread(() =>
                    {
                        lvMember.ItemsSource = memberList;
                        if (lvMember.HasItems)
                            lvMember.SelectedIndex = 0;
                        lvMember.Items.Refresh();
                    });
                }
                else
                {
                    RunOnUiThread(() =>
                    {
                        lvMember.ItemsSource = new List<Member>();
                        lvMember.Items.Refresh();
                        ToastWaring("未找到该会员");
                    });
                }
            }
            else
            {
                // The same text is sent as both phone and vip_no, so either field can match.
                var map = Map("phone", code).Put("vip_no", code);
                HttpRequester.Post<SearchMemberResult>(ApiClient.FUZZY_QUERY_MEMBER, map,
                    new Success<SearchMemberResult>(res =>
                    {
                        if (isClosed)
                            return;
                        if (res.IsSucceed())
                        {
                            lvMember.ItemsSource = res.result;
                            // Selecting the first row lets Enter pick it without using the arrow
                            // keys.
                            if (lvMember.HasItems)
                                lvMember.SelectedIndex = 0;
                            lvMember.Items.Refresh();
                        }
                        else
                        {
                            lvMember.ItemsSource = new List<Member>();
                            lvMember.Items.Refresh();
                            ToastWaring(res.errmsg);
                        }
                    }), null);
            }
        }

        private void EditOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            //执行快捷键
            HotKeyManager.Get().Handle(this, e,true);
        }

        private void OnClicKEnter()
        {
            var item = lvMember.SelectedItem;
            if (item is Member member)
            {
                Close();
                mOKAction?.Invoke(member);
            }
            else
            {
            
                var phone = crlSearch.Text;
                // Only an 11-character number starting with 1 passes; any other text leaves the
                // dialog as it is.
                var isPhone = Regex.IsMatch(phone, @"^1[3|4|5|7|8][0-9]\d{8}$");
                //没找到手机号却输入的手机号格式正确，弹窗提醒注册
                if (isPhone)
                {
                    CreatMember(phone);
                }
            }
        }

        private void CreatMember(string phone)
        {
            // Registration runs only after the user confirms. The member is created with the phone
            // as both tel and name, then fetched through QueryMemberTask, so the caller receives
            // the Member that task returns.
            this.AlertDialog($"该手机号{phone}未注册会员，是否立即注册", () =>
            {
                var map = Map("op", "create");
                JsonObject infoMap = new JsonObject
                {
                    ["tel"] = phone,
                    ["name"] = phone
                };

                string vip_info = JsonConvert.SerializeObject(infoMap);
                map.Put("vip_info", vip_info);

                HttpRequester.Post<BaseResult>(ApiClient.CREAT_MAMBER_INFO, map, new Success<BaseResult>(result =>
                {
                    if (result.IsSucceed())
                    {
                        TaskManager.Get().Enqueue(new QueryMemberTask(phone), a =>
                        {
                            if (isClosed)
                                return;
                            if (a.IsSucceed)
                            {
                                a.Data.is_InputVipNoQueryVip = true;
                                // The dialog closes before the callback runs, as on the other pick
                                // paths.
                                Close();
                                mOKAction?.Invoke(a.Data);
                            }
                            else
                            {
                                string msg = a.ErrMsg;
                                ToastWaring(msg);
                            }
                        });
                    }
                    else
                    {
                        ToastWaring(result.getErrMsg());
                    }
                }), null);
            });
        }

        private void MemberDetails(object sender, MouseButtonEventArgs e)
        {
            Member member;
            // Only a click inside a row that holds a Member picks it.
            if (ItemsControl.ContainerFromElement(
                    lvMember, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem &&
                (member = listBoxItem.DataContext as Member) != null)
            {
                Close();
                mOKAction?.Invoke(member);
            }
        }

        public void SetOkAction(Action<Member> action)
        {
            mOKAction = action;
        }


        public void Up()
        {
            // With nothing selected (index -1) Up does nothing, and from row 0 it also stops.
            if (!lvMember.HasItems) return;
            int index = lvMember.SelectedIndex;
            if (index <= 0) return;
            index--;
            lvMember.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvMember, index);
        }

        private void Down()
        {
            if (!lvMember.HasItems) return;
            // From no selection (-1), Down moves to row 0; on the last row the index stays the
            // same and that row is selected again.
            int index = lvMember.SelectedIndex, size = lvMember.Items.Count;
            if (index == size)
                return;
            if (index < size - 1)
                index++;
            lvMember.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvMember, index);
        }

        /// <summary>
        /// 滚动ListView 至Item位置
        /// </summary>
        /// <param name="listBox"></param>
        /// <param name="index"></param>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Negative or out-of-range indexes are ignored.
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        /// <summary>
        /// 只接收输入数字
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // All typed text is routed through Append and marked handled, so only digits reach
            // crlSearch; typing a is dropped.
            string input = e.Text;
            Append(input);
            e.Handled = true;
        }

        /// <summary>
        /// 字符处理
        /// </summary>
        /// <param name="input"></param>
        private void Append(string input)
        {
            // Each piece of input must be digits only: 12 is appended, while 1a is dropped whole.
            if (!Regex.IsMatch(input, @"^\d+$")) return;
            crlSearch.AppendText(input);
            crlSearch.Focus();
            lvMember.Focus();
        }

        /// <summary>
        /// 前删除搜索内容
        /// </summary>
        private void DeleteInput()
        {
            string input = crlSearch.Text;
            // Drops the last character; a one-character text is cleared, and an empty text is left
            // alone.
            switch (input.Length)
            {
                case 0:
                    break;
                default:
                    crlSearch.Text = input.Substring(0, input.Length - 1);
                    break;
                case 1:
                    crlSearch.Clear();
                    break;
            }
        }
        
        protected override void OnClosed(EventArgs e)
        {
            // Cancels the face login started in InitView before base closing runs.
            QtUtils.Get().cancelFaceLogin();
            base.OnClosed(e);
        }
        //去掉弹窗的模糊后会导致模糊移动位置，在每次点击的时候会出现模糊不停在切换位置，所以当窗口不是活动窗口时停止交换通知的位置

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
