/*
 * Binds the shopping-cart section of the settings window to the shared ShoppingCartSetting object
 * and moves that section's stored configuration to and from the server. InitData must run before
 * InitView, because InitView reads mSetting and mListMatchaType to fill the controls. Each check
 * box and radio button writes its new value straight back into mSetting. Upload and download work
 * on the JSON kept in LocalData under SETTING_SHOPPING_CART, not on mSetting.
 */
using Ride.module.setting;
using Ride.module.setting.model;
using Ride.module.shop;
using Ride.util;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Ride.view.control.settingwindow
{
    public partial class ShoppingCartSettingFragment : BaseUserControl
    {

        /// <summary>
        /// The settings object obtained from GlobalSetting; the event handlers below change it in
        /// place.
        /// </summary>
        private ShoppingCartSetting mSetting;

        /// <summary>
        /// The radio buttons for the default match choice, matched against DefMatch by their
        /// displayed text.
        /// </summary>
        private List<RadioButton> mListMatchaType;

        public ShoppingCartSettingFragment()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            mSetting = GlobalSetting.Get().ShoppingCartSetting;
            // Adding another match option means adding its radio button here, or it is neither
            // preselected nor saved.
            mListMatchaType = new List<RadioButton>() { rbGiveUp, rbRound };
        }

        protected override void InitView()
        {
            rbUploading.Click += (o, e) =>
            {
                Uploading();
            };
            rbDownload.Click += (o, e) =>
            {
                DownLoad();
            };
            cbOverlay.IsChecked = mSetting.Overlay;
            OrderProMatcha.IsChecked = mSetting.OrderProMatcha;
            LooseProRemoveThree.IsChecked = mSetting.LooseProRemoveThree;
            string defMatch = mSetting.DefMatch;
            foreach (var item in mListMatchaType)
            {
                // The match is by exact text, so if no button's Content equals DefMatch, no button
                // is preselected.
                if (item.Content.ToString().Equals(defMatch))
                {
                    item.IsChecked = true;
                }
                // The handler is attached after IsChecked is set, so preselecting a button does
                // not write DefMatch back. Only Checked is handled, because the button being
                // unchecked in the group needs no write.
                item.Checked += OnDefPayItemChanged;
            }
            // These handlers are also attached after the initial IsChecked values, so loading the
            // controls does not fire them. Both Checked and Unchecked are handled, so both true
            // and false reach mSetting.
            cbOverlay.Checked += OnOverlayChanged;
            cbOverlay.Unchecked += OnOverlayChanged;
            OrderProMatcha.Checked += OnOverlayChangedV2;
            OrderProMatcha.Unchecked += OnOverlayChangedV2;
            LooseProRemoveThree.Checked += OnOverlayChangedV3;
            LooseProRemoveThree.Unchecked += OnOverlayChangedV3;
        }

        private void OnDefPayItemChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var obj = sender as RadioButton;
            if (obj == null) return;
            var txt = obj.Content.ToString();
            mSetting.DefMatch = txt;
        }

        private void OnOverlayChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            var obj = sender as CheckBox;
            if (obj == null) return;
            var isChecked = obj.IsChecked;
            // A three-state check box can report null; in that case the stored value is left
            // unchanged.
            if (isChecked.HasValue)
                mSetting.Overlay = isChecked.Value;
        }
        private void OnOverlayChangedV2(object sender, System.Windows.RoutedEventArgs e)
        {
            var obj = sender as CheckBox;
            if (obj == null) return;
            var isChecked = obj.IsChecked;
            if (isChecked.HasValue)
                mSetting.OrderProMatcha = isChecked.Value;
        }
        private void OnOverlayChangedV3(object sender, System.Windows.RoutedEventArgs e)
        {
            var obj = sender as CheckBox;
            if (obj == null) return;
            var isChecked = obj.IsChecked;
            if (isChecked.HasValue)
                mSetting.LooseProRemoveThree = isChecked.Value;
        }

        public void Uploading()
        {
            AlertDialog("请确保当前配置已在本地生效，否则上传的则是上次配置", () =>
            {
                ShoppingCartSettingModel vipSetting = new ShoppingCartSettingModel();
                // The payload is the JSON stored locally, parsed and serialised again, not the
                // in-memory mSetting, so changes that only exist in mSetting are not sent.
                vipSetting = JsonUtils.FromJson<ShoppingCartSettingModel>(LocalData.Get("SETTING_SHOPPING_CART", ""));
                var data = JsonUtils.ToJson(vipSetting);
                string shopId = ShopConfigUtils.Get().GetShop().id;
                Map<string, string> mapParams = new Map<string, string>();
                mapParams.Put("shop_id", shopId);
                mapParams.Put("key", "setshoppingcard");
                mapParams.Put("data", data);
                // The request is synchronous inside the dialog callback. A failed upload shows no
                // message; only success gives a toast.
                var result = net.RestCsharp.HttpRequester.PostSync<net.result.LorsaliaResult<string>>(net.ApiClient.UPLOADCONFIG, mapParams);
                if (result.IsSucceed())
                    Toast.Success("上传成功");
            });
        }

        public void DownLoad()
        {
            AlertDialog("若提示成功，重新登录后配置生效", () =>
            {
                string shopId = ShopConfigUtils.Get().GetShop().id;
                Map<string, string> mapParams = new Map<string, string>();
                mapParams.Put("shop_id", shopId);
                mapParams.Put("key", "setshoppingcard");
                // Same shop_id and key as the upload, so this fetches what was last uploaded for
                // this shop.
                var result = net.RestCsharp.HttpRequester.PostSync<net.result.LorsaliaResult<string>>(net.ApiClient.LOADCONFIG, mapParams);
                if (!result.IsSucceed())
                {
                    Toast.Waring("下载失败，请重试");
                    return;
                }
                var data = result.data;
                if (data.IsEmpty())
                {
                    Toast.Waring("当前暂无收银机上传配置");
                    return;
                }
                var vipSetting = JsonUtils.FromJson<ShoppingCartSettingModel>(data);
                // Only LocalData is overwritten; mSetting and the controls on screen keep their
                // old values.
                LocalData.PutObj("SETTING_SHOPPING_CART", vipSetting);
                Toast.Success("下载成功");
            });
        }
    }
}
