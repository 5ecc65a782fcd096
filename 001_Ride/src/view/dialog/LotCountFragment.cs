/*
 * Runs a batch stock-count screen: scanned or typed bar codes are looked up in the product pool
 * and kept as rows in a local table through LotCountDao, which every handler re-queries after a
 * change. Tapping a row's quantity box selects it and opens a calculator popup whose digit, dot
 * and backspace handlers rewrite that product's ChangeNum and save it at once. Row plus, minus and
 * delete buttons work the same way through the DAO. Submitting posts all rows as an inventory
 * order and then audits it with the returned order number. Only when both calls succeed are the
 * counts copied into stock and the local table emptied.
 */
using HandyControl.Controls;
using TextBox = System.Windows.Controls.TextBox;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ride.module.database.dbhelper;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.Result;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Ride.view.dialog
{
    /// <summary>
    /// 功能描述：批次盘点 <br></br>
    /// </summary>
    public partial class LotCountFragment : BaseUserControl, KeyboardEventListener
    {
        /// <summary>
        /// 购物车的商品数据内容
        /// </summary>
        private List<Product> mProducts = new List<Product>();

        /// <summary>
        /// The quantity box currently being edited by the calculator keys; null until a row's box
        /// is tapped, and every key handler returns early while it is null.
        /// </summary>
        private TextBox mCurTextBox = null;

        /// <summary>
        /// 当前输入框对应的商品
        /// </summary>
        private Product mProduct;

        /** 是否是第一次输入 */
        private bool IsFirstInput = true;

        /// <summary>
        /// Border brushes that mark which quantity box is selected; the previous box is reset to
        /// the unselected look before a new one is highlighted.
        /// </summary>
        private SolidColorBrush BrushUnselect = new SolidColorBrush() { Color = Colors.LightGray };

        private SolidColorBrush BrushSelect = new SolidColorBrush() { Color = Color.FromRgb(1, 190, 108) };

        /**
         * 临时存储
         */
        private LotCountDao mLotCountDao;

        /// <summary>
        /// Rows live in the LotCountDao table rather than only in memory, so a count in progress is
        /// reloaded from storage when InitData runs.
        /// </summary>
        public LotCountFragment()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            // mProducts is bound to the list and replaced by a fresh query after each change, so
            // the DAO, not the list, holds the current state.
            mLotCountDao = DaoManager.Get().LotCountDao();
            mProducts = mLotCountDao.Query(null);
            lvOrderPro.ItemsSource = mProducts;
            SetUI();
            crlKeyboard.SetListener(this);
        }

        protected override void InitView()
        {
            // Each button handler marks the click handled so ancestor handlers of the same routed
            // event don't also run.
            ViewOnClick.OnClickDown(bdEnter, (object sender, MouseButtonEventArgs args) =>
            {
                OnEnter();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(bdClearPros, (object sender, MouseButtonEventArgs args) =>
            {
                AlertDialog("确定清空列表吗", () =>
                {
                    // Clearing only empties the local table and list; nothing is sent to the
                    // server.
                    mLotCountDao.DeleteAll();
                    lvOrderPro.ItemsSource = mProducts = new List<Product>();
                    lvOrderPro.Items.Refresh();
                }, null, "确定", "取消");
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(bdCommitAndAduit, (object sender, MouseButtonEventArgs args) =>
            {
                CommitAndAduit();
                args.Handled = true;
            });
        }

        /**
         * 数字键
         */
        public void OnClickNum(string num)
        {
            if (mCurTextBox == null) return;
            // The first digit after a box is selected replaces the whole text, so typing 5 over an
            // old value of 12 gives 5, not 125.
            if (IsFirstInput)
            {
                IsFirstInput = false;
                mCurTextBox.Text = num;
            }
            else
            {
                string content = mCurTextBox.Text;
                if (content.Contains("."))
                {
                    int index = content.IndexOf(".", StringComparison.Ordinal);
                    // Limits input to three decimal places: "1.23" has length 4 and the dot at
                    // index 1, 4-1=3 passes and 4 is appended, while "1.234" gives 5-1=4 and the
                    // digit is dropped.
                    if (content.Length - index > 3) return;
                }
                mCurTextBox.Text += num;
            }
            // Every keystroke saves the new text as the product's ChangeNum right away, so an
            // unfinished value such as "2." is stored as it stands.
            if (mProduct != null)
            {
                string changeNum = mCurTextBox.Text;
                mProduct.ChangeNum = changeNum;

                // 保存到数据库
                mLotCountDao.UpData(mProduct);

                SetUI();
            }
        }

        /**
         * 点击点返回
         */
        public void OnClickDot()
        {
            if (mCurTextBox == null) return;
            if (IsFirstInput)
            {
                IsFirstInput = false;
                // A dot as the first key starts the value as "0." so it never begins with a bare
                // dot; a second dot in the same value is ignored.
                mCurTextBox.Text = "0.";
            }
            else
            {
                string content = mCurTextBox.Text;
                if (content.Contains(".")) return;
                mCurTextBox.Text += ".";
            }

            if (mProduct != null)
            {
                string changeNum = mCurTextBox.Text;
                mProduct.ChangeNum = changeNum;

                // 保存到数据库
                mLotCountDao.UpData(mProduct);

                SetUI();
            }
        }

        /**
         * 删除
         */
        public void OnClickBackspace()
        {
            // Backspace does not reset IsFirstInput, so if it is the first key after selecting a
            // box, the next digit still replaces whatever text is left.
            if (mCurTextBox == null) return;
            string content = mCurTextBox.Text;
            int len = content.Length;
            switch (len)
            {
                case 0:
                    break;

                case 1:
                    mCurTextBox.Clear();
                    break;

                default:
                    mCurTextBox.Text = content.Substring(0, len - 1);
                    break;
            }

            // The shortened text, even an empty string, is saved as ChangeNum for the selected
            // product.
            if (mProduct != null)
            {
                string changeNum = mCurTextBox.Text;
                mProduct.ChangeNum = changeNum;

                // 保存到数据库
                mLotCountDao.UpData(mProduct);

                SetUI();
            }
        }

        /**
         * 功能按键
         */
        public void OnClickFunctionButton()
        {
        }

        /// <summary>
        /// Adds the product whose code is in the search box; an existing row with the same bar code
        /// gets its count raised by one instead of a second row.
        /// </summary>
        public void OnClickConfirm()
        {
            string code = crlSearch.Text;
            if (string.IsNullOrEmpty(code)) return;
            // 获取商品
            Product product = ProPool.Get().GetProduct(code);
            if (product != null)
            {
                //已经存在购物车，直接增加1
                mProducts = mLotCountDao.Query(null);

                try
                {
                    // First throws when no stored row has this bar code, and the catch block below
                    // is the path that inserts a new row.
                    Product currProduct = mProducts.First(pro => product.bar_code.Equals(pro.bar_code));

                    //已存在，直接增加数量
                    currProduct.ChangeNum = (DecimalUtils.Trim(currProduct.ChangeNum, 3) + 1f).Format3();
                    mLotCountDao.UpData(currProduct);
                }
                catch (Exception)
                {
                    #region 直接获取库存

                    // Asks the server for this product's current stock, sending the proid with an
                    // empty sku_no; if the call fails the product keeps the curr_stock it had in
                    // the pool.
                    List<JObject> proData = new List<JObject>() { new JObject() { { "proid", product.proid }, { "sku_no", "" } } };
                    ParamsMap map = Map("proData", proData.ToJson());
                    GetProStockByProidResult stockResult = HttpRequester.PostSync<GetProStockByProidResult>(ApiClient.GET_STOCK_BY_PROIDS, map, 10, "");
                    if (stockResult.IsSucceed())
                    {
                        // The result is read as a map from proid to stock, and the value is stored
                        // as an invariant-culture string so the decimal separator does not depend
                        // on the machine's locale.
                        Map<string, float> json = JsonUtils.FromJson<Map<string, float>>(stockResult.result, false);
                        product.curr_stock = json.Get(product.proid).ToString(CultureInfo.InvariantCulture);
                    }

                    #endregion 直接获取库存

                    product.create_time = DateUtils.GetCurFormatDate();
                    mLotCountDao.Insert(product);
                }

                mProducts = mLotCountDao.Query(null);
                lvOrderPro.ItemsSource = mProducts;
                SetUI();
            }
            else
            {
                Toast.WaringGlobal($"未找到条码为：{code}的商品", 2);
            }
            // The calculator popup closes and the search box is cleared whether or not the code
            // was found.
            popCalculator.IsOpen = false;
            this.crlSearch?.Clear();
        }

        public void OnEnter()
        {
            OnClickConfirm();
        }

        /// <summary>
        /// Append, BackSpace and OnEnter act on the search box, which is separate from the quantity
        /// box that the calculator handlers edit.
        /// </summary>
        public void Append(string input)
        {
            crlSearch.AppendText(input);
        }

        public void BackSpace()
        {
            string content = crlSearch.Text;
            int len = content.Length;
            switch (len)
            {
                case 0:
                    return;

                case 1:
                    crlSearch.Clear();
                    break;

                default:
                    crlSearch.Text = content.Substring(0, len - 1);
                    break;
            }
        }

        private void OnClickDeletePro(object sender, MouseButtonEventArgs e)
        {
            Product product = null;
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
            {
                product = listBoxItem.DataContext as Product;
            }
            if (product == null) return;
            // Rows are deleted by bar code, so the bar code identifies a row in the local table.
            mLotCountDao.Delete(product.bar_code);
            mProducts = mLotCountDao.Query(null);
            lvOrderPro.ItemsSource = mProducts;
            SetUI();
            e.Handled = true;
        }

        private void OnClickTeztBoxForInput(object sender, MouseButtonEventArgs e)
        {
            Product product = null;
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
            {
                product = listBoxItem.DataContext as Product;
            }
            if (product == null) return;
            // Selecting a box restores the previous box's border first, then records both the
            // product and its box so later keystrokes update that product.
            TextBox etNum = (TextBox)sender;
            if (etNum != null)
            {
                // 把前一个输入的商品保存一下
                if (mCurTextBox != null)
                {
                    mCurTextBox.BorderBrush = BrushUnselect;
                    mCurTextBox.BorderThickness = new Thickness(0.5);
                }
                this.mProduct = product;
                SelectInputBox(etNum);
            }
            e.Handled = true;
        }

        private void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            et.BorderBrush = BrushSelect;
            et.BorderThickness = new Thickness(2);
            // IsFirstInput is set to true with the popup opening, so the first key typed into the
            // newly selected box replaces its content.
            IsFirstInput = popCalculator.IsOpen = true;
            popCalculator.Focus();
        }

        private void OnClickRedueProNum(object sender, MouseButtonEventArgs e)
        {
            Product product = null;
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
            {
                product = listBoxItem.DataContext as Product;
            }
            if (product == null) return;
            // The count is lowered only while it is above one: 2 becomes 1, 1 stays 1, and 1.5
            // becomes 0.5. The row is saved and the list refreshed either way.
            if (DecimalUtils.Trim(product.ChangeNum, 3) > 1f)
                product.ChangeNum = (DecimalUtils.Trim(product.ChangeNum, 3) - 1f).Format3();

            mLotCountDao.UpData(product);
            mProducts = mLotCountDao.Query(null);

            lvOrderPro.ItemsSource = mProducts;
            SetUI();
            e.Handled = true;
        }

        private void OnClickAddProNum(object sender, MouseButtonEventArgs e)
        {
            Product product = null;
            if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem)
            {
                product = listBoxItem.DataContext as Product;
            }
            if (product == null) return;
            product.ChangeNum = (DecimalUtils.Trim(product.ChangeNum, 3) + 1f).Format3();
            mLotCountDao.UpData(product);

            mProducts = mLotCountDao.Query(null);

            lvOrderPro.ItemsSource = mProducts;
            SetUI();
            e.Handled = true;
        }

        private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            popCalculator.IsOpen = false;
        }

        #region 内部使用

        /// <summary>
        /// Shows the number of distinct rows, not the sum of counted quantities, and reloads
        /// mProducts as it does so.
        /// </summary>
        private void SetUI()
        {
            mProducts = mLotCountDao.Query(null);
            int skuNum = mProducts.Count;
            tbKindCount.Text = skuNum.ToString();
        }

        /**
         * 提交审核
         */
        private void CommitAndAduit()
        {
            //检查商品集合是否存在，没有商品数据那么就提示
            List<Product> productsInShopCart = mLotCountDao.Query(null);
            if (productsInShopCart == null || productsInShopCart.Count <= 0)
            {
                Toast.WaringGlobal("请先添加商品", 2);
                return;
            }

            //单据添加
            ParamsMap mapAdd = Map();
            // Each row is sent with its counted quantity as both pd_stock and pd_number; pd_amount
            // is that quantity times cost_price, each trimmed to two decimals before multiplying.
            List<JsonObject> prolist = productsInShopCart.Select(product => new JsonObject
            {
                ["proid"] = product.proid,
                ["name"] = product.name,
                ["sku_no"] = product.sku_no,
                ["bar_code"] = product.bar_code,
                ["cost_price"] = product.CostPrice,
                ["unit_name"] = product.unit_name,
                ["pd_stock"] = product.ChangeNum,
                ["pd_number"] = product.ChangeNum,
                ["create_time"] = product.create_time,
                ["pd_amount"] = (DecimalUtils.Trim(product.ChangeNum, 2) * DecimalUtils.Trim(product.cost_price, 2)).Format()
            }).ToList();
            // The order covers range "all" with an empty range_list, and the product list is
            // serialized into the single "order" parameter.
            Map<string, object> order = new Map<string, object>();
            order.Put("range", "all", KeyAlreadyExistAction.REPLACE);
            order.Put("range_list", new Map<object, object>(), KeyAlreadyExistAction.REPLACE);
            order.Put("prolist", prolist, KeyAlreadyExistAction.REPLACE);
            mapAdd.Put("order", JsonUtils.ToJson(order));

            GetTransferGoodsOrderDetailResult getTransferGoodsOrderDetailResult =
                HttpRequester.PostSync<GetTransferGoodsOrderDetailResult>(ApiClient.ADD_INVENTORY_ORDER, mapAdd, 10, "");

            if (getTransferGoodsOrderDetailResult.IsSucceed())
            {
                //单据审核
                ParamsMap mapAudit = Map();
                mapAudit.Put("status", "pass");
                // The audit step needs the order number returned by the add call, so the two
                // requests must run in this order; if the add call fails, no audit is sent and the
                // rows stay for another try.
                mapAudit.Put("no", getTransferGoodsOrderDetailResult.result.no);
                mapAudit.Put("shop_id", ShopConfigUtils.Get().GetShopId());

                BaseResult auditResult = HttpRequester.PostSync<BaseResult>(ApiClient.INVENTORY_ORDER_AUDIT, mapAudit, 10, "");

                if (auditResult.IsSucceed())
                {
                    Toast.SuccessGlobal("盘点成功", 2);
                    List<Product> saveProList = new List<Product>();
                    // After the audit passes, each counted quantity becomes the product's current
                    // stock, its ChangeNum goes back to "1", and the pool copy is replaced so
                    // later lookups see the new stock.
                    productsInShopCart.ForEach(product =>
                    {
                        product.curr_stock = product.ChangeNum;
                        product.ChangeNum = "1";
                        saveProList.Add(product);
                        ProPool.Get().Put(product);
                    });

                    //开启线程偷偷向数据库保存商品数据
                    TaskManager.Get().Add2Stack(new SimpleTask(() =>
                    {
                        List<Product> pros = new List<Product>();

                        ProductDao productDao = DaoManager.Get().ProductDao();
                        var proJsons = productDao.QueryAll();
                        if (proJsons != null && proJsons.Count > 0)
                        {
                            foreach (List<Product> list_local_pro_part in proJsons.Select(json => JsonUtils.FromJson<List<Product>>(json, false))
                                        .Where(list_local_pro_part => list_local_pro_part != null))
                            {
                                pros.AddRange(list_local_pro_part);
                            }
                        }
                        if (proJsons != null)
                        {
                            // The updated products are appended as one more JSON chunk next to the
                            // chunks already stored, then the table is cleared and all chunks are
                            // written back.
                            proJsons.Add(saveProList.ToJson());
                            // String literals are interned, so any code that locks on "Save2db"
                            // shares this monitor, and the delete and insert here can't interleave
                            // with it.
                            lock ("Save2db")
                            {
                                //先清空，再更新
                                DaoManager.Get().ProductDao().DeleteAll();
                                DaoManager.Get().ProductDao().Insert(proJsons);
                            }
                        }
                    }), "DEF_QUEUE_TAG", 50);
                    // The local rows are removed only on full success; after an audit failure they
                    // remain and the server's error message is shown.
                    mLotCountDao.DeleteAll();
                    mProducts = new List<Product>();
                    lvOrderPro.ItemsSource = mProducts;
                }
                else
                {
                    Toast.WaringGlobal(auditResult.getErrMsg(), 2);
                }
            }
            else
            {
                Toast.WaringGlobal(getTransferGoodsOrderDetailResult.getErrMsg(), 2);
            }
        }

        #endregion 内部使用
    }
}
