/*
 * Shows a paged list of products filtered by expiry warning status and an optional name or barcode
 * search, loaded from the server. Every trigger ends in LoadingExpiredWarn: a status change,
 * typing, the search button, the page buttons or the page-number popup. LoadingExpiredWarn reads
 * NowPage, the selected status and the search text, and on a reply it overwrites NowPage and
 * TotalPage from the server's paging data. The on-screen keyboard calls back into this class:
 * digit keys edit the page box, while Append and BackSpace edit the search box. Clicking a row
 * opens a detail dialog for that product.
 */
namespace Ride.view.dialog
{
    using module.product.model;
    using util;
    using Ride.module.runnable;
    using Ride.net.RestCsharp;
    using Ride.view.control.keyboard;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// @date:2021年12月26日09:57:18
    /// @desc:商品临期预警
    /// </summary>
    public partial class ExpiredWarningFragment : KeyboardEventListener
    {
        /// <summary>
        /// Current page, 1-based; the server's current_page replaces it after every successful
        /// load.
        /// </summary>
        private int NowPage = 1;
        /// <summary>
        /// Upper bound used by DownPage and OnClickConfirm; it starts at 1, so paging forward is
        /// blocked until a reply sets last_page.
        /// </summary>
        private int TotalPage = 1;

        //列表商品
        private List<Product> mProductList = new List<Product>();
        /// <summary>
        /// True right after the page popup opens, so the first digit replaces the box text instead
        /// of being appended to it.
        /// </summary>
        private bool IsFirstInput = true;

        public ExpiredWarningFragment()
        {
            InitializeComponent();
        }

        protected override void InitData()
        {
            List<string> warningStatus = new List<string>()
            {
                "全部",
                "正常",
                "已过期",
                "即将过期"
            };
            // The selected label string itself is what LoadingExpiredWarn sends as the warn_status
            // value.
            cbWarningStatus.ItemsSource = warningStatus;
            //显示时默认已过期
            cbWarningStatus.Text = "已过期";

            LoadingExpiredWarn();

            // Makes this view the receiver of the keyboard control's callbacks: OnClickNum,
            // Append, BackSpace, OnEnter and the rest.
            crlKeyboard.SetListener(this);
        }

        protected override void InitView()
        {
            // Only a non-empty box schedules a reload; clearing the text leaves the list as it is
            // until another trigger loads it.
            crlSearch.TextChanged += (sender, args) =>
            {
                //加延时限制，输入过快时处理上次输入的任务
                if (crlSearch.Text.NotEmpty())
                    TaskManager.CoverTask(() =>
                    {
                        NowPage = 1;
                        RunOnUiThread(LoadingExpiredWarn);
                    }, 200, "LoadingExpiredWarn");
                args.Handled = true;
            };
            // The search button puts page 1 in the page box and confirms it through OnEnter, so
            // the search starts at page 1.
            ViewOnClick.OnClickDown(
                bdEnter, (sender, args) =>
                {
                    NowPage = 1;
                    tbNowPage.Text = NowPage.ToString();
                    OnEnter();
                    args.Handled = true;
                }
            );

            // Schedules under the same task key as the search box handler, with the same delay of
            // 200.
            cbWarningStatus.SelectionChanged += (sender, args) =>
            {
                NowPage = 1;
                //加延时限制，输入过快时处理上次输入的任务
                TaskManager.CoverTask(() =>
                {
                    NowPage = 1;
                    RunOnUiThread(LoadingExpiredWarn);
                }, 200, "LoadingExpiredWarn");
                args.Handled = true;
            };

            rbEnterNewPage.Click += (sender, args) =>
            {
                OnClickConfirm();
                args.Handled = true;
            };
            btUpPage.Click += (sender, args) =>
            {
                UpPage();
                args.Handled = true;
            };
            btDownPage.Click += (sender, args) =>
            {
                DownPage();
                args.Handled = true;
            };
        }

        private void UpPage()
        {

            if (NowPage <= 1)
            {
                return;
            }

            NowPage--;
            tbNowPage.Text = NowPage.ToString();
            LoadingExpiredWarn();
        }

        private void DownPage()
        {
            // TotalPage comes from the last reply, so with a single page both the up and down
            // buttons do nothing.
            if (NowPage >= TotalPage)
            {
                return;
            }

            NowPage++;
            tbNowPage.Text = NowPage.ToString();
            LoadingExpiredWarn();
        }

        private void OnClickNowPage(object sender, MouseButtonEventArgs e)
        {
            // Opens the page-number popup and re-arms IsFirstInput for the next digit.
            popCalculator.IsOpen = IsFirstInput = true;
            e.Handled = true;
        }

