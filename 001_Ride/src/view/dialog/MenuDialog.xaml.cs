/*
 * Shows the shop's quick menu from Global.GetMenuList and registers each item's ShortCut as a
 * hotkey. A click or a shortcut closes the dialog first, then passes the item's name to the
 * callback given by the caller.
 */
using Ride.@global;
using Ride.module.hotkey;
using Ride.module.shop;
using Ride.util;
using Ride.view.model;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Ride.view.dialog
{
    /// <summary>
    /// MenuDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MenuDialog : BaseDialog
    {
        private List<MenuItemModel> mListMenuItem;

        private Action<String> ActionQuickMenuClick;

        public MenuDialog(Window window, Action<string> actionQuickMenuClick) : base(window)
        {
            ActionQuickMenuClick = actionQuickMenuClick;
            InitializeComponent();
        }

        protected override void InitData()
        {
            mListMenuItem = Global.GetMenuList();
            Map<Key, Action> map = new Map<Key, Action>();
            foreach(var item in mListMenuItem)
            {
                // Each shortcut calls OnClick with its own item's name; if two items share a key,
                // REPLACE leaves the later one bound.
                map.Put(item.ShortCut, () => OnClick(item.Name), KeyAlreadyExistAction.REPLACE);
            }
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            HideTitleBar();
            ListViewMenu.ItemsSource = mListMenuItem;
            tvShopName.Text = "(" + ShopConfigUtils.Get().GetShop().name + ")";
            crlClose.OnClickDown((sender, e)=>
            {
                Close();
                e.Handled = true;
            });
            // A list click passes the clicked model's name to the same OnClick used by the
            // hotkeys.
            MouseEventBinder.BindListBoxClickEvent<MenuItemModel>(ListViewMenu, (model) =>
            {
                OnClick(model.Name);
            });
        }

        private void OnClick(String menuName)
        {
            // Closes before invoking, so the callback runs after the menu is gone; a null callback
            // only closes it.
            Close();
            ActionQuickMenuClick?.Invoke(menuName);
        }
    }
}
