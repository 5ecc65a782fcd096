/*
 * Shows a paged list of products whose stock status is low and lets the user page through it,
 * search it, mark rows and send them to batch stock-in. LoadingStockWarn is the single loader:
 * paging buttons, the page-number popup and the search box all change NowPage or the search text
 * and then call it. The server reply overwrites NowPage, TotalPage and mProductList, and the
 * selection, batch and warning handlers work on that list. The on-screen keyboard feeds two
 * fields: digits go to the page box and text goes to the search box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.database.dbhelper;
using Ride.module.hotkey;
using Ride.module.product;
using Ride.module.product.model;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.control;
using Ride.view.control.keyboard;
using Application = System.Windows.Application;

namespace Ride.view.dialog
{
    public partial class InventoryWarningFragment : BaseUserControl, KeyboardEventListener
    {
       
        /// <summary>
        /// One-based; it is sent as the _page parameter and replaced by current_page from each
        /// successful reply.
        /// </summary>
        private int NowPage = 1;//当前页码
        /// <summary>
        /// Starts at 1 until the first reply supplies last_page; it is the upper bound for DownPage
        /// and OnClickConfirm.
        /// </summary>
        private int TotalPage = 1;//总页面
        /// <summary>
        /// Holds only the rows of the current page, so selection and batch stock-in never reach
        /// other pages.
        /// </summary>
        private List<Product> mProductList = new List<Product>();
        /// <summary>
        /// Lets the first keypad digit replace the shown page instead of appending to it. For
        /// example, with "3" shown, pressing 1 and then 2 gives "12".
        /// </summary>
        private Boolean IsFirstInput = true;//是否第一次来输入
        
        public InventoryWarningFragment()
        {
            InitializeComponent();
        }
        

        protected override void InitData()
        {
            // The first page loads as soon as the data is set up, using the empty search text.
            LoadingStockWarn();
            crlKeyboard.SetListener(this);

        }

        protected override void InitView()
        {
            // Resets to page 1 before searching, because the search may return fewer pages than
            // the current page number. OnEnter then rereads the "1" from the page box through
            // OnClickConfirm.
            ViewOnClick.OnClickDown(bdEnter, (sender, args) =>
            {
                NowPage = 1;
                tbNowPage.Text = NowPage.ToString();
                OnEnter();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(bdBulkStorage,(sender,args)=>
            {
                BatchInStock();
                args.Handled = true;
            });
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

        /// <summary>
        /// 批量入库
        /// </summary>
        private void BatchInStock()
        {
            // Rows are linked to the database through bar_code. Any code with no match in ProPool
            // is dropped, so 3 ticked rows with one unknown code insert 2.
            List<Product> selectedGoodPro = mProductList.Where(product => product.IsSelected).ToList();
            if (!(selectedGoodPro != null && selectedGoodPro.Count > 0))
            {
                Toast.WaringGlobal("请先勾选商品");
                return;
            }
            List<Product> addGoodPro = selectedGoodPro.Select(pro => ProPool.Get().GetProduct(pro.bar_code)).Where(product => product != null).ToList();
            // When every ticked code is unknown, it returns without a message and without touching
            // the database.
            if (!(addGoodPro != null && addGoodPro.Count > 0)) return;
            BatchInStockDao dao = DaoManager.Get().BatchInStockDao();
            dao.Insert(addGoodPro);
            Toast.SuccessGlobal("添加成功，请到批量入库中进行操作");
        }

        /// <summary>
        /// 上一页
        /// </summary>
        private void UpPage()
        {
            // Page 1 is the floor, so pressing it on the first page does nothing and sends no
            // request.
            if (NowPage > 1)
            {
                NowPage--;
                tbNowPage.Text = NowPage.ToString();
                LoadingStockWarn();
            }
        }

        /// <summary>
        /// 下一页
        /// </summary>
        private void DownPage()
        {
            if (NowPage < TotalPage)
            {
                NowPage++;
                tbNowPage.Text = NowPage.ToString();
                LoadingStockWarn();
            }
        }

        //点击当前页
        private void OnClickNowPage(object sender, MouseButtonEventArgs e)
        {
            // Opens the keypad popup and re-arms IsFirstInput so the next digit replaces the old
            // page number.
            popCalculator.IsOpen = IsFirstInput = true;
            e.Handled = true;
        }

        public void OnClickNum(string num)
        {
            // The keypad's number keys edit only the page box; search text comes in through Append
            // and BackSpace.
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

        /// <summary>
        /// 搜索框退格
        /// </summary>
        public void BackSpace()
        {
            string srcString = crlSearch.Text;
            //输入框内文本旧长
            int oldLength = srcString.Length;
            // Empty text returns unchanged, one character clears the box, and longer text loses
            // its last character.
            switch (oldLength)
            {
                //长度等于1时，执行clear
                case <= 1 when oldLength != 1:
                    return;
                case <= 1:
                    crlSearch.Clear();
                    break;
                default:
                    crlSearch.Text = srcString.Substring(0, oldLength - 1);
                    break;
            }
        }

        public void OnClickBackspace()
        {
            string tempBuffer = tbNowPage.Text;
            int length = tempBuffer.Length;
            // Does nothing on an empty page box.
            if (length > 0)
            {
                tbNowPage.Text = tempBuffer.Substring(0, length - 1);
            }
        }

        public void OnClickFunctionButton()
        {

        }

        /// <summary>
        /// 输入页面进行加载
        /// </summary>
        public void OnClickConfirm()
        {
            String page = tbNowPage.Text;
            int inputPage = DecimalUtils.ParseInt(page);
            // An out-of-range page puts the last valid page back in the box and leaves the popup
            // open for another try.
            if (inputPage < 1 || inputPage > TotalPage)
            {
                tbNowPage.Text = NowPage.ToString(); 

                return;
            }


            NowPage = inputPage;
            tbNowPage.Text = NowPage.ToString();
            // The popup closes only after a valid page has been accepted.
            popCalculator.IsOpen = false;
            LoadingStockWarn();
        }

        /// <summary>
        /// 控制菊花显示
        /// </summary>
        /// <param name="loding"></param>
        private void IsStartLoding(Boolean loding = true)
        {
            pbLoading.Visibility = loding ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 加载库存预警
        /// </summary>
        private void LoadingStockWarn()
        {
            IsStartLoding();
            ParamsMap paramsMap = Map();
            // The page number goes in as a string, like the other form parameters.
            paramsMap.Put("_page",NowPage.ToString());
            //添加搜索条件
            List<List<string>> searchList = new List<List<string>>
            {
                new List<string>() {"status", "=", "低库存"}
            };
            string mName = crlSearch.Text;
            if (mName.NotEmpty())
            {
                // Matches the text anywhere in the name or the bar code. The triple is added only
                // when the search box has text.
                searchList.Add(new List<string> {"name|bar_code", "like", "%"+mName+"%"});
            }
            paramsMap.Put("_search", searchList.ToJson());

            HttpRequester.Post<GetPssStockStockListResult>(ApiClient.GET_STOCK_WARN_LIST, paramsMap,
                data =>
            {
                // Replies that arrive after the control closes are ignored. On success this leaves
                // the spinner untouched.
                if (isClosed) return;
                IsStartLoding(false);
                if (data.IsSucceed())
                {   //获取数据成功
                    // The server's page numbers override the local ones, so a request past the
                    // last page shows whatever page the server reports.
                    TotalPage = data.result.last_page;
                    tbTotailPage.Text = TotalPage.ToString();

                    NowPage = data.result.current_page;
                    tbNowPage.Text = NowPage.ToString();


                    // A null data list becomes empty, so the selection handlers and BatchInStock
                    // can iterate mProductList without a null check.
                    mProductList = data.result.data ?? new List<Product>();

                    lvOrderPro.ItemsSource = mProductList ?? (new List<Product>());
                    lvOrderPro.Items.Refresh();
                }
                else
                {
                    Toast.WaringGlobal(data.getErrMsg());
                }

            }, err =>
            {
                // The spinner is hidden before the isClosed check, which means it is hidden even
                // after the control has closed.
                IsStartLoding(false);
                if (isClosed) return;
                Toast.WaringGlobal(err);

            });


        }
        
        /// <summary>
        /// 全选
        /// </summary>
        private void ClickSelectedAll(object sender, RoutedEventArgs e)
        {
            foreach (var product in mProductList)
            {
                product.IsSelected = true;
            }
            // Refresh redraws the rows from the changed IsSelected flags.
            lvOrderPro.Items.Refresh();
        }
        /// <summary>
        /// 全不选
        /// </summary>
        private void ClickUnSelectedAll(object sender, RoutedEventArgs e)
        {
            foreach (var product in mProductList)
            {
                product.IsSelected = false;
            }
            lvOrderPro.Items.Refresh();
        }
        /// <summary>
        /// 点击预警数量
        /// </summary>
        private void OnClickForEarlyWarning(object sender, MouseButtonEventArgs e)
        {  
            // Walks up from the clicked element to the list row that holds it and reads its
            // Product. Clicks outside any row return without doing anything.
            if (!(ItemsControl.ContainerFromElement(lvOrderPro, e.OriginalSource as DependencyObject) is ListBoxItem item && item.DataContext is Product pp)) return;
            // ShowDialog blocks until the warning dialog closes, so the reload after it picks up
            // any changed warning quantity.
            new EarlyWarningDialog(pp,Window.GetWindow(this),"库存").ShowDialog();
            LoadingStockWarn();
            e.Handled = true;
        }
    }
}
