/*
 * Shows read-only subscription expiry details: company, shop, package, expiry date and service
 * provider from the ExpireInfo passed in. The contact name and phone come from Debug.MkResult. The
 * labels are filled once when the view initialises, and Escape or the tbEsc control closes the
 * dialog.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.window;

namespace Ride.view.dialog
{
    public partial class AnticipatoryWarningDialog : BaseDialog
    {
        private ExpireInfo mExpireInfo;

        public AnticipatoryWarningDialog(ExpireInfo info, Window owner) : base(owner)
        {
            mExpireInfo = info;
            InitializeComponent();
        }

        protected override void InitData()
        {
            Map<Key, Action> map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            ViewOnClick.OnClickDown(tbEsc, (sender, e) =>
            {
                Close();
                e.Handled = true;
            });


            refreshUi();
        }

        /// <summary>
        /// A null info leaves every label as designed. A null Debug.MkResult gives an empty value
        /// after the label prefix, because concatenating null adds nothing.
        /// </summary>
        private void refreshUi()
        {
            var dataEntity = mExpireInfo;
            if (dataEntity == null)
                return;
            var result = Debug.MkResult;
            InfoName.Text = "商户信息：" + dataEntity.company_name;
            InfoId.Text = "门店编号：" + dataEntity.shop_id;
            InfoType.Text = "套餐版本：" + dataEntity.industry_name;
            InfoDate.Text = "有效期至：" + dataEntity.expire_time;
            InfoFacilitator.Text = "服  务  商：" + dataEntity.service_name;
            InfoLinkman.Text = "联  系  人：" + result?.C_联系人;
            Infotel.Text = "联系电话：" + result?.C_电话;
        }
    }
}
