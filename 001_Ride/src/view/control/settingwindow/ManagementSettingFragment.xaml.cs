/*
 * Shows the logged-in staff member's name and number, looked up from the number saved under
 * STAFF_NO, and opens the change-password dialog.
 */
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.util;
using Ride.view.dialog;
using System.Windows;

namespace Ride.view.control.settingwindow
{
    /// <summary>
    /// 管理设置
    /// </summary>
    public partial class ManagementSettingFragment : BaseUserControl
    {
        public ManagementSettingFragment()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
        }

        protected override void InitView()
        {
            var staffNo = LocalData.Get("STAFF_NO", "");
            var staff = ShopConfigUtils.Get().GetStaffByNo(staffNo);

            // If no staff member matches the saved number, the name is left blank while the number
            // is still shown.
            this.tbStaffName.Text = staff?.name;
            this.tbStaffNo.Text = staffNo;

            this.btChangePassword.Click += (sender, args) =>
            {
                // Opens the dialog modally, so the handler waits until it closes.
                new ChangeStaffPasswordDialog(null).ShowDialog();
                args.Handled = true;
            };
        }
    }
}
