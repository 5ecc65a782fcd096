/*
 * Shows a quick-menu dialog whose entries come from the shared SetMenuSort list; each entry can be
 * picked by a click or by its own shortcut key, and the chosen entry's name goes to the caller
 * after the dialog closes. InitData registers Escape plus one hotkey per entry and fills
 * mUINewMenuItem, the list bound in InitView, ordered by each item's Sort value. The sort button
 * opens SetMenuSortDialog. When that dialog returns a list, the list is saved under
 * QUICK_NEWMENU_LIST_V2, replaces the contents of the shared list, and the bound list is rebuilt
 * and refreshed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.shop;
using Ride.util;
using Ride.view.model;

namespace Ride.view.dialog
{
    /// <summary>
    /// Interaction logic for NewMenuDialog.xaml
    /// </summary>
    public partial class NewMenuDialog : BaseDialog
    {
        private List<NewMenuItemModel> mListNewMenuItem;
        public List<NewMenuItemModel> mUINewMenuItem;
        private Action<string> ActionQuickMenuClick;

        public NewMenuDialog(Window window, Action<string> actionQuickMenuClick) : base(window)
        {
            ActionQuickMenuClick = actionQuickMenuClick;
            InitializeComponent();
        }

        protected override void InitData()
        {
            // This is the same list instance that SetMenuSort.Get() holds, so the Clear and
            // AddRange calls in SetMenuSortUi change it for every holder of that instance.
            mListNewMenuItem = SetMenuSort.Get().mListNewMenuItem;
            mUINewMenuItem = new List<NewMenuItemModel>();
            var keyActionMap = new Map<Key, Action>();
            keyActionMap.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            foreach (var item in mListNewMenuItem)
            {
                // Copying Name into a local variable gives each hotkey lambda its own captured
                // entry name.
                var name = item.Name;
                keyActionMap.Put(item.ShortCut, () => OnClick(name), KeyAlreadyExistAction.REPLACE);
            }

            HotKeyManager.Get().Register(this, keyActionMap);
            
            SetMenuListSort();
        }

        public override void InitView()
        {
            ListViewMenu.ItemsSource = mUINewMenuItem;
            tvShopName.Text = "("+ShopConfigUtils.Get().GetShop().name+")";
            ViewOnClick.OnClickDown(crlClose, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });
            rbSort.Click += (sender, e) =>
            {
                SetMenuSortUi();
                e.Handled = true;
            };
            ListViewMenu.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                var item = ItemsControl.ContainerFromElement(ListViewMenu, args.OriginalSource as DependencyObject) as ListBoxItem;
                if (item == null) return;
                
                var selectedData = item.DataContext as NewMenuItemModel;
                if (selectedData != null)
                {
                    OnClick(selectedData.Name);
                }
                
                args.Handled = true;
            };
        }

        private void SetMenuSortUi()
        {
            var setMenuSortDialog = new SetMenuSortDialog(this, mUINewMenuItem);
            setMenuSortDialog.SetAction(list =>
            {
                LocalData.PutObj("QUICK_NEWMENU_LIST_V2",
                    new SetMenuSort {mListNewMenuItem = list});
                // Both lists are cleared before refilling, because SetMenuListSort only appends
                // and would otherwise duplicate entries.
                mListNewMenuItem.Clear();
                mUINewMenuItem.Clear();
                mListNewMenuItem.AddRange(list);
                SetMenuListSort();
                ListViewMenu.Items.Refresh();
            });
            setMenuSortDialog.ShowDialog();
        }


        /// <summary>
        /// Appends rather than replaces, so callers must clear mUINewMenuItem first. OrderBy is
        /// stable, so items with equal Sort values keep their original order.
        /// </summary>
        public void SetMenuListSort()
        {
            var menuListSort = mListNewMenuItem.OrderBy(x => x.Sort);
            mUINewMenuItem.AddRange(menuListSort);
        }

        /// <summary>
        /// Closes before invoking the callback, so the chosen action runs with the menu already
        /// closed.
        /// </summary>
        private void OnClick(string menuName)
        {
            Close();
            ActionQuickMenuClick?.Invoke(menuName);
        }

       
    }
}
