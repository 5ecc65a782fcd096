/*
 * A dialog that shows which products the AI scale recognises on the platform and clears the
 * learning data for one chosen product. It registers as a scale watcher after init and unregisters
 * on close, so weight readings reach OnGet. A reading above 10 triggers one AI match per
 * placement. Matched barcodes are looked up in the product pool and listed. Clicking a listed item
 * asks for confirmation before clearing that barcode's data.
 */
using Ride.hardware;
using Ride.hardware.scale;
using Ride.hardware.scale.aiscale;
using Ride.module.product;
using Ride.module.product.model;
using Ride.util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.TextFormatting;
using Window = HandyControl.Controls.Window;

namespace Ride.view.window
{
    /// <summary>
    /// CleatLearningDataByCodeDialog.xaml 的交互逻辑
    /// </summary>
    public partial class CleatLearningDataByCodeDialog : dialog.BaseDialog, ScaleWeighListener
    {

        /// <summary>
        /// Products recognised for the goods now on the scale, keyed by barcode; this map is the
        /// list's item source and is emptied when the weight drops below 10.
        /// </summary>
        private Map<string, Product> mProductMap;
        /// <summary>
        /// Gates matching so it runs once per placement: OnGet sets it false after a match and true
        /// again once the scale reads below 10.
        /// </summary>
        private bool firstRecognize = true;
        public CleatLearningDataByCodeDialog(Window owner = null) : base(owner)
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            if (mProductMap == null)
                mProductMap = new Map<string, Product>();
            ViewOnClick.OnClickDown(this.crlBack, CrlBack_MouseLeftButtonUp);
        }

        protected override void AfterInit()
        {
            try
            {
                // Without this registration OnGet is never called; exceptions are swallowed so the
                // dialog still opens without a scale.
                ScaleManager.Get().RegisterWatcher(this, false);
            }
            catch (Exception)
            {
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            try
            {
                // Unregisters the same watcher so readings stop once the dialog is gone.
                ScaleManager.Get().UnregisterWatcher(this, false);
            }
            catch (Exception)
            {
            }
            base.OnClosed(e);
        }
        private void CrlBack_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.Close();
            e.Handled = true;
        }
        public void OnGet(float gWeight)
        {
            // Readings are handled on the UI thread because they update the list and toasts, and
            // are dropped while the dialog is not the active window.
            RunOnUiThread(() =>
            {
                if (!this.IsActive)
                    return;
                var w = gWeight;
                // A reading of 250 takes the first case and 3 takes the second; exactly 10 matches
                // neither, so nothing changes.
                switch (w)
                {
                    case float n when n > 10: // 有货物
                        if (!firstRecognize)
                            return;
                        // When the match returns null, firstRecognize stays true and the next
                        // reading above 10 retries.
                        ReturnProMessage AiRecognitionResult = AIScaleManager.Get().AiMatch(false, gWeight);
                        if (AiRecognitionResult == null)
                            return;
                        List<ReturnPro> cureertRecognitionResult = AiRecognitionResult.data;
                        if (cureertRecognitionResult.Count > 0)
                        {
                            AiRecognition(cureertRecognitionResult);
                        }else
                        {
                            ToastWaring("未识别到商品，不用清除", 2);
                        }
                        // Set after both a non-empty and an empty result, so the same placement is
                        // not matched again.
                        this.firstRecognize = false;
                        break;
                    case float n when n < 10: // 无货物
                        if (!firstRecognize)
                            this.firstRecognize = true;
                        if(mProductMap.Count > 0)
                            mProductMap.Clear();
                        break;
                }

            });
        }
        private void AiRecognition(List<ReturnPro> list)
        {
            if (!IsActive && !(list != null && list.Count > 0))
                return;

            // Codes with no product in the pool are dropped.
            var targetProducts = list.Select(p => ProPool.Get().GetProByBarcode(p?.code))
                     .Where(product => product != null);
            foreach (Product product in targetProducts)
            {
                // An existing entry for the same barcode is kept as is.
                if (!mProductMap.ContainsKey(product.bar_code))
                {
                    mProductMap.Put(product.bar_code, product, KeyAlreadyExistAction.REPLACE);
                }
            }
            var cureertRecognitionResult = mProductMap.Values;
            if (cureertRecognitionResult == null || cureertRecognitionResult.Count <= 0)
            {
                ToastWaring("未找到识别商品，请重试", 2);
                return;
            }
            lbProductList.ItemsSource = cureertRecognitionResult;
            lbProductList.Items.Refresh();
        }
        public void OnKeep(float weight)
        {
        }

        public void OnFloating()
        {
        }

        private void OnClickClearByCode(object sender, MouseButtonEventArgs e)
        {
            // Finds the list item that contains the clicked element; a click outside any item
            // gives null and nothing happens.
            var sourceItem = ItemsControl.ContainerFromElement(lbProductList, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (sourceItem == null) return;
            Product product = sourceItem.DataContext as Product;
            if (product != null)
            {
                // Prefers the pool's current product and falls back to the listed object for the
                // name and barcode.
                Product gotproduct = ProPool.Get().GetProduct(product.bar_code) ?? product;
                AlertDialog($"确认清除商品{gotproduct.name}的学习数据吗", () =>
                {
                    // A toast appears only when clearing returns true.
                    bool result = AIScaleManager.Get().CleatLearningDataByCode(gotproduct.bar_code);
                    if (result)
                        ToastSuccess("清除成功", 2);
                }, null, "确定", "取消", "");
            }

            e.Handled = true;
        }
    }
}
