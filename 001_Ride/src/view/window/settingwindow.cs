/*
 * Settings dialog whose side menu swaps one settings panel at a time into crlContainer. Panels are
 * created on first use by menu tag and cached in mMapFragment, so returning to a menu shows the
 * same instance with its unsaved edits. The back button and Esc both ask whether to save before
 * closing. Growl notifications are routed to the dialog's GrowlPanel only while it is active.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Controls;
using HandyControl.Data;
using Ride.util;
using Ride.view.control.settingwindow;
using Ride.view.control.settingwindow.keyset;
using Ride.view.dialog;
using Window = System.Windows.Window;
using Ride.hardware.printer;

namespace Ride.view.window
{
    /// <summary>
    /// SettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SettingWindow : BaseDialog
    {
        /// <summary>
        /// The panel currently in crlContainer; ReplaceFragment removes it before showing another.
        /// </summary>
        private UIElement mCurFragment;
        /// <summary>
        /// Panel cache keyed by menu tag; GetFragmentByTag reads it, so it must exist before the
        /// first panel is shown.
        /// </summary>
        private Map<String, UIElement> mMapFragment;
        
        public SettingWindow(Window owner) : base(owner)
        {
            InitializeComponent();
            
        }
        protected override void InitData()
        {
            mMapFragment = new Map<String, UIElement>();
        }

        public override void InitView()
        {
            //800x600的屏幕全屏显示
            double ss = SystemParameters.PrimaryScreenWidth;
            double fs = SystemParameters.PrimaryScreenHeight;
            // Goes full screen only at about 800x600, within one unit each way; a 1024x768 screen
            // keeps the normal dialog size.
            if (Math.Abs(ss - 800) < 1 && Math.Abs(fs - 600) < 1)
                FullScreen(true);
            
            //AI是权限功能，没有权限的话隐藏AI设置界面
            if (!Debug.isAiScaleTouch)
                MenuItemAI.Visibility = Visibility.Collapsed;
            
            // Both SideMenu.SelectionChanged and each item's Selected event call ReplaceFragment.
            // A tag shown twice only removes and re-adds the cached panel.
            SideMenu.SelectionChanged += delegate(object o, FunctionEventArgs<object> e)
            {
                String tag = ((FrameworkElement) e.Info).Tag.ToString();
                ReplaceFragment(tag.ToString());
            };
            MenuItemCashier.Selected += OnMenuItemSelected;
            MenuItemDevice.Selected += OnMenuItemSelected;
            MenuItemOther.Selected += OnMenuItemSelected;
            MenuItemHotKey.Selected += OnMenuItemSelected;
            MenuItemShoppingCard.Selected += OnMenuItemSelected;
            MenuItemSecondaryScreen.Selected += OnMenuItemSelected;
            MenuItemAI.Selected += OnMenuItemSelected;
            MenuItemManagement.Selected += OnMenuItemSelected;
            MenuItemTouchMain.Selected += OnMenuItemSelected;

            // The first item is selected and its panel shown explicitly, so the cashier settings
            // show when the dialog opens.
            MenuItemCashier.IsSelected = true;
            ReplaceFragment(MenuItemCashier.Tag.ToString());//默认第一个items
            ViewOnClick.OnClickDown(crlBack, (sender, e) =>
            {
                AlertDialog("是否保存当前配置", Close);
                e.Handled = true;
            });
        }

        //侧边菜单点击事件->更换菜单对应显示布局
        private void OnMenuItemSelected(object sender, RoutedEventArgs e)
        {
            if (!(sender is SideMenuItem theMiTitle))
                return;
            String tag = theMiTitle.Tag.ToString();
            if (string.IsNullOrEmpty(tag))
                return;
            // Selecting the 快捷键 parent item again while one of its sub-pages (main or pay hotkeys)
            // is shown keeps that page instead of jumping back to the main hotkey page.
            if (tag.Equals("快捷键") && (
                mCurFragment is MainHotKeySettingControl
                || mCurFragment is PayHotKeySettingControl))
            {
                return;
            }
            ReplaceFragment(tag);//更换要显示的菜单布局
        }

        /**
         * 根据菜单名更换当前显示的视图布局
         */
        private void ReplaceFragment(String tag)
        {
            // If the tag is unknown, the old panel is still removed and the container is left
            // empty with mCurFragment null.
            if (mCurFragment != null)
                crlContainer.Children.Remove(mCurFragment);
            mCurFragment = GetFragmentByTag(tag);
            if (mCurFragment != null)
                crlContainer.Children.Add(mCurFragment);
        }
        /**
         * 根据菜单名获取对应显示的视图布局
         */
        private UIElement GetFragmentByTag(String tag)
        {
            // A cache hit returns the existing panel, so each tag's panel is built at most once
            // per dialog.
            UIElement frg = mMapFragment.Get(tag);
            if (frg != null)
            {
                return frg;
            }
            switch (tag)
            {
                case "收银设置":frg = new CashierSettingFragment();break;
                case "外接设置":frg = new DeviceSettingFragment();break;
                case "购物车设置": frg = new ShoppingCartSettingFragment(); break;
                case "副屏设置": frg = new SecondaryScreenSettingFragment(); break;
                case "AI设置": frg = new AiSettingFragment(); break;
                case "其他设置":frg = new CommonSettingFragment();break;
                case "账号管理":frg = new ManagementSettingFragment(); break;
                case "触屏主界面设置": frg = new TouchMainSettingFragment(); break;
                case "快捷键":frg = new MainHotKeySettingControl();break;
                case "交接班界面": frg = new MainHotKeySettingControl(); break;
                case "收银界面": frg = new PayHotKeySettingControl(); break;
                default:break;
            }

            // Unknown tags fall through to null and are not cached.
            if (frg != null)
                mMapFragment.Put(tag, frg);
            return frg;
        }


        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl messages raised while the dialog is active appear in its own panel;
            // OnDeactivated releases that panel again.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }

        /// <summary>
        /// Left empty so the base dialog's title-bar hiding does not run.
        /// </summary>
        public override void HideTitleBar()
        {
            
        }
        /// <summary>
        /// Returning true marks Esc as handled; Close runs only if the user confirms the prompt.
        /// </summary>
        protected override bool OnEscKeyDown()
        {
            AlertDialog("是否保存当前配置", Close);
            return true;
        }
    }

}
