/*
 * Shows a paged stock list for products, filtered by an optional name or barcode search entered on
 * an on-screen keyboard, and opens per-row dialogs for stock-in, adjustment, stock count, warning
 * thresholds and a change history page. Every list refresh goes through LoadingProStock, which
 * posts NowPage and searchKey to the stock list API and hands the reply to RefreshUI. RefreshUI
 * then overwrites NowPage and TotalPage from the server reply. The same control listens to two
 * keyboards: crlKeyboard writes into the search box, and the calculator popup writes into the page
 * number box.
 */
namespace Ride.view.dialog;


using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using HandyControl.Controls;

using module.product.model;
using net;
using net.RestCsharp;
using net.result;

using util;
using view.control;
using view.control.keyboard;

/// <summary>
/// 库存查询
/// </summary>
public partial class StockInquiryFragment : BaseUserControl, KeyboardEventListener
{
    /// <summary>
    /// Pages are 1-based; TotalPage starts at 1 and is replaced by the server's last_page after
    /// each successful load, and it bounds DownPage and OnClickConfirm.
    /// </summary>
    private int NowPage = 1, TotalPage = 1;
    /// <summary>
    /// When true, the next calculator digit replaces the page box text instead of being appended;
    /// OnClickNowPage sets it back to true each time the popup opens.
    /// </summary>
    private bool IsFirstInput = true;
    /// <summary>
    /// Search key of the last submitted search, kept so paging stays on the filtered list.
    /// </summary>
    private string searchKey = "";

    public StockInquiryFragment()
    {
        InitializeComponent();
    }

    protected override void InitData()
    {
        // The first page is requested before the keyboard listener is registered, with an empty
        // searchKey, so the list starts unfiltered.
        this.LoadingProStock();
        this.crlKeyboard.SetListener(this);
    }

    protected override void InitView()
    {


        ViewOnClick.OnClickDown(this.bdSupplierFile, (sender, args) =>
        {
            this.ShowMultifunctionDialog("https://portal.example/#/supplierList?H5Types=1");
            args.Handled = true;
        });

        ViewOnClick.OnClickDown(this.bdEnter, (sender, args) =>
        {
            this.NowPage = 1;
            this.OnEnter();
            args.Handled = true;
        });

        // Applies whatever page number is in the page box through the same checks as the
        // calculator's confirm key.
        this.rbEnterNewPage.Click += (sender, args) =>
        {
            this.OnClickConfirm();
            args.Handled = true;
        };
        this.btUpPage.Click += (sender, args) =>
        {
            this.UpPage();
            args.Handled = true;
        };
        this.btDownPage.Click += (sender, args) =>
{
    this.DownPage();
    args.Handled = true;
};
    }

    private void UpPage()
    {
        // Stops at page 1 so no request is sent for page 0.
        if (this.NowPage <= 1) return;
        this.NowPage--;
        this.tbNowPage.Text = this.NowPage.ToString();
        this.LoadingProStock();
    }

    private void DownPage()
    {
        // Stops at the last page the server reported.
        if (this.NowPage >= this.TotalPage) return;
        this.NowPage++;
        this.tbNowPage.Text = this.NowPage.ToString();
        this.LoadingProStock();
    }

    private void ShowMultifunctionDialog(string url)
    {
        // The dialog is built and shown modally inside the callback given to PostDelay with a
        // delay of 100, not directly in the click handler.
        this.PostDelay(() =>
        {
            var dialog = new MultifunctionDialog(url);
            dialog.ShowDialog();
        }, 100);
    }

    #region KeyboardEventListener

    public void Append(string input)
    {
        this.crlSearch.AppendText(input);
    }

    /// <summary>
    /// A new search always starts from page 1, since the old page may not exist in the filtered
    /// result.
    /// </summary>
    public void OnEnter()
    {
        this.NowPage = 1;
        this.searchKey = this.crlSearch.Text ?? "";
        this.LoadingProStock();
        // LoadingProStock reads searchKey, so clearing the box here does not affect this query
        // or later page loads.
        this.crlSearch?.Clear();
    }