        public void OnClickNum(string num)
        {
            // Example: the box shows 3; after the popup opens, pressing 1 then 2 gives 1, then 12.
            if (IsFirstInput)
            {
                IsFirstInput = false;
                tbNowPage.Text = num;
            }
            else
            {
                tbNowPage.AppendText(num);
            }
        }

        public void OnClickDot()
        {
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
            string input = crlSearch.Text;
            // Removes the last character of the search text; a one-character text is cleared, and
            // an empty text is left alone.
            switch (input.Length)
            {
                case 0:
                    break;
                default:
                    crlSearch.Text = input.Substring(0, input.Length - 1);
                    break;
                case 1:
                    crlSearch.Clear();
                    break;
            }
        }

        public void OnClickBackspace()
        {
            // Trims the page box one character at a time; nothing loads until the number is
            // confirmed.
            string input = tbNowPage.Text;
            int length = input.Length;
            if (length > 0)
                tbNowPage.Text = input.Substring(0, length - 1);
        }

        public void OnClickFunctionButton()
        {
        }

        public void OnClickConfirm()
        {
            string cyEditString = tbNowPage.Text;
            int pageNumber = DecimalUtils.ParseInt(cyEditString);

            // Out-of-range input puts the current page back in the box and leaves the popup open.
            // Example with TotalPage 5: typing 7 shows NowPage again, while typing 4 sets NowPage
            // to 4, closes the popup and reloads.
            if (pageNumber < 1 || pageNumber > TotalPage)
                tbNowPage.Text = NowPage.ToString();
            else
            {
                //校验成功
                NowPage = pageNumber;
                tbNowPage.Text = NowPage.ToString();
                popCalculator.IsOpen = false; //关闭输入框
                LoadingExpiredWarn();
            }
        }

        /// <summary>
        /// 进行数据的加载动画
        /// </summary>
        /// <param name="loding">true 开始加载动画 false 关闭加载动画</param>
        private void IsStartLoding(bool loding = true)
        {
            pbLoading.Visibility = loding ? Visibility.Visible : Visibility.Collapsed;
        }

        private void LoadingExpiredWarn()
        {
            // Shows the progress bar; the reply callbacks hide it again.
            IsStartLoding();
            var map = Map();
            map.Put("_page", NowPage.ToString());
            // _search is a JSON array of [field, operator, value] triples. Example with status 已过期
            // and text milk: [["warn_status","=","已过期"],["name|bar_code","like","%milk%"]].
            var where = new List<List<string>>()
            {
                new List<string>()
                {
                    "warn_status", "=",
                    $"{cbWarningStatus.SelectedValue}"
                }
            };
            var words = crlSearch.Text;
            if (words.NotEmpty())
                where.Add(new List<string>()
                {
                    "name|bar_code", "like", "%" + words + "%"
                });
            map.Put("_search", JsonUtils.ToJson(where));
            HttpRequester.Post<net.result.GetPssStockStockListResult>(
                net.ApiClient.GET_OVER_DUE_WARN_LIST, map,
                new Success<net.result.GetPssStockStockListResult>(data =>
                {
                    // A reply that arrives after the view has closed is dropped without touching
                    // any control.
                    if (isClosed)
                        return;
                    IsStartLoding(false);
                    if (data.IsSucceed())
                    {
                        // The server's paging values win over the requested page, so the page box
                        // shows the page that was actually returned.
                        TotalPage = data.result.last_page;
                        tbTotailPage.Text = TotalPage.ToString();
                        NowPage = data.result.current_page;
                        tbNowPage.Text = NowPage.ToString();

                        mProductList = data.result.data;
                        // A null product list is shown as an empty list.
                        lvOrderPro.ItemsSource = mProductList ?? new List<Product>();
                        lvOrderPro.Items.Refresh();
                    }
                    else
                    {
                        Toast.WaringGlobal(data.getErrMsg(), 2);
                    }
                }),
                new Error(err =>
                {
                    IsStartLoding(false);

                    if (isClosed)
                        return;

                    Toast.WaringGlobal(err, 2);
                })
            );
        }

        /// <summary>
        /// 详情表头点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickForEarlyWarning(object sender, MouseButtonEventArgs e)
        {
            Product product;
            // Maps the clicked element to its row container; a click outside any row, or on a row
            // without a Product, does nothing.
            if (ItemsControl.ContainerFromElement(
                    lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem listBoxItem &&
                (product = listBoxItem.DataContext as Product) != null)
            {
                EarlyWarningDialog earlyWarningDialog =
                    new EarlyWarningDialog(product, Window.GetWindow(this), "过期时间");
                earlyWarningDialog.ShowDialog();
                e.Handled = true;
            }
        }
    }
}
