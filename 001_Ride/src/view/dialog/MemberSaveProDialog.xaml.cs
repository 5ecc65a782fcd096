/*
 * Records products a member leaves on deposit. Single digits typed anywhere in the window collect
 * in tbInput, the Back hotkey removes the last one, and Enter looks the barcode up in ProPool,
 * keeping the match in mProduct and showing its fields. The count in tbSaveCount is set with the
 * plus and minus buttons or an input dialog. The confirm button posts the product, its count and
 * the card number, and success clears the product for the next scan.
 */
using HandyControl.Controls;
using Ride.module.hotkey;
using Ride.module.product;
using Ride.module.product.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;
using RestSharp;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Clipboard = System.Windows.Clipboard;

namespace Ride.view.dialog
{
    /// <summary>
    /// MemberSaveProDialog.xaml 的交互逻辑
    /// </summary>
    public partial class MemberSaveProDialog : BaseDialog
    {
        /// <summary>
        /// Member card number, sent as vip_no with every deposit.
        /// </summary>
        private string mCardNo;

        /// <summary>
        /// Product from the last successful barcode lookup; null before the first scan and after
        /// each successful save.
        /// </summary>
        private Product mProduct;

        public MemberSaveProDialog(string cardNo, HandyControl.Controls.Window owner = null) : base(owner)
        {
            mCardNo = cardNo;
            InitializeComponent();
        }

        protected override void InitData()
        {
            Map<Key, Action> map = new Map<Key, Action>();
            // Binds the Back key to BackSpace for this dialog; REPLACE overwrites any Back entry
            // already in the map.
            map.Put(Key.Back, new Action(this.BackSpace), KeyAlreadyExistAction.REPLACE);//回退键
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            btCancle.Click += new RoutedEventHandler((object sender, RoutedEventArgs args) =>
            {
                Close();
                args.Handled = true;
            });
            Back.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            tbSaveCount.OnClickDown((sender, args) =>
            {
                var dialog = new InputDialog.InputPriceDialog(this);
                // The count dialog caps input at 10000.
                dialog.SetLimit(10000);
                dialog.tvTitle.Text = "请输入商品寄存数量(商品：" + tbProName.Text + ")";
                dialog.tvHint.Text = "请输入商品寄存数量";
                dialog.SetAction((s) =>
                {
                    // Empty or non-positive entries get a warning and leave the count unchanged;
                    // an accepted entry is copied as typed.
                    if(s.IsEmpty() || DecimalUtils.Trim(s) <= 0f)
                    {
                        ToastWaring("输入有误，请重新输入!");
                        return false;
                    }
                    else
                    {
                        tbSaveCount.Text = s;
                        return true;
                    }
                });
                dialog.ShowDialog();
                args.Handled = true;
            });
            btEnter.Click += new RoutedEventHandler((object sender, RoutedEventArgs args) =>
            {
                SavePro();
                args.Handled = true;
            });
            bdReduce.OnClickDown((sender, args) =>
            {
                string content = tbSaveCount.Text;
                float count = DecimalUtils.Trim(content);
                // Minus acts only above 1, so it never takes the count below 1: "3" becomes "2"
                // and "1" stays. InvariantCulture keeps a dot separator, so "2.5" becomes "1.5".
                if (count > 1f)
                {
                    tbSaveCount.Text = (count - 1).ToString(CultureInfo.InvariantCulture);
                }
                args.Handled = true;
            });
            bdAdd.OnClickDown((sender, args) =>
            {
                string content = tbSaveCount.Text;
                float count = DecimalUtils.Trim(content);
                // Plus adds one to the parsed value with no upper bound.
                tbSaveCount.Text = (count + 1).ToString(CultureInfo.InvariantCulture);
                args.Handled = true;
            });
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Enter searches for the barcode in tbInput and is marked handled before the base
            // handler runs.
            if (e.Key == Key.Enter)
            {
                OnSearch();
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// Checks the count and that a product was scanned, then sends a one-element prolist JSON
        /// array with the product's fields and count.
        /// </summary>
        private void SavePro()
        {
            if (DecimalUtils.Trim(tbSaveCount.Text) < 0f)
            {
                ToastWaring("寄存数量有误，请重新输入");
                return;
            }
            if (mProduct == null)
            {
                ToastWaring("请先扫描商品条码");
                return;
            }
            var prolist = new JsonArray();
            // A product has been scanned here, so its fields are sent.
            prolist.Add(new JsonObject()
            {
                { "unit", mProduct?.unit_name },
                { "proid", mProduct?.proid },
                { "sku_no", mProduct?.sku_no},
                { "name", mProduct?.name},
                { "bar_code", mProduct?.bar_code},
                { "num", tbSaveCount.Text},
            });
            var map = new Map<string, string>() { { "prolist", prolist.ToString() } };
            // The card number is added with REPLACE, so it always holds mCardNo.
            map.Put("vip_no", mCardNo, KeyAlreadyExistAction.REPLACE);
            HttpRequester.Post<BaseResult>(ApiClient.SAVE_DEPOSIT_PRO, map, (data) =>
            {
                if (data.IsSucceed())
                {
                    ToastSuccess("寄存成功");
                    mProduct = null;
                    tbProName.Clear();
                    tbProBarcode.Clear();
                    tbProUnit.Clear();
                    // After a save the count returns to "1" and focus goes back to it for the next
                    // product.
                    tbSaveCount.Text = "1";
                    tbSaveCount.Focus();
                }
                else
                {
                    ToastWaring("寄存失败：" + data.getErrMsg());
                }
            });
        }

        /// <summary>
        /// Removes the last character of tbInput: one character clears the box and an empty box is
        /// left as is.
        /// </summary>
        public void BackSpace()
        {
            string content = tbInput.Text;
            var length = content.Length;
            switch (length)
            {
                case 0:
                    break;
                case 1:
                    tbInput.Clear();
                    break;
                default:
                    tbInput.Text = content.Substring(0, length - 1);
                    break;
            }
        }

        private void OnSearch()
        {
            string content = tbInput.Text;
            if (content.IsEmpty())
                return;
            var pro = ProPool.Get().GetProByBarcode(content);
            // The input is cleared whether or not a product is found, so the next scan starts
            // fresh.
            tbInput.Clear();
            if (pro == null)
            {
                ToastWaring("未找到该商品，请确认条码是否正确");
                return;
            }

            mProduct = pro;
            tbProName.Text = mProduct?.name;
            tbProBarcode.Text = mProduct?.bar_code;
            tbProUnit.Text = mProduct?.unit_name;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            string input = e.Text;
            this.Append(input);
        }

        private void Append(string input)
        {
            // Only single-character input that is a digit is kept: "7" is appended, while "a" or
            // longer composed text is dropped.
            if (string.IsNullOrEmpty(input) || input.Length > 1)
                return;

            if (Regex.IsMatch(input, @"^\d+$"))
            {
                tbInput.AppendText(input);
            }
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // GrowlPanel hosts Growl notifications while this window is active and is released
            // when it deactivates.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
