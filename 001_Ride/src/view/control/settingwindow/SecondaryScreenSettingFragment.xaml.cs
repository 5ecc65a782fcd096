/*
 * Edits the secondary-screen settings held in the shared SecondaryScreenSetting. The enable
 * checkbox writes its value immediately. The scrolling-title text and the mode combo box are
 * copied back only when the control unloads.
 */
using Ride.module.setting;
using Ride.module.setting.model;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Ride.view.control.settingwindow
{
    /// <summary>
    /// 副屏设置
    /// </summary>
    public partial class SecondaryScreenSettingFragment : BaseUserControl
    {
        private SecondaryScreenSetting mSetting;

        public SecondaryScreenSettingFragment()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mSetting = GlobalSetting.Get().SecondaryScreenSetting;
        }

        protected override void InitView()
        {
            this.tbRollTitles.Text = mSetting.RollTitles;
            this.cbPilotModei.Text = mSetting.PilotModei;
            this.cbPilotModei.ItemsSource = new List<string> { "半屏", "全屏" , "电子海报"};

            // The stored value is applied before the handlers are attached, so this initial
            // assignment does not write back.
            IsInitiateSecondaryScreen.IsChecked = mSetting.IsInitiateSecondaryScreen;
            IsInitiateSecondaryScreen.Checked += OnInitiateSecondaryScreen;
            IsInitiateSecondaryScreen.Unchecked += OnInitiateSecondaryScreen;

            // Each text is copied into the setting only when it differs from the stored value.
            this.Unloaded += (sender, args) => 
            {
                if(!mSetting.RollTitles.Equals(this.tbRollTitles.Text))
                {
                    mSetting.RollTitles = this.tbRollTitles.Text;
                }

                if (!mSetting.PilotModei.Equals(this.cbPilotModei.Text))
                {
                    mSetting.PilotModei = this.cbPilotModei.Text;
                }
            };
        }

        /// <summary>
        /// Handles both Checked and Unchecked for the enable checkbox.
        /// </summary>
        private void OnInitiateSecondaryScreen(object sender, RoutedEventArgs e)
        {
            var c = sender as CheckBox;
           
            if (c == null) return;
            var isStart = c.IsChecked;
            // IsChecked is nullable. An indeterminate (null) state leaves the stored value
            // unchanged.
            if (isStart.HasValue) mSetting.IsInitiateSecondaryScreen = isStart.Value;
        }
    }
}
