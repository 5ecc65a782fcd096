/*
 * Edits a list of preset products kept in local storage: InitData loads it from JSON, lvProList
 * shows it, and OnClosed saves it back. Entering a barcode looks it up through ProPool and appends
 * the first match unless that barcode is already a preset. Typed characters, from the physical
 * keyboard or the on-screen FullKeyboard, go to one target chosen by the shared IsSearch, IsShort
 * and mTextbox fields. By default that is the search box, or a row's remark or shortcut box once
 * that box is clicked. Shortcut keys are checked by CheckKeyEnable and held in Short, which
 * ShortTextChanged copies into the presets with that row's barcode.
 */
using HandyControl.Data;
using Ride.module.hotkey;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable.task.result;
using Ride.Resources;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Ride.view.dialog
{
    /// <summary>
    /// PersetProductDialog.xaml 的交互逻辑
    /// </summary>
    public partial class PersetProductDialog : BaseDialog
    {
        /// <summary>
        /// Bound as ItemsSource; a List raises no change notifications, so every add or remove is
        /// followed by Items.Refresh.
        /// </summary>
        private List<PresetProduct> mProductList;
        /// <summary>
        /// True routes input to crlSearch; false routes it to mTextbox, the row box clicked last,
        /// which stays null until one is clicked.
        /// </summary>
        private bool IsSearch = true;
        private bool IsShort = false;
        private TextBox mTextbox;
        /// <summary>
        /// Last key accepted by HandleKeyDown; ShortTextChanged reads it.
        /// </summary>
        private Key Short;

        public PersetProductDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // A missing entry or JSON that deserializes to null gives an empty list; the key
            // matches the one OnClosed writes.
            mProductList = JsonUtils.FromJson<List<PresetProduct>>
                  (LocalData.Get("SET_PRESET_PRODUCT", ""))
                  ?? new List<PresetProduct>();
            lvProList.ItemsSource = mProductList;
            if (lvProList.HasItems) ViewUtils.Focus(lvProList, 0);

            RegisterHetKeyEvent();
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(tvClose, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            ViewOnClick.OnClickDown(gExit, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });

            ViewOnClick.OnClickDown(gEnter, (sender, e) =>
            {
                OnEnter();
                e.Handled = true;
            });

            //搜索栏 软键盘处理
            crlSearch.PreviewMouseLeftButtonDown += delegate (object sender, MouseButtonEventArgs e)
            {
                if (FullKeyboard.Visibility != Visibility.Visible)
                {
                    FullKeyboard.ButtonGrid1.Visibility = Visibility.Hidden;
                    FullKeyboard.ButtonGrid2.Visibility = Visibility.Visible;
                    IsSearch = true;
                    IsShort = false;
                    FullKeyboard.Visibility = Visibility.Visible;
                }
                else
                {
                    FullKeyboard.Visibility = Visibility.Hidden;
                }
                e.Handled = true;
            };
            //点击屏幕键盘
            FullKeyboard.ActionFun = s =>
            {
                // Action keys map to backspace, enter, clearing the search box and hiding the
                // keyboard; focus then returns to the list.
                switch (s)
                { //触发动作按钮
                    case @"退格":
                        BackSpace();
                        break;

                    case @"确定":
                        OnEnter();
                        break;

                    case @"清空":
                        crlSearch.Clear();
                        break;

                    case @"收起":
                        FullKeyboard.Visibility = Visibility.Hidden;
                        break;
                }
                lvProList.Focus();
            };

            // Characters from the on-screen keyboard follow the same routing as physical typing
            // through Append.
            FullKeyboard.ActionInput = s =>
            {
                Append(s);
                lvProList.Focus();
            };
        }

        private void RegisterHetKeyEvent()
        {
            // REPLACE lets these entries overwrite an earlier action bound to the same key.
            var actionMap = new Map<Key, Action>();
            actionMap.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            actionMap.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            actionMap.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);

            HotKeyManager.Get().Register(this, actionMap);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Saves the whole list, including remark and shortcut edits made in the rows, under
            // the key InitData reads.
            LocalData.PutObj("SET_PRESET_PRODUCT", mProductList);
            base.OnClosed(e);
        }

        private void BackSpace()
        {
            // Takes the text of the current target; e.g. "ABC" becomes "AB", one character clears
            // the box, and empty text does nothing.
            string KeyStr = IsSearch ? crlSearch.Text : mTextbox.Text;
            var textLen = KeyStr.Length;
            if (textLen == 1)
            {
                if (IsSearch)
                    crlSearch.Clear();
                else
                {
                    if (mTextbox != null)
                        mTextbox.Clear();
                    else
                        crlSearch.Clear();
                }
            }
            else if (textLen > 1)
            {
                if (IsSearch)
                    crlSearch.Text = KeyStr.Substring(0, textLen - 1);
                else
                {
                    if (mTextbox != null)
                        mTextbox.Text = KeyStr.Substring(0, textLen - 1);
                    else
                        crlSearch.Text = KeyStr.Substring(0, textLen - 1);
                }
            }
        }

        private void OnEnter()
        {
            var barCode = crlSearch.Text;
            // Empty search text is ignored; the box is cleared right after the lookup starts, and
            // the result arrives in AccurateQueryPro.
            if (string.IsNullOrEmpty(barCode)) return;
            ProPool.Get().FindProByCode(barCode, AccurateQueryPro);
            crlSearch.Clear();
        }

        private void AccurateQueryPro(TaskResult<FindProTaskResult> res)
        {
            // Results that arrive while this dialog is not the active window are dropped.
            if (!IsActive) return;
            if (res.IsSucceed)
            {
                // Only the first product found is used.
                var pro = res.Data.ProList[0];

                // Barcodes stay unique in the list: a duplicate shows an alert and nothing is
                // added.
                if (mProductList.Any(product => product.bar_code.Equals(pro.bar_code)))
                {
                    this.AlertDialog($"商品{pro.bar_code}已为预设商品");
                    return;
                }

                // The shortcut is left at its default until the user sets one in the row.
                PresetProduct presetProduct = new PresetProduct()
                {
                    name = pro.name,
                    bar_code = pro.bar_code,
                    remark = pro.remark,
                };
                mProductList.Add(presetProduct);
                lvProList.Items.Refresh();

                if (lvProList.HasItems)
                {
                    // Selects the newly appended last row, then scrolls it into view.
                    lvProList.SelectedIndex = lvProList.Items.Count - 1;
                }

                ScrollToBottom();
            }
            else
            {
                // Shows the error message, or an empty hint when there is none.
                this.HintDialog(res.ErrMsg ?? "");
            }
        }

        private void ScrollToBottom()
        {
            try
            {
                // Relies on the ListBox template holding a Border whose first child is the
                // ScrollViewer; any failure is logged and not rethrown.
                DependencyObject border = VisualTreeHelper.GetChild(lvProList, 0);
                ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                scrollViewer.ScrollToBottom();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private bool Append(string input)
        {
            // Every branch returns true, so callers always mark the input as handled.
            if (IsSearch)
            {
                crlSearch.AppendText(input);
                return true;
            }
            else
            {
                if (mTextbox != null)
                {
                    // In shortcut mode the box is cleared first, so it holds only one key name
                    // such as "F5".
                    if(IsShort)//每次追加字符前先清理一下
                        mTextbox.Clear();
                    mTextbox.AppendText(input);
                    return true;
                }
                else
                {
                    crlSearch.AppendText(input);
                    return true;
                }
            }
        }

        private void OnDeletePrePro(object sender, MouseButtonEventArgs e)
        {
            // Finds the row under the click and removes its preset; clicks outside a row are
            // ignored.
            if (!(ItemsControl.ContainerFromElement(lvProList, e.OriginalSource as DependencyObject)
                is ListBoxItem item && item.DataContext is PresetProduct product)) return;

            mProductList.Remove(product);
            lvProList.Items.Refresh();
        }

        private void OnEditRemark(object sender, MouseButtonEventArgs e)
        {
            // Clicking a remark box makes it the input target in text mode.
            IsSearch = false;
            IsShort = false;
            mTextbox = sender as TextBox;
        }

        private void TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvProList, e.OriginalSource as DependencyObject)
                is ListBoxItem item && (item.DataContext is PresetProduct pre)))
                return;

            // Every preset with this barcode gets the text of the box whose text changed.
            foreach (var prePro in mProductList.Where(prePro => prePro.bar_code.Equals(pre.bar_code)))
            {
                if (e.OriginalSource is TextBox box) prePro.remark = box.Text;
            }
        }

        private void ShortTextChanged(object sender, TextChangedEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvProList, e.OriginalSource as DependencyObject)
                is ListBoxItem item && (item.DataContext is PresetProduct pre)))
                return;

            // Each preset with this row's barcode gets Short, the last accepted key, not the box
            // text.
            foreach (var prePro in mProductList.Where(prePro => prePro.bar_code.Equals(pre.bar_code)))
            {
                prePro.shortcut = Short;
            }
        }

        private void OnEditShort(object sender, MouseButtonEventArgs e)
        {
            // Clicking a shortcut box makes it the target in key-capture mode.
            IsSearch = false;
            IsShort = true;
            mTextbox = sender as TextBox;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);

            var input = e.Text;
            // While a row box is selected, the box receives the typed text itself; otherwise the
            // text is appended to the search box and the event is handled.
            if (mTextbox != null) return;

            if (Append(input))
            {
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // In shortcut mode a rejected key returns early and skips base.OnKeyDown; an accepted
            // key's name, e.g. Key.F5 as "F5", is appended to the box.
            if (IsShort)
            {
                if (!HandleKeyDown(e)) return;
                if (Append(e.Key.ToString()))
                {
                    e.Handled = true;
                }
            }
            base.OnKeyDown(e);
        }
        public bool HandleKeyDown(KeyEventArgs e)
        {
            // A shortcut box must have been clicked first.
            if (mTextbox == null)
            {
                ToastWaring("请先选择要修改的快捷键");
                return false;
            }

            var key = e.Key;

            if (!CheckKeyEnable(key)) return false;

            // Short is set before the key name is appended, so ShortTextChanged sees the new key
            // when the box text changes.
            Short = key;

            e.Handled = true;
            return true;
        }

        protected virtual bool CheckKeyEnable(Key key)
        {
            switch (key)
            {
                // Both digit rows are refused, Escape closes the dialog, and Back and Return stay
                // reserved for the dialog's own hotkeys.
                case >= Key.D0 and <= Key.D9://数字键
                case >= Key.NumPad0 and <= Key.NumPad9:
                    ToastWaring($"不能将{key}作为快捷键");
                    return false;

                case Key.Escape:
                    Close();
                    return false;

                case Key.Back:
                case Key.Return:
                    ToastWaring($"不能将{key}作为快捷键");
                    return false;
            }
            // Keys already bound to any main-screen function are refused.
            MainShotCut main_keys = MainShotCut.Get();
            if (main_keys.Handover == key || main_keys.Pay == key ||
                main_keys.Refund == key || main_keys.ClearOrder == key ||
                main_keys.DeletePro == key || main_keys.EditNum == key ||
                main_keys.HangupOrder == key || main_keys.LockScreen == key ||
                main_keys.LoginMember == key || main_keys.MemberInfo == key ||
                main_keys.ModifyNum == key || main_keys.OrderList == key ||
                main_keys.SettingCenter == key || main_keys.ShoppingCard == key ||
                main_keys.CheckProPrice == key || main_keys.OpenCashBox == key ||
                main_keys.PrintLastOrder == key || main_keys.ShortcutKeyTable == key ||
                main_keys.UpdateProData == key || main_keys.AddVip == key ||
                main_keys.EditProDuct == key || main_keys.UpgradeVersion == key ||
                main_keys.WriteOff == key || main_keys.SetProIsGift == key ||
                main_keys.SetStaffPsw == key)
            {
                ToastWaring($"快捷键{key}已经被主界面功能使用");
                return false;
            }

            // Any preset already holding the key refuses it, including the preset being edited, so
            // pressing its current key again is rejected.
            if (mProductList.Any(prePro => prePro.shortcut == key))
            {
                ToastWaring($"快捷键{key}已经被其他预设商品使用");
                return false;
            }

            ToastSuccess($"快捷键{key}设置成功");
            return true;
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl notifications go to this dialog's GrowlPanel only while it is active.
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
