/*
 * Keeps a stock-adjustment list in a local table through InventoryAdjustDao and shows it in
 * lvOrderPro, with kind count and total value. Products are added by scanning a barcode, and their
 * quantities are edited with on-screen keypad callbacks or with plus and minus buttons. Almost
 * every edit writes the row back to the table and re-queries it, so the table rather than
 * mProducts is the source of truth. Committing sends the list as an inbound or outbound order,
 * then audits that order as passed, and on success refreshes the local product cache and clears
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using HandyControl.Controls;
using Newtonsoft.Json.Linq;
using RestSharp;
using Ride.module.database.dbhelper;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.result;
using Ride.net.Result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using TextBox = System.Windows.Controls.TextBox;
using ComboBox = HandyControl.Controls.ComboBox;
namespace Ride.view.dialog;

public partial class InventoryAdjustmentFragment : BaseUserControl, KeyboardEventListener
{
    /// <summary>
    /// Row text box that keypad input is written into; SelectInputBox sets it, and while it is null
    /// the keypad callbacks do nothing.
    /// </summary>
    private TextBox mCurTextBox;

    private List<Product> mProducts = new List<Product>();
    /// <summary>
    /// True right after a box is selected, so the first digit or dot replaces the box's old text
    /// instead of appending to it.
    /// </summary>
    private bool IsFirstInput = true;
    /// <summary>
    /// Row whose field is updated and saved after each keypad edit.
    /// </summary>
    private Product mProduct;

    /// <summary>
    /// Chooses whether keypad edits go to CostPrice (at most two decimals) or ChangeNum (at most
    /// three decimals).
    /// </summary>
    private bool IsChangeCostPrice = false;
    private SolidColorBrush BrushUnselect = new SolidColorBrush() { Color = Colors.LightGray };
    private SolidColorBrush BrushSelect = new SolidColorBrush() { Color = Color.FromRgb(0x01, 0xbe, 0x6c) };
    private InventoryAdjustDao mInventoryAdjustDao;

    public InventoryAdjustmentFragment()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the saved rows, asks the server for their current stock in one request, and rewrites
    /// the table with the refreshed stock.
    /// </summary>
    protected override void InitData()
    {
        mInventoryAdjustDao = DaoManager.Get().InventoryAdjustDao();

        mProducts = mInventoryAdjustDao.Query();

        if (mProducts is { Count: > 0 })
        {
            // Each product is requested by proid with an empty sku_no.
            var list = mProducts.Select((product) => new JObject() { { "proid", product.proid }, { "sku_no", "" } })
                .ToList();
            var parms = Map("proData", JsonUtils.ToJson(list));
            GetProStockByProidResult mGetProStockByProidResult =
                HttpRequester.PostSync<GetProStockByProidResult>(ApiClient.GET_STOCK_BY_PROIDS, parms);
            if (mGetProStockByProidResult.IsSucceed())
            {
                // The result is a JSON map from proid to stock, formatted with the invariant
                // culture so the decimal separator is always a dot.
                var map= JsonUtils.FromJson<Map<string, float>>(mGetProStockByProidResult.result);
                foreach (var product in mProducts)
                {
                    product.curr_stock = map.Get(product.proid).ToString(CultureInfo.InvariantCulture);
                }
         
                // Delete-then-insert replaces the saved rows with the refreshed ones; if the
                // request fails, the rows keep their stored stock.
                mInventoryAdjustDao.DeleteAll();
                mInventoryAdjustDao.Insert(mProducts);
            }
        }

        lvOrderPro.ItemsSource = mProducts;


        cbAdjustReason.ItemsSource = new List<string>()
            { "破损", "拆分", "损失", "丢失", "赠送", "领用", "借用", "退赠品", "报溢", "串码", "组合包装", "扣重" };
        cbAdjustReason.Text = "破损";


        SetUI();
        crlKeyboard.SetListener(this);
    }


    protected override void InitView()
    {
        ViewOnClick.OnClickDown(bdEnter, (_, args) =>
        {
            OnEnter();
            args.Handled = true;
        });

        ViewOnClick.OnClickDown(bdClearPros, (_, args) =>
        {
            AlertDialog("确定清空列表吗",
                () =>
                {
                    mInventoryAdjustDao.DeleteAll();
                    lvOrderPro.ItemsSource = mProducts = new List<Product>();
                    lvOrderPro.Items.Refresh();
                },
                null,
                "确定",
                "取消");

            args.Handled = true;
        });

        // Each direction button stamps IsOutbound on every saved row and writes it back, so the
        // direction survives reloads of the list.
        rbOutbound.Click += (_, args) =>
        {
            rbOutbound.IsChecked = true;
            rbInbound.IsChecked = false;
            mProducts = mInventoryAdjustDao.Query();
            foreach (var product in mProducts)
            {
                product.IsOutbound = true;
                mInventoryAdjustDao.UpData(product);
            }

            lvOrderPro.ItemsSource = mProducts;
            args.Handled = true;
        };

        rbInbound.Click += (_, args) =>
        {
            rbInbound.IsChecked = true;
            rbOutbound.IsChecked = false;
            mProducts = mInventoryAdjustDao.Query();
            foreach (var product in mProducts)
            {
                product.IsOutbound = false;
                mInventoryAdjustDao.UpData(product);
            }

            lvOrderPro.ItemsSource = mProducts;
            args.Handled = true;
        };

        ViewOnClick.OnClickDown(bdCommitAndAduit, (_, args) =>
        {
            CommitAndAduit();
            args.Handled = true;
        });

    }


    /// <summary>
    /// Example with IsChangeCostPrice false: "1.23" has the dot at index 1, 4 - 1 = 3 is not above
    /// 3, so "1.234" is allowed; from "1.234", 5 - 1 = 4 &gt; 3 and the digit is dropped.
    /// </summary>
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
            var txt = mCurTextBox.Text;

            if (txt.Contains("."))
            {
                int indexPoint = txt.IndexOf(".", StringComparison.Ordinal);
                if (txt.Length - indexPoint > (IsChangeCostPrice ? 2 : 3))
                    return;
            }

            mCurTextBox.Text += num;
        }

        // The box text is stored as-is in the chosen field, saved, and the totals are recomputed.
        if (mProduct == null) return;
        var trim_num = mCurTextBox.Text;
        if (IsChangeCostPrice)
        {
            mProduct.CostPrice = trim_num;
        }
        else
        {
            mProduct.ChangeNum = trim_num;
        }

        mInventoryAdjustDao.UpData(mProduct);
        SetUI();
    }


    /// <summary>
    /// A first dot yields "0."; a second dot in the same value is ignored.
    /// </summary>
    public void OnClickDot()
    {
        if (mCurTextBox == null) return;
        if (IsFirstInput)
        {
            IsFirstInput = false;
            mCurTextBox.Text = "0.";
        }
        else
        {
            var txt = mCurTextBox.Text;

            if (txt.Contains("."))
                return;
            mCurTextBox.Text += ".";
        }

        if (mProduct == null) return;
        var trim_num = mCurTextBox.Text;
        if (IsChangeCostPrice)
        {
            mProduct.CostPrice = trim_num;
        }
        else
        {
            mProduct.ChangeNum = trim_num;
        }

        mInventoryAdjustDao.UpData(mProduct);
        SetUI();
    }

    /// <summary>
    /// Deleting the last character leaves an empty string, which is then saved as the field value.
    /// </summary>
    public void OnClickBackspace()
    {
        if (mCurTextBox == null) return;
        var value = mCurTextBox.Text;
        var length = value.Length;
        switch (length)
        {
            case <= 1:
                mCurTextBox.Clear();
                break;
            default:
                mCurTextBox.Text = value.Substring(0, length - 1);
                break;
        }

        if (mProduct == null) return;
        var trim_num = mCurTextBox.Text;
        if (IsChangeCostPrice)
        {
            mProduct.CostPrice = trim_num;
        }
        else
        {
            mProduct.ChangeNum = trim_num;
        }

        mInventoryAdjustDao.UpData(mProduct);
        SetUI();
    }

    public void OnClickFunctionButton()
    {
    }

    /// <summary>
    /// Looks the barcode up in ProPool; an existing row with the same bar code gets its quantity
    /// raised by one, otherwise the product is added as a new row.
    /// </summary>
    public void OnClickConfirm()
    {
        string barcode = crlSearch.Text;
        if (StringExtensions.IsEmpty(barcode))
            return;


        var product = ProPool.Get().GetProduct(barcode);

        //默认商品为有效商品
        if (product != null)
        {
            mProducts = mInventoryAdjustDao.Query();

            // New rows are marked outbound only when the outbound button is checked.
            if (rbOutbound.IsChecked.GetValueOrDefault())
                product.IsOutbound = true;

            try
            {
                // First throws when no row matches, and the catch block below handles that case by
                // inserting the product.
                var pro = mProducts.First((item) => product.bar_code.Equals(item.bar_code));
                // The stored quantity is trimmed to three decimals, increased by one and formatted
                // back, e.g. 2 becomes 3.
                pro.ChangeNum = (DecimalUtils.Trim(pro.ChangeNum, 3) + 1).Format3();
                mInventoryAdjustDao.UpData(pro);
            }
            catch (Exception)
            {
               
                var list = new List<JObject>() { new JObject() { { "proid", product.proid }, { "sku_no", "" } } };
                var parms = Map("proData", JsonUtils.ToJson(list));
                GetProStockByProidResult mGetProStockByProidResult =
                    HttpRequester.PostSync<GetProStockByProidResult>(ApiClient.GET_STOCK_BY_PROIDS, parms);
                if (mGetProStockByProidResult.IsSucceed())
                {
                    var map= JsonUtils.FromJson<Map<string, float>>(mGetProStockByProidResult.result);
                    product.curr_stock = map.Get(product.proid).ToString(CultureInfo.InvariantCulture);
                }
                // The row is inserted even when the stock request fails, keeping whatever
                // curr_stock the pooled product had.
                mInventoryAdjustDao.Insert(product);
            }

            mProducts = mInventoryAdjustDao.Query();
            lvOrderPro.ItemsSource = mProducts;
            SetUI();
        }
        else
        {
            Toast.WaringGlobal("未找到条码为：" + barcode + "的商品", 2);
        }


        // The keypad closes and the search box is cleared after every confirm, whether or not the
        // product was found.
        popCalculator.IsOpen = false;
        crlSearch?.Clear();
    }

    public void OnEnter() => OnClickConfirm();

    public void Append(string input)
    {
        crlSearch.AppendText(input);
    }

    public void BackSpace()
    {
        var value = crlSearch.Text;
        var length = value.Length;
        switch (length)
        {
            case <= 1:
                crlSearch.Clear();
                break;
            default:
                crlSearch.Text = value.Substring(0, length - 1);
                break;
        }
    }

    /// <summary>
    /// Row handlers find the clicked row through its container; clicks that do not resolve to a
    /// Product row are ignored.
    /// </summary>
    private void OnClickDeletePro(object sender, MouseButtonEventArgs e)
    {
        if (ItemsControl.ContainerFromElement(this.lvOrderPro, e.OriginalSource as DependencyObject) is not
                ListBoxItem lbi ||
            lbi.DataContext is not Product product
           )
        {
            return;
        }

        // Deletion is keyed by bar code, so it removes every saved row with that bar code.
        mInventoryAdjustDao.Delete(product.bar_code);
        mProducts = mInventoryAdjustDao.Query();
        lvOrderPro.ItemsSource = mProducts;

        SetUI();

        e.Handled = true;
    }

    /// <summary>
    /// Makes the clicked row's text box the keypad target for quantity, restoring the previous
    /// box's unselected border first.
    /// </summary>
    private void OnClickTeztBoxForInput(object sender, MouseButtonEventArgs e)
    {
        if (ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is not
                ListBoxItem lbi ||
            lbi.DataContext is not Product product
           )
        {
            return;
        }

        if (sender is TextBox pTextBox)
        {
            if (null != mCurTextBox)
            {
                mCurTextBox.BorderBrush = BrushUnselect;
                mCurTextBox.BorderThickness = new Thickness(0.5);
            }

            mProduct = product;
            IsChangeCostPrice = false;
            SelectInputBox(pTextBox);
        }


        e.Handled = true;
    }

    private void SelectInputBox(TextBox et)
    {
        mCurTextBox = et;
        et.BorderBrush = BrushSelect;
        et.BorderThickness = new Thickness(2);
        // Resetting IsFirstInput makes the next keypad press replace the box's text.
        popCalculator.IsOpen = IsFirstInput = true;
        popCalculator.Focus();
    }

    private void OnClickRedueProNum(object sender, MouseButtonEventArgs e)
    {
        if (ItemsControl.ContainerFromElement(this.lvOrderPro, e.OriginalSource as DependencyObject) is not
                ListBoxItem lbi ||
            lbi.DataContext is not Product product
           )
        {
            return;
        }

        // Decreases only values above 1, so 2 becomes 1 while 1 stays 1; the row is saved either
        // way.
        if (DecimalUtils.Trim(product.ChangeNum, 3) > 1)
            product.ChangeNum = (DecimalUtils.Trim(product.ChangeNum, 3) - 1).Format3();

        mInventoryAdjustDao.UpData(product);
        mProducts = mInventoryAdjustDao.Query();
        lvOrderPro.ItemsSource = mProducts;


        SetUI();

        e.Handled = true;
    }

    private void OnClickAddProNum(object sender, MouseButtonEventArgs e)
    {
        if (ItemsControl.ContainerFromElement(this.lvOrderPro, e.OriginalSource as DependencyObject) is not
                ListBoxItem lbi ||
            lbi.DataContext is not Product product
           )
        {
            return;
        }

        product.ChangeNum = (DecimalUtils.Trim(product.ChangeNum, 3) + 1).Format3();
        mInventoryAdjustDao.UpData(product);
        mProducts = mInventoryAdjustDao.Query();
        lvOrderPro.ItemsSource = mProducts;


        SetUI();
        e.Handled = true;
    }

    private void ListBox_MouseDown(object sender, MouseButtonEventArgs e)
    {
        popCalculator.IsOpen = false;
    }

    /// <summary>
    /// Re-queries the table, shows the number of rows as the kind count and the sum of each row's
    /// ChangeTotailPrice, trimmed to two decimals, as the total.
    /// </summary>
    void SetUI()
    {
        mProducts = mInventoryAdjustDao.Query();
        var listSize = mProducts.Count;
        var sumPrice = mProducts.Sum((pro) => DecimalUtils.Trim(pro.ChangeTotailPrice, 2));
        tbKindCount.Text = listSize.ToString();
        tbTotailPrice.Text = sumPrice.Format();
    }


    /// <summary>
    /// Two-step submit: ADD_STOCK_EDIT creates the order and returns its number, then
    /// AUDIT_STOCK_EDIT passes that number with status "pass"; the audit runs only if creation
    /// succeeds.
    /// </summary>
    void CommitAndAduit()
    {
        List<Product> localProList = mInventoryAdjustDao.Query();
        if (localProList == null || localProList.Count <= 0)
        {
            Toast.WaringGlobal("请先添加商品", 2);
            return;
        }

        var isOutbound = rbOutbound.IsChecked.GetValueOrDefault();
        // The direction currently checked applies to every row sent, overriding the per-row flags;
        // it is set only in memory here.
        localProList.ForEach(pro => pro.IsOutbound = isOutbound);

        // alter_number carries the change quantity, amount the stock before adjustment, and
        // pd_stock the resulting stock from UINewCurrStock.
        var proList = localProList.Select((pro) => new JsonObject()
        {
            ["proid"] = pro.proid,
            ["name"] = pro.name,
            ["sku_no"] = pro.sku_no,
            ["bar_code"] = pro.bar_code,
            ["unit_name"] = pro.unit_name,
            ["cost_price"] = pro.cost_price,
            ["alter_number"] = pro.ChangeNum,
            ["amount"] = pro.curr_stock,
            ["pd_stock"] = pro.UINewCurrStock
        }).ToList();

        Map<string, dynamic> orderMap = new Map<string, dynamic>();
        orderMap.Put("stock_update_type", isOutbound ? "出库" : "入库", KeyAlreadyExistAction.REPLACE);
        orderMap.Put("reason", cbAdjustReason.Text, KeyAlreadyExistAction.REPLACE);
        orderMap.Put("prolist", proList, KeyAlreadyExistAction.REPLACE);
        // The order map is serialized to a JSON string and sent as the single "order" parameter.
        var parms = Map().Put("order", JsonUtils.ToJson(orderMap));
        GetTransferGoodsOrderDetailResult result =
            HttpRequester.PostSync<GetTransferGoodsOrderDetailResult>(ApiClient.ADD_STOCK_EDIT, parms);
        if (result.IsSucceed())
        {
            //审核，
            var parms2 = Map();
            parms2.Put("status", "pass");
            parms2.Put("no", result.result.no);
            parms2.Put("shop_id", ShopConfigUtils.Get().GetShopId());
            BaseResult auditResult = HttpRequester.PostSync<BaseResult>(ApiClient.AUDIT_STOCK_EDIT, parms2);

            if (auditResult.IsSucceed())
            {
     
                Toast.SuccessGlobal("调整库存成功", 2);
                // After a passed audit each product takes its new stock as current, resets to
                // quantity "1" and inbound, and is pushed back into ProPool.
                List<Product> saveProList = new List<Product>();
                foreach (var pro in localProList)
                {
                    pro.curr_stock = pro.UINewCurrStock;
                    pro.ChangeNum = "1";
                    pro.IsOutbound = false;
                    saveProList.Add(pro);
                    ProPool.Get().Put(pro);
                }

                // In a background task, the product table, which stores JSON chunks each holding a
                // list of products, gets the adjusted products appended as one more chunk; nothing
                // is written when QueryAll returns null.
                TaskManager.Get().Add2Stack(new SimpleTask(() =>
                {
                    List<Product> allProList = new List<Product>();
                    var productDao = DaoManager.Get().ProductDao();
                    List<string> oldList = productDao.QueryAll();
                    if (oldList is { Count: > 0 })
                    {
                        foreach (var localProPart in oldList.Select((json) =>
                                     JsonUtils.FromJson<List<Product>>(json)).Where((local_pro_part) =>
                                     local_pro_part != null))
                        {
                            allProList.AddRange(localProPart);
                        }
                    }

                    if (oldList != null)
                    {
                        oldList.Add(JsonUtils.ToJson(saveProList));
                        // String literals are interned, so any code locking the same literal
                        // shares this lock; it keeps the delete and re-insert of chunks together.
                        lock ("Save2db")
                        {
                            DaoManager.Get().ProductDao().DeleteAll();
                            DaoManager.Get().ProductDao().Insert(oldList);
                        }
                    }
                }));


                // The adjustment list is cleared only on full success; if either request fails the
                // list stays and the server's message is shown.
                mInventoryAdjustDao.DeleteAll();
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
            Toast.WaringGlobal(result.getErrMsg(), 2);
        }
    }
}
