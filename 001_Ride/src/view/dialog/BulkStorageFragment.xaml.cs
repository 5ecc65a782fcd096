/*
 * Builds a batch stock-in list, keeps it in the local BatchInStockDao table and submits it as a
 * purchase order. Each edit, whether a scanned barcode, a plus or minus button, a keypad key or a
 * row delete, writes to the DAO first. SetUI then re-queries the DAO to refresh the product-kind
 * count and the total value. A row's quantity or cost-price box becomes the keypad target through
 * mCurTextBox, mProduct and IsChangeCostPrice. CommitAndAduit posts the order with the chosen
 * supplier, and on success AuditOrder approves it. It then adds the quantities to each product's
 * stock, saves those products and empties the list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RestSharp;
using Ride.module.database.dbhelper;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.module.shop.model;
using Ride.net;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using Color = System.Windows.Media.Color;

namespace Ride.view.dialog
{
    /// <summary>
    /// 批量入库
    /// </summary>
    public partial class BulkStorageFragment : BaseUserControl, KeyboardEventListener
    {
        /// <summary>
        /// Cached copy of the DAO rows, which SetUI and most handlers replace with a fresh query.
        /// </summary>
        private List<Product> mProducts = new List<Product>();
        /// <summary>
        /// The keypad target: the selected text box, the row product it edits and whether the cost
        /// price (true) or the quantity ChangeNum (false) is edited.
        /// </summary>
        private TextBox mCurTextBox = null;
        private Product mProduct = null;
        private bool IsChangeCostPrice;
        private BatchInStockDao mBatchInStockDao;
        /// <summary>
        /// When true, the next keypad key replaces the box text instead of appending to it.
        /// SelectInputBox sets it back to true.
        /// </summary>
        private bool IsFirstInput = true;
        private SupplierInfo mSupplierInfo;
        private SolidColorBrush BrushUnselect = new SolidColorBrush { Color = Colors.LightGray };
        private SolidColorBrush BrushSelect = new SolidColorBrush { Color = Color.FromRgb(0x01, 0xbe, 0x6c) };

        public BulkStorageFragment()
        {
            InitializeComponent();
        }


        protected override void InitData()
        {
            mBatchInStockDao = DaoManager.Get().BatchInStockDao();
            mProducts = mBatchInStockDao.Query();
            lvOrderPro.ItemsSource = mProducts;
            SetUI();
            crlKeyboard.SetListener(this);
        }

        protected override void InitView()
        {
            ViewOnClick.OnClickDown(bdEnter, (sender, args) =>
            {
                OnEnter();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(bdClearPros, (sender, args) =>
            {
                // Clearing asks for confirmation, then deletes every stored row and gives the list
                // a new empty source.
                this.AlertDialog("确定清空列表吗", () =>
                {
                    mBatchInStockDao.DeleteAll();
                    lvOrderPro.ItemsSource = mProducts = new List<Product>();
                    lvOrderPro.Items.Refresh();
                    SetUI();
                });
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(tbProSupplier, (sender, args) =>
            {
                var dialog = new SelectInfoDialog("供应商", Window.GetWindow(this));
                // The chosen supplier is kept for CommitAndAduit, which refuses to submit without
                // one.
                dialog.SetSupplierLisenter((info) =>
                {
                    mSupplierInfo = info;
                    tbProSupplier.Text = info.name;
                });
                dialog.ShowDialog();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(bdCommitAndAduit, (sender, args) =>
            {
                CommitAndAduit();
                args.Handled = true;
            });

        }

        public void OnClickNum(string num)
        {
            if (mCurTextBox == null) return;
            if (IsFirstInput)
            {
                IsFirstInput = false;
                mCurTextBox.Text = num;
            }
            else
            {
                string s = mCurTextBox.Text;
                bool exist = s.Contains(".");
                if (exist)
                {
                    int index = s.IndexOf(".", System.StringComparison.Ordinal);
                    // Limits decimals to two for cost price and three for quantity. For example,
                    // "1.23" gives 4 - 1 = 3 > 2, so cost price takes no more digits, while
                    // quantity accepts one more digit to reach "1.234" and then stops.
                    if (s.Length - index > (IsChangeCostPrice ? 2 : 3)) return;
                }
                mCurTextBox.Text += num;
            }
            // Without a row product only the box text changes and nothing is stored.
            if (mProduct == null) return;
            var value = mCurTextBox.Text;
            if (IsChangeCostPrice)
            {
                mProduct.CostPrice = value;
            }
            else
            {
                mProduct.ChangeNum = value;
            }
            // Every keystroke is saved at once, so the stored row always matches the box.
            mBatchInStockDao.UpData(mProduct);
            SetUI();
        }

        public void OnClickDot()
        {
            if (mCurTextBox == null) return;
            if (IsFirstInput)
            {
                IsFirstInput = false;
                // A dot typed first starts the value as "0.", and a second dot is ignored.
                mCurTextBox.Text = "0.";
            }
            else
            {
                string s = mCurTextBox.Text;
                bool exist = s.Contains(".");
                if (exist) return;
                mCurTextBox.Text += ".";
            }
            if (mProduct == null) return;
            var value = mCurTextBox.Text;
            if (IsChangeCostPrice)
            {
                mProduct.CostPrice = value;
            }
            else
            {
                mProduct.ChangeNum = value;
            }
            mBatchInStockDao.UpData(mProduct);
            SetUI();
        }

        public void OnClickBackspace()
        {
            if (mCurTextBox == null) return;
            string s = mCurTextBox.Text;
            int length = s.Length;
            // An empty box stays empty, one character clears the box, and longer text loses its
            // last character.
            switch (length)
            {
                case <= 1:
                    if (length == 1) mCurTextBox.Clear();
                    break;
                default:
                    mCurTextBox.Text = s.Substring(0, length - 1);
                    break;
            }
            if (mProduct == null) return;
            var value = mCurTextBox.Text;
            if (IsChangeCostPrice)
            {
                mProduct.CostPrice = value;
            }
            else
            {
                mProduct.ChangeNum = value;
            }
            mBatchInStockDao.UpData(mProduct);
            SetUI();
        }
        public void OnClickFunctionButton()
        {
        }

        public void OnClickConfirm()
        {
            string barcode = crlSearch.Text;
            // Looks the barcode up in the product pool, then either raises the stored quantity or
            // adds a new row.
            if (barcode.IsEmpty()) return;
            Product product = ProPool.Get().GetProduct(barcode);
            if (product != null)
            {
                mProducts = mBatchInStockDao.Query();
                try
                {
                    // First throws when no stored row has this barcode, so the catch block is the
                    // path that inserts a product not yet in the list.
                    Product find = mProducts.First((pro) => product.bar_code.Equals(pro.bar_code));
                    // Parses the quantity to three decimals and adds one, so a stored quantity of
                    // 2 becomes 3.
                    find.ChangeNum = (find.ChangeNum.Trim(3) + 1).Format3();
                    mBatchInStockDao.UpData(find);
                }
                catch (Exception)
                {
                    mBatchInStockDao.Insert(product);
                }
                mProducts = mBatchInStockDao.Query();
                lvOrderPro.ItemsSource = mProducts;
                SetUI();
            }
            else
            {
                Toast.WaringGlobal("未找到条码为：" + barcode + "的商品");
            }
            // The keypad is closed and the search box cleared whether or not the barcode was
            // found.
            popCalculator.IsOpen = false;
            crlSearch?.Clear();
        }

        public void OnEnter()
        {
            OnClickConfirm();
        }

        public void Append(string input)
        {
            crlSearch.AppendText(input);
        }


        public void BackSpace()
        {
            string s = crlSearch.Text;
            int length = s.Length;
            switch (length)
            {
                case <= 1:
                    if (length == 1) crlSearch.Clear();
                    break;
                default:
                    crlSearch.Text = s.Substring(0, length - 1);
                    break;
            }
        }

        private void OnClickDeletePro(object sender, MouseButtonEventArgs e)
        {
            // Finds the clicked row's Product by walking from the clicked element up to its
            // ListBoxItem container and taking that item's DataContext.
            if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(lvOrderPro, source) is ListBoxItem item && item.DataContext is Product pro)
            {
                mBatchInStockDao.Delete(pro.bar_code);
                mProducts = mBatchInStockDao.Query();
                lvOrderPro.ItemsSource = mProducts;
                SetUI();
                e.Handled = true;
            }
        }
        /// <summary>
        /// 变化数量
        /// </summary>
        private void OnClickTeztBoxForInput(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(lvOrderPro, source) is ListBoxItem item && item.DataContext is Product pro)
            {
                if (sender is TextBox et)
                {
                    if (mCurTextBox != null)
                    {
                        // Puts the previously selected box back to the thin unselected border
                        // before a new box takes the highlight.
                        mCurTextBox.BorderBrush = BrushUnselect;
                        mCurTextBox.BorderThickness = new Thickness(0.5);
                    }
                    mProduct = pro;
                    IsChangeCostPrice = false;
                    SelectInputBox(et);
                }
                e.Handled = true;
            }
        }
        /// <summary>
        /// 变化成本价
        /// </summary>
        private void OnClickTeztBoxForInputV2(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(lvOrderPro, source) is ListBoxItem item && item.DataContext is Product pro)
            {
                if (sender is TextBox et)
                {
                    if (mCurTextBox != null)
                    {
                        mCurTextBox.BorderBrush = BrushUnselect;
                        mCurTextBox.BorderThickness = new Thickness(0.5);
                    }
                    mProduct = pro;
                    IsChangeCostPrice = true;
                    SelectInputBox(et);
                }
                e.Handled = true;
            }
        }

        private void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            et.BorderBrush = BrushSelect;
            et.BorderThickness = new Thickness(2);
            // Opens the keypad and arms IsFirstInput, so the first key replaces the value the box
            // shows.
            popCalculator.IsOpen = IsFirstInput = true;
            popCalculator.Focus();
        }

        private void OnClickRedueProNum(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(lvOrderPro, source) is ListBoxItem item && item.DataContext is Product pro)
            {
                // Reduces the quantity only while it is above 1, so 1 stays at 1, while 1.5
                // becomes 0.5.
                if (pro.ChangeNum.Trim(3) > 1)
                    pro.ChangeNum = (pro.ChangeNum.Trim(3) - 1).Format3();
                // The row is saved and the list reloaded even when the quantity did not change.
                mBatchInStockDao.UpData(pro);
                mProducts = mBatchInStockDao.Query();
                lvOrderPro.ItemsSource = mProducts;
                SetUI();
                e.Handled = true;
            }
        }
        private void OnClickAddProNum(object sender, MouseButtonEventArgs e)
        {
            if (e.OriginalSource is DependencyObject source && ItemsControl.ContainerFromElement(lvOrderPro, source) is ListBoxItem item && item.DataContext is Product pro)
            {
                pro.ChangeNum = (pro.ChangeNum.Trim(3) + 1).Format3();
                mBatchInStockDao.UpData(pro);
                mProducts = mBatchInStockDao.Query();
                lvOrderPro.ItemsSource = mProducts;
                SetUI();
                e.Handled = true;
            }
        }

        private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            popCalculator.IsOpen = false;
        }

        private void SetUI()
        {
            // Replaces mProducts with a fresh query. The kind count is the number of rows, and the
            // total sums each row's ChangeTotailPrice parsed to two decimals.
            mProducts = mBatchInStockDao.Query();
            var count = mProducts.Count;
            var market_value = mProducts.Sum(pro => pro.ChangeTotailPrice.Trim(2));
            tbKindCount.Text = count.ToString();
            tbTotailPrice.Text = market_value.Format();
        }
        private void CommitAndAduit()
        {
            var list = mBatchInStockDao.Query();
            // An empty list stops submission before any request is built.
            if (list == null || list.Count <= 0)
            {
                Toast.WaringGlobal("请先添加商品");
                return;
            }
            var map = Map();
            map.Put("remark", "");
            map.Put("shop_id", ShopConfigUtils.Get().GetShopId());
            map.Put("company_id", ShopConfigUtils.Get().GetShop().company_id);
            //找出员工姓名
            var staffNo = LocalData.Get("STAFF_NO", "");
            Staff staff = ShopConfigUtils.Get().GetStaffByNo(staffNo);
            if (staff != null) map.Put("op_user_id", staff.name);
            map.Put("op_user_id", staffNo);
            // The supplier check comes after the shop and staff fields have been added, so a
            // missing supplier returns without sending anything.
            if (mSupplierInfo == null)
            {
                Toast.WaringGlobal("请选择供应商");
                return;
            }
            map.Put("supplier_id", mSupplierInfo.id);
            map.Put("supplier_name", mSupplierInfo.name);
            JsonArray array = new JsonArray();
            try
            {
                // Each stored row becomes one purchase line. The quantity ChangeNum fills both
                // total_weight and mini_amount, and type defaults to a fixed label when it is
                // null.
                array.AddRange(list.Select((Product g) =>
                {
                    JsonObject jsonObject = new JsonObject();
                    jsonObject.Add("amount", g?.UIAmount);
                    jsonObject.Add("proid", g.proid);
                    jsonObject.Add("sku_no", g.sku_no);
                    jsonObject.Add("name", g.name);
                    jsonObject.Add("unit_name", g.unit_name);
                    jsonObject.Add("price", g.CostPrice);
                    jsonObject.Add("total_weight", g?.ChangeNum);
                    jsonObject.Add("total_tare_weight", "0");
                    jsonObject.Add("mini_amount", g?.ChangeNum);
                    jsonObject.Add("total", g.ChangeTotailPrice);
                    jsonObject.Add("supplier_id", g.supplier_id);
                    jsonObject.Add("supplier_name", g.supplier_name);
                    jsonObject.Add("qgp", g?.qgp ?? "");
                    jsonObject.Add("produce_date", g?.produce_date ?? "");
                    jsonObject.Add("type", g?.type ?? "普通");
                    return jsonObject;
                }));
            }
            catch (Exception)
            {
            }
            map.Put("prolist", JsonUtils.ToJson(array));

            var pm = Map("order", JsonUtils.ToJson(map));
            HttpRequester.Post<GetTransferGoodsOrderDetailResult>(ApiClient.ADD_WXA_PURCHASE_ORDER, pm,
                (GetTransferGoodsOrderDetailResult data) =>
                {
                    if (data.IsSucceed())
                    {
                        // Approval is a second request that uses the order number returned by this
                        // create call.
                        AuditOrder(data.result.no);
                    }
                    else { Toast.WaringGlobal(data.getErrMsg()); }
                });

        }

        private void AuditOrder(string no)
        {
            var pm = Map();
            pm.Put("status", "pass");
            pm.Put("no", no);
            pm.Put("shop_id", ShopConfigUtils.Get().GetShopId());
            // Disables the control while the audit is in flight, and both the success and error
            // callbacks enable it again.
            IsEnabled = false;
            HttpRequester.Post<BaseResult>(ApiClient.PURCHASE_ORDER_AUDIT, pm, (BaseResult data) =>
            {
                IsEnabled = true;
                if (data.IsSucceed())
                {
                    Toast.SuccessGlobal("批量入库成功");
                    //==入库成功==
                    List<Product> listSaveBatchPro = mBatchInStockDao.Query();
                    List<Product> saveProList = new List<Product>();
                    foreach (Product pro in listSaveBatchPro)
                    {
                        // Adds the stocked-in quantity to current stock, so a current stock of 10
                        // with a quantity of 3 becomes 13. The quantity is reset to "1" before the
                        // product goes back into the pool.
                        pro.curr_stock = (pro.curr_stock.Trim(2) + pro.ChangeNum.Trim(2)).Format3();
                        pro.ChangeNum = "1";
                        saveProList.Add(pro);
                        ProPool.Get().Put(pro);
                    }
                    // In a background task, appends the updated products as one JSON entry to the
                    // stored product entries, then deletes and rewrites the table.
                    TaskManager.Get().Add2Stack(new SimpleTask(() =>
                    {
                        //保存入库成功的商品
                        ProductDao productDao = DaoManager.Get().ProductDao();
                        List<string> localSavedProDatas = productDao.QueryAll();
                        if (localSavedProDatas != null)
                        {
                            localSavedProDatas.Add(JsonUtils.ToJson(saveProList));
                            // Locks on the interned string literal, so any other code that locks
                            // the same literal shares this lock.
                            lock ("Save2db")
                            {
                                DaoManager.Get().ProductDao().DeleteAll();
                                DaoManager.Get().ProductDao().Insert(localSavedProDatas);
                            }
                        }
                    }));
                    // After a successful audit the local list, the supplier choice and the totals
                    // are all reset for the next batch.
                    mBatchInStockDao.DeleteAll();
                    lvOrderPro.ItemsSource = mProducts = new List<Product>();
                    mSupplierInfo = null;
                    tbProSupplier.Clear();
                    SetUI();
                }
                else Toast.WaringGlobal(data.getErrMsg());
            }, (string err) =>
            {
                IsEnabled = true;
            });
        }

    }
}
