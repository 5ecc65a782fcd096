/*
 * Lets the user pick a friend member grade and returns that grade's price index as an int. After
 * init it fetches the grade list and opens a popup list with the first entry selected. A mouse
 * click, or Up/Down followed by Enter, copies the chosen entry into nowGrade and the label. With
 * the popup closed, Enter or the confirm button passes the parsed vip_price_index to the callback
 * set by SetListing, or 0 when nothing is chosen, and then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.net;
using Ride.net.result;
using Ride.util;
namespace Ride.view.dialog {
    /// <summary>
    /// GetFriendPriceIndexdialog.xaml 的交互逻辑
    /// </summary>
    public partial class GetFriendPriceIndexdialog : BaseDialog {

        /// <summary>
        /// Replaced by the fetched list on success and bound as the list box's item source.
        /// </summary>
        public List<net.result.Grade> memberGradeList = new List<net.result.Grade>();

        /// <summary>
        /// Called by OnSubmit with the chosen price index; assigned through SetListing.
        /// </summary>
        public Action<int> Action;

        /// <summary>
        /// Null means no grade is chosen, which OnSubmit reports as 0.
        /// </summary>
        public net.result.Grade nowGrade = null;

        public GetFriendPriceIndexdialog(Window owner) : base(owner) {
            InitializeComponent();
        }

        protected override void InitData() {
            memberGradeList = new List<net.result.Grade>();
            ViewOnClick.OnClickDown(btCancel, (sender, args) => {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(btConfirm, (sender, args) => {
                OnSubmit();
                args.Handled = true;
            });

            // Tapping the field toggles it: with a grade chosen it clears the choice and restores
            // the placeholder, otherwise it opens the popup list.
            ViewOnClick.OnClickDown(gMemberGrade, (sender, args) => {
                if (nowGrade != null) {
                    nowGrade = null;
                    tvMemberGrade.Text = "请选择好友会员价";
                } else {
                    Pop.IsOpen = true;

                    args.Handled = true;
                }

            });
            
            
            // Escape closes, Enter submits, and Up/Down move the popup selection; REPLACE
            // overwrites any earlier binding for the same key.
            var map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, OnSubmit, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, Up, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, Down, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);

            // Uses a preview handler so a click anywhere inside an item's template resolves to its
            // ListBoxItem through ContainerFromElement; clicks that land outside any item are
            // ignored.
            lvGrade.PreviewMouseLeftButtonUp += (sender, e) =>
            {
                var item = ItemsControl.ContainerFromElement(lvGrade, e.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                item.IsSelected = true;
               
                
                var grade = item.DataContext as Grade;
                if (grade != null)
                {
                    Pop.IsOpen = false;
                    nowGrade = grade;
                    tvMemberGrade.Text = grade.vip_name;
                }
              
                
                e.Handled = true;
            };




        }
        /// <summary>
        /// Moves the popup selection up one item; does nothing when the popup is closed, at the
        /// first item, or with no selection (index -1).
        /// </summary>
        public void Up() {

            if (!Pop.IsOpen) return;
            lvGrade.Focus();
            var index = lvGrade.SelectedIndex;
            if (index == 0) return;
            if (index > 0)
            {
                index -= 1;
                lvGrade.SelectedIndex = index;
                OnAutoScrollToCurrentItem(lvGrade, index);
            }
        }

        /// <summary>
        /// Moves the selection down one item and stops at the last. With three items, index 1 goes
        /// to 2 and index 2 stays put; with no selection (-1) it selects item 0.
        /// </summary>
        public void Down() {
            if (!Pop.IsOpen) return;
            if (!lvGrade.HasItems) return;
            lvGrade.Focus();
            var index = lvGrade.SelectedIndex;
            var max = lvGrade.Items.Count;
            if (index == max - 1) {
                return;
            }
            if (index < max) {
                index++;
            }
            lvGrade.SelectedIndex = index;
            OnAutoScrollToCurrentItem(lvGrade, index);
        }
        /// <summary>
        /// Scrolls only when index lies in 0..Count-1, so -1 or an index past the end is ignored.
        /// </summary>
        public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
        {
            if (listBox?.Items == null) return;
            if (listBox.Items.Count > index && index >= 0) listBox.ScrollIntoView(listBox.Items[index]);
        }


        protected override void AfterInit() {
            base.AfterInit();
            // The callback checks isClosed first because the response can arrive after the dialog
            // has been closed.
            net.RestCsharp.HttpRequester.Post( ApiClient.GET_MEMBER_GGREAD_LIST,Map(), (net.result.MemberGradeListResult data) => {
                if (isClosed) return;

                if (data.IsSucceed()) {
                    memberGradeList = data.result.data;


                    lvGrade.ItemsSource = memberGradeList;
                    // An empty list leaves the popup closed, so the next Enter submits directly.
                    if (!lvGrade.HasItems)
                        return;
                    Pop.IsOpen = true;
                    lvGrade.SelectedIndex = 0;

                  
                }
            }, null);

        }
        /// <summary>
        /// Enter works in two stages: while the popup is open it only commits the highlighted grade
        /// and closes the popup, and the next Enter reports the price index and closes the dialog.
        /// </summary>
        private void OnSubmit() {
            if (Pop.IsOpen) {
                var selectedItem = lvGrade.SelectedItem;
                if (!(selectedItem is net.result.Grade grade)) return;
                Pop.IsOpen = false;
                nowGrade = grade;
                tvMemberGrade.Text = grade.vip_name;
            }
            else {
                // vip_price_index is a string that is parsed to an int here.
                Action(nowGrade==null? 0:int.Parse(nowGrade.vip_price_index));
                Close();
            }

        }
        public void SetListing(Action<int> action) {
            Action = action;
        }

    }
}
