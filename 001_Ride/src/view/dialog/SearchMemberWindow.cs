/*
 * Lets the operator search members by keyword and open a member's details, top-up or the
 * create-member dialog. Text from the keyboard, the scan gun or the on-screen keyboard is appended
 * to crlSearch. Each change of that text hands a search to TaskManager.CoverTask under the key
 * "searchMember". Search posts the keyword to GET_VIP_LIST and binds the result to lvMember,
 * keeping it in mListMember and selecting the first row. Hotkeys registered in InitData drive row
 * selection with Up and Down, delete with Back, and open details with Return. AfterInit fills the
 * list once with an empty keyword.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.runnable;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.window;

namespace Ride.view.dialog
{
    /// <summary>
    /// SearchMemberWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SearchMemberWindow : BaseDialog
    {
        private ScanGunHelper mScanGunHelper;
        private List<Member> mListMember;

        public SearchMemberWindow(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mScanGunHelper = new ScanGunHelper();
            mScanGunHelper.SetListener(Search);
            Map<Key, Action> keymap = new Map<Key, Action>();
            // REPLACE means each of these keys is bound to the handler given here, even if the key
            // already has an entry in the map.
            keymap.Put(MainShotCut.Get().LoginMember, AddNewMember, KeyAlreadyExistAction.REPLACE);
            keymap.Put(Key.Back, DeleteInput, KeyAlreadyExistAction.REPLACE);
            keymap.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            keymap.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            keymap.Put(Key.Return, OnClicKEnter, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, keymap);
        }
        
        public override void InitView()
        {
            HideTitleBar();
            tbAddMember.Text = $"添加会员({MainShotCut.Get().LoginMember})";
            crlSearch.TextChanged += (sender, args) =>
            {
                var keyword = crlSearch.Text;
                // The text is read before the task is queued, so the search uses the text from the
                // moment it changed. An empty box skips the search, so clearing it leaves the last
                // list showing.
                TaskManager.CoverTask(() =>
                {
                    if (string.IsNullOrEmpty(keyword)) return;
                    Search(keyword, false);
                }, 200, "searchMember");
            };

            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            ViewOnClick.OnClickDown(GAddMember, (sender, e) =>
            {
                AddNewMember();
                e.Handled = true;
            });

            ViewOnClick.OnClickDown(crlAddMember, (sender, e) =>
            {
                AddNewMember();
                e.Handled = true;
            });

            if (LoginWindow.IsTouchModel)
                btShowKeyBoard.Visibility = Visibility.Visible;

            btShowKeyBoard.Click += (sender, args) =>
            {
                // The button's own caption holds the toggle state; showing the keyboard switches
                // it to ButtonGrid2.
                if (btShowKeyBoard.Content.Equals("调用键盘"))
                {
                    btShowKeyBoard.Content = "隐藏键盘";
                    FullKeyboard.ButtonGrid1.Visibility = Visibility.Collapsed;
                    FullKeyboard.ButtonGrid2.Visibility = Visibility.Visible;
                    FullKeyboard.Visibility = Visibility.Visible;
                }
                else
                {
                    btShowKeyBoard.Content = "调用键盘";
                    FullKeyboard.Visibility = Visibility.Collapsed;
                }

                args.Handled = true;
            };

            FullKeyboard.ActionFun = (s) =>
            {
                switch (s)
                {
                    case "退格":
                        DeleteInput();
                        break;
                    case "确定":
                        FullKeyboard.Visibility = Visibility.Collapsed;
                        break;
                    case "清空":
                        crlSearch.Clear();
                        break;
                    case "关闭":
                        FullKeyboard.Visibility = Visibility.Collapsed;
                        break;
                }

                // Focus goes back to lvMember after every on-screen key press.
                lvMember.Focus();
            };
            FullKeyboard.ActionInput = (s) =>
            {
                // force is true, so on-screen keys bypass the letter, digit and dot filter in
                // Append.
                Append(s, true);
                lvMember.Focus();
            };
        }


        public void Up()
        {
            var index = lvMember.SelectedIndex;
            // Stops at the first row; with no selection the index is -1 and nothing changes.
            if (index <= 0) return;
            index = index - 1;
            lvMember.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvMember, index);
        }

        private void Down()
        {
            if (!this.lvMember.HasItems) return;
            var index = lvMember.SelectedIndex;
            var maxCount = lvMember.Items.Count;
            // At the last row Down does nothing; with no selection the index -1 becomes 0 and the
            // first row is selected.
            if (index == maxCount - 1) return;
            if (index < maxCount)
                index = index + 1;
            lvMember.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvMember, index);
        }

        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            // Guards against a null list and an index outside 0 to Count - 1 before scrolling.
            if (listBox?.Items != null && listBox.Items.Count > index && index >= 0)
                listBox.ScrollIntoView(listBox.Items[index]);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            var newInput = e.Text;
            // The text is appended here and the event is marked handled, so the search box is
            // filled only through this path.
            this.crlSearch.AppendText(newInput);
            mScanGunHelper.Analysis(e);
            e.Handled = true;
        }

        private void DeleteInput()
        {
            var content = crlSearch.Text;
            var length = content.Length;
            // A single character is cleared and an empty box is left as it is; longer text loses
            // its last character.
            if (length == 1)
            {
                crlSearch.Clear();
            }
            else if (length > 1)
            {
                crlSearch.Text = content.Substring(0, length - 1);
            }
        }


        private void AddNewMember()
        {
            CreateNewMemberDialogV2 dialog = new CreateNewMemberDialogV2();
            dialog.ShowDialog();
        }

        protected override void AfterInit()
        {
            Search("");
        }

        private void Search(string code, bool scanGun = false)
        {
            HttpRequester.Post<SearchMemberResult>(ApiClient.GET_VIP_LIST, Map("keyword", code),
                res =>
                {
                    if (isClosed) return;
                    // The response list is kept in mListMember as well, because OnClicKEnter
                    // checks that field rather than the ListBox. Failed requests (the err
                    // callback) are ignored without any message.
                    if (res.IsSucceed())
                    {
                        lvMember.ItemsSource = mListMember = res.list;
                        if (lvMember.HasItems)
                        {
                            lvMember.SelectedIndex = 0;
                        }

                        lvMember.Items.Refresh();
                    }
                    else
                    {
                        ToastWaring(res.errmsg);
                    }
                },
                err =>
                {
                });
        }


        protected override void OnTextInput(TextCompositionEventArgs e)
        {
            base.OnTextInput(e);
            mScanGunHelper.Analysis(e);
        }


        private bool Append(string input, bool force = false)
        {
            // Without force, only input that InputUtils.isLetterOrDigit accepts or a single "." is
            // appended; anything else returns false.
            if (!(force || InputUtils.isLetterOrDigit(input) || input.Equals("."))) return false;
            crlSearch.AppendText(input);
            return true;
        }

        protected void OnClicKEnter()
        {
            // Return does nothing unless the last search returned rows and the selected item is a
            // Member.
            if (mListMember is null || mListMember.Count <= 0)
                return;
            var selectedItem = lvMember.SelectedItem;
            if (!(selectedItem is Member member)) return;
            // The detail dialog is owned by this window and shown modally, so this window closes
            // only after it returns.
            new MemberDetailDialog(member.getCardNo(), this).ShowDialog();
            Close();
        }

        private void GoToTopUp(object sender, MouseButtonEventArgs e)
        {
            // Finds the ListBoxItem that holds the clicked element; clicks outside any row give
            // null and are ignored. Unlike the detail paths, this window stays open during top-up.
            var item = ItemsControl.ContainerFromElement(lvMember, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) return;
            //取得ListBoxItem绑定的数据源
            var member = item.DataContext as Member;
            if (member == null) return;
            new MemberRechargeDialog(this, member).ShowDialog();
        }


        private void MemberDetails(object sender, MouseButtonEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvMember, e.OriginalSource as DependencyObject) is
                ListBoxItem item)) return;
            if (!(item.DataContext is Member member)) return;
            // Here the window closes first and the detail dialog opens without an owner.
            Close();
            new MemberDetailDialog(member.getCardNo()).ShowDialog();
        }
    }
}
