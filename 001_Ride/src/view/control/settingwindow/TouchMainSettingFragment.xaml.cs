/*
 * Copies the touch-screen main-screen settings into the form and back. InitData fetches the
 * TouchMainSetting object from GlobalSetting first, because InitView reads it to fill every
 * control. Check boxes write back on each click. Combo boxes and text boxes are copied back only
 * once, when the fragment is unloaded.
 */
using Ride.module.setting;
using System.Collections.Generic;

namespace Ride.view.control.settingwindow
{
    /// <summary>
    /// 触屏主界面设置
    /// </summary>
    public partial class TouchMainSettingFragment : BaseUserControl
    {
        private TouchMainSetting mSetting;

        public TouchMainSettingFragment()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mSetting = GlobalSetting.Get().TouchMainSetting;
        }

        protected override void InitView()
        {
            cbSelectedModel.ItemsSource = new List<string> { "商品选择", "预设模式", "录入商品" };
            // SelectedItem is matched against the fixed list by string equality; a stored value
            // not in the list leaves nothing selected.
            cbSelectedModel.SelectedItem = mSetting.SelectedModel;
            cbProSort.ItemsSource = new List<string> { "默认", "售价正序", "售价倒序", "创建时间" };
            cbProSort.SelectedItem = mSetting.ProSort;
            tbWidthNumber.Text = mSetting.WidthNumber;
            tbHeightNumber.Text = mSetting.HeightNumber;
            tbWhenKeyboardOpenHeightNumber.Text = mSetting.WhenKeyboardOpenHeightNumber;
            tbProNameSize.Text = mSetting.ProNameSize;
            tbProbarAndPriceSize.Text = mSetting.ProbarAndPriceSize;
            tbProPriceAndNumAndTotalSize.Text = mSetting.ProPriceAndNumAndTotalSize;

            // 勾选框改动即保存
            cbShowProPic.IsChecked = mSetting.IsShowProPic;
            // Click fires after the box toggles, so IsChecked is already the new state; IsChecked
            // is bool?, and == true turns both unchecked and indeterminate into false.
            cbShowProPic.Click += (sender, args) => mSetting.IsShowProPic = cbShowProPic.IsChecked == true;
            cbShowProSpe.IsChecked = mSetting.IsShowProSpe;
            cbShowProSpe.Click += (sender, args) => mSetting.IsShowProSpe = cbShowProSpe.IsChecked == true;
            cbSelectAllPro.IsChecked = mSetting.IsSelectAllPro;
            cbSelectAllPro.Click += (sender, args) => mSetting.IsSelectAllPro = cbSelectAllPro.IsChecked == true;
            cbShowLoosePro.IsChecked = mSetting.IsShowLoosePro;
            cbShowLoosePro.Click += (sender, args) => mSetting.IsShowLoosePro = cbShowLoosePro.IsChecked == true;
            cbInitiateShortcutKey.IsChecked = mSetting.IsInitiateShortcutKey;
            cbInitiateShortcutKey.Click += (sender, args) => mSetting.IsInitiateShortcutKey = cbInitiateShortcutKey.IsChecked == true;

            // 下拉框和输入框在离开本页时保存
            Unloaded += (sender, args) =>
            {
                // The pattern match skips the write when nothing is selected, so the stored value
                // stays instead of being cleared.
                if (cbSelectedModel.SelectedItem is string model) mSetting.SelectedModel = model;
                if (cbProSort.SelectedItem is string sort) mSetting.ProSort = sort;
                // Text is stored exactly as typed with no numeric check; an empty box stores an
                // empty string.
                mSetting.WidthNumber = tbWidthNumber.Text;
                mSetting.HeightNumber = tbHeightNumber.Text;
                mSetting.WhenKeyboardOpenHeightNumber = tbWhenKeyboardOpenHeightNumber.Text;
                mSetting.ProNameSize = tbProNameSize.Text;
                mSetting.ProbarAndPriceSize = tbProbarAndPriceSize.Text;
                mSetting.ProPriceAndNumAndTotalSize = tbProPriceAndNumAndTotalSize.Text;
            };
        }
    }
}
