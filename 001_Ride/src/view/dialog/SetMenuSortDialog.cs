/*
 * Shows the current menu items in a list where clicking a row opens a numeric input dialog that
 * sets that item's Sort value. The entered value is clamped to between 1 and the number of items
 * and written back onto the same model object. On confirm, every item is collected in the
 * ListBox's current order and passed to the callback from SetAction after the dialog has closed.
 */
using log4net;

using Ride.util;
using Ride.view.model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Ride.view.dialog.InputDialog;

namespace Ride.view.dialog
{
    /// <summary>
    /// SetMenuSortDialog.xaml 的交互逻辑
    /// </summary>
    public partial class SetMenuSortDialog : BaseDialog
    {
        private List<NewMenuItemModel>? mListNewMenuItem;
        /// <summary>
        /// Optional; OnClick uses a null-conditional call, so confirming without a registered
        /// callback simply closes the dialog.
        /// </summary>
        private Action<List<NewMenuItemModel>>? ActionQuickMenuClick;

        public SetMenuSortDialog(Window window, List<NewMenuItemModel> menuList) : base(window)
        {
            // The caller's list is bound as-is, so Sort changes land on the caller's own objects
            // even if the dialog is closed without confirming.
            mListNewMenuItem = menuList;
            InitializeComponent();
        }
        protected override void InitData()
        {

        }

        public override void InitView()
        {
            lbMenuList.ItemsSource = mListNewMenuItem;
            lbMenuList.PreviewMouseLeftButtonUp += (sender, args) =>
            {
                // Maps the clicked inner element to its ListBoxItem; clicks outside any row return
                // here without marking the event handled.
                if (System.Windows.Controls.ItemsControl.ContainerFromElement(lbMenuList, args.OriginalSource as DependencyObject) is not ListBoxItem clickItem) return;
                if (clickItem.DataContext is NewMenuItemModel newMenuItemModel)
                {
                    ChangeMenuSort(newMenuItemModel);
                }

                args.Handled = true;
            };
            btnEnter.Click += (sender, e) =>
            {
                SaveMenuSort();
                e.Handled = true;
            };
            crlClose.OnClickDown((sender, e) =>
            {
                Close();
                e.Handled = true;
            });
        }
        

        private void SaveMenuSort()
        {
            List<NewMenuItemModel> list = new ();
            // Only NewMenuItemModel entries are copied; the order follows the ListBox, not the
            // Sort values just edited.
            foreach (var item in lbMenuList.Items)
            {
                if (item is NewMenuItemModel newMenuItemModel) list.Add(newMenuItemModel);
            }
            OnClick(list);
        }

        private void ChangeMenuSort(NewMenuItemModel menuItemModel)
        {
            var s = menuItemModel.Sort.ToString();
            var dialog = new SetMenuItemSortDialog(s, this)
            {
                mAllowInputDot = false
            };
            dialog.SetAction(sort =>
            {
                // Keeps Sort within 1..item count; with 5 items, entering 9 stores 5 and entering
                // 0 stores 1.
                if (sort < 1)
                {
                    sort = 1;
                }
                else if (sort > lbMenuList.Items.Count)
                {
                    sort = lbMenuList.Items.Count;
                }
                menuItemModel.Sort = int.Parse(((int)sort).ToString());
                
                // Refresh redraws the rows, because changing Sort alone does not update their
                // displayed values.
                lbMenuList.Items.Refresh();
            });
            dialog.ShowDialog();
        }

        public void SetAction(Action<List<NewMenuItemModel>> action)
        {
            ActionQuickMenuClick = action;
        }
        
        private void OnClick(List<NewMenuItemModel> menu)
        {
            // Closing happens before the callback, so the callback runs with this dialog already
            // closed.
            Close();
            ActionQuickMenuClick?.Invoke(menu);
        }
    }
}