    public void BackSpace()
    {
        // Trims one character from the search box: "abc" becomes "ab", a single character clears
        // it, and an empty box is left unchanged.
        var inputContent = this.crlSearch.Text;
        var length = inputContent.Length;
        switch (length)
        {
            case 1:
                this.crlSearch.Clear();
                break;
            case > 1:
                this.crlSearch.Text = inputContent.Substring(0, length - 1);
                break;
        }
    }

    #endregion KeyboardEventListener

    private void IsStartLoding(bool loding = true)
    {
        this.pbLoading.Visibility = loding ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// 查询商品库存列表
    /// </summary>
    private void LoadingProStock()
    {
        // The loading bar stays visible until one of the two callbacks below hides it.
        this.IsStartLoding();
        var map = this.Map();
        map.Put("_page", this.NowPage.ToString());

        var search = new List<List<string>>();
        var key = this.searchKey;
        // With key "milk", _search carries one condition, a LIKE on name or bar_code with the
        // pattern "%milk%". With an empty key, no _search is sent and the server returns the
        // unfiltered list.
        if (key.NotEmpty())
        {
            var conList = new List<string>() { "name|bar_code", "like", "%" + key + "%" };
            search.Add(conList);
            map.Put("_search", search.ToJson());
        }

        HttpRequester.Post<GetPssStockStockListResult>(ApiClient.GET_STOCK_LIST, map,
            (GetPssStockStockListResult data) =>
            {
                // If the control has already closed, the reply is dropped without touching any UI.
                if (this.isClosed) return;
                this.IsStartLoding(false);
                if (data.IsSucceed())
                {
                    this.RefreshUI(data.result);
                    return;
                }

                Toast.WaringGlobal(data.getErrMsg(), 2);
            },
            (string err) =>
            {
                // Unlike the success path, this hides the loading bar before the closed check.
                this.IsStartLoding(false);
                if (this.isClosed) return;
                Toast.WaringGlobal(err, 2);
            });
    }

    private void RefreshUI(PssStockStockList result)
    {
        // A null result keeps the previous list and page numbers.
        if (result == null) return;

        this.TotalPage = result.last_page;
        this.tbTotailPage.Text = this.TotalPage.ToString();

        // The page the server actually returned replaces the requested one, so the page box
        // matches the rows shown.
        this.NowPage = result.current_page;
        this.tbNowPage.Text = this.NowPage.ToString();
        this.lvOrderPro.ItemsSource = result.data;
        this.lvOrderPro.Items.Refresh();
    }

    private void OnClickNowPage(object sender, MouseButtonEventArgs e)
    {
        this.popCalculator.IsOpen = this.IsFirstInput = true;
        e.Handled = true;
    }

    #region Keyboard

    /// <summary>
    /// Typing "5" then "2" after opening the popup turns a box showing "3" into "52", because the
    /// first digit replaces the old text.
    /// </summary>
    public void OnClickNum(string num)
    {
        if (this.IsFirstInput)
        {
            this.IsFirstInput = false;
            this.tbNowPage.Text = num;
            return;
        }

        this.tbNowPage.AppendText(num);
    }

    public void OnClickDot()
    {
    }

    public void OnClickBackspace()
    {
        var inputContent = this.tbNowPage.Text;
        // A null or empty page box is left unchanged.
        var length = inputContent?.Length ?? 0;
        if (length > 0)
            this.tbNowPage.Text = inputContent!.Substring(0, length - 1);
    }

    public void OnClickFunctionButton()
    {
    }

    public void OnClickConfirm()
    {
        var page = this.tbNowPage.Text;
        var intValue = DecimalUtils.ParseInt(page);
        // With TotalPage 10, typing "12" or "0" restores the current page number and keeps the
        // popup open. Typing "4" loads page 4 and closes the popup.
        if (intValue < 1 || intValue > this.TotalPage)
        {
            this.tbNowPage.Text = this.NowPage.ToString();
            return;
        }

        this.NowPage = intValue;
        this.tbNowPage.Text = this.NowPage.ToString();
        this.popCalculator.IsOpen = false;

        this.LoadingProStock();
    }

    #endregion Keyboard

    #region 入库

    private void OnClickForInStock(object sender, MouseButtonEventArgs e)
    {
        // Finds the list row that holds the clicked element. Clicks outside a row, or on a row
        // whose item is not a Product, are ignored.
        if (this.lvOrderPro.ContainerFromElement(e.OriginalSource as DependencyObject) is not ListBoxItem
                item || item.DataContext is not Product pro)
            return;
        var inStockDialog = new
            AdjustProductStockDialog(pro, "商品入库", System.Windows.Window.GetWindow(this));
        // After a successful change, the list reloads from page 1 with the current searchKey. A
        // cancelled or failed dialog leaves the list as it is.
        inStockDialog.SetListener(succeeded =>
        {
            if (!succeeded) return;
            //刷新列表
            this.NowPage = 1;
            this.LoadingProStock();
        });
        inStockDialog.ShowDialog();

        e.Handled = true;
    }

    #endregion

    #region 调整

    private void OnClickForAdjust(object sender, MouseButtonEventArgs e)
    {
        if (this.lvOrderPro.ContainerFromElement(e.OriginalSource as DependencyObject) is not ListBoxItem
                item || item.DataContext is not Product pro)
            return;
        // Same flow as stock-in; only the dialog title differs.
        var inStockDialog = new AdjustProductStockDialog(pro, "库存调整", System.Windows.Window.GetWindow(this));
        inStockDialog.SetListener(succeeded =>
        {
            if (!succeeded) return;
            //刷新列表
            this.NowPage = 1;
            this.LoadingProStock();
        });
        inStockDialog.ShowDialog();

        e.Handled = true;
    }

    #endregion

    #region 盘点

    private void OnClickForCheck(object sender, MouseButtonEventArgs e)
    {
        if (this.lvOrderPro.ContainerFromElement(e.OriginalSource as DependencyObject) is not ListBoxItem
                item || item.DataContext is not Product pro)
            return;
        // Same flow again, with the stock count title.
        var inStockDialog =
            new AdjustProductStockDialog(pro, "库存盘点", System.Windows.Window.GetWindow(this));
        inStockDialog.SetListener(succeeded =>
        {
            if (!succeeded) return;
            //刷新列表
            this.NowPage = 1;
            this.LoadingProStock();
        });
        inStockDialog.ShowDialog();

        e.Handled = true;
    }

    #endregion

    #region 预警

    private void OnClickForEarlyWarning(object sender, MouseButtonEventArgs e)
    {
        if (this.lvOrderPro.ContainerFromElement(e.OriginalSource as DependencyObject) is not ListBoxItem
                item || item.DataContext is not Product pro)
            return;
        // No listener is set here, so closing this dialog never reloads the list.
        var inStockDialog = new EarlyWarningDialog(pro, System.Windows.Window.GetWindow(this));
        inStockDialog.ShowDialog();

        e.Handled = true;
    }

    #endregion

    private void OnClickForShowRunningWarte(object sender, MouseButtonEventArgs e)
    {
        if (this.lvOrderPro.ContainerFromElement(e.OriginalSource as DependencyObject) is not ListBoxItem
                item || item.DataContext is not Product pro)
            return;

        // Opens the stock change detail page for the clicked row's product, passing its proid in
        // the query string.
        this.ShowMultifunctionDialog(
            "https://portal.example/#/stockChangeDetail?&proid=" + pro.proid + "&H5Types=1");
        e.Handled = true;
    }
}
