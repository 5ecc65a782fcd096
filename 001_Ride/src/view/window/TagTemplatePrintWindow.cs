/*
 * Builds a list of products and prints tags for all of them in one batch. Products are browsed
 * through two rows of category tabs, general categories and then their child categories, which
 * feed a paged product grid. A product joins the print list when its tile is clicked or touched,
 * when a barcode is scanned, or when the search box text is confirmed. The print list mProductList
 * is shared by adding, the per-row edit dialogs, clearing and printing. Adding a product whose
 * barcode is already in the list raises that row's count instead of adding a row. Grid pages leave
 * one or two cells free for the paging tiles.
 */
using Ride.hardware.printer;
using Ride.hardware.scangun;
using Ride.module.hotkey;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.runnable.task.result;
using Ride.module.setting;
using Ride.module.shop;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using Ride.view.dialog.InputDialog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Ride.view.window
{
    /// <summary>
    /// 条签模板打印界面
    /// </summary>
    public partial class TagTemplatePrintWindow : BaseWindow,KeyboardEventListener
    {
        #region 数据定义

        /// <summary>
        /// 扫码枪帮助类
        /// </summary>
        private ScanGunHelper mScaGunHelper = null;

        /// <summary>
        /// 扫码枪输入的商品code
        /// </summary>
        public string mProCode = "";

        /// <summary>
        /// 正方向屏幕
        /// </summary>
        private bool SquareScreen = false;

        #region 服务端数据定义

        /// <summary>
        /// 通用商品类型
        /// </summary>
        private List<ProGeneralities> _MProGeneralitiesTypeNameList = null;

        /// <summary>
        /// 商品类型
        /// </summary>
        private List<Cate> _MProTypeNameList = null;

        /// <summary>
        /// 当前商品
        /// </summary>
        private Product mProduct;

        /// <summary>
        /// 打印商品列表
        /// </summary>
        private List<Product> mProductList;

        /// <summary>
        /// 商品分类拍讯后ID
        /// </summary>
        private string mCateId { get; set; }

        /// <summary>
        /// 当前商品列表
        /// </summary>
        private List<Product> mListProduct = null;

        /// <summary>
        /// 当前商品分类数量
        /// </summary>
        public int mCateCount = 0;

        #endregion
        #region 一些头部数据

        /// <summary>
        /// 每行宽度item数量
        /// </summary>
        private int widthCount;

        #endregion

        #region 界面布局数据

        /// <summary>
        /// 当前第一个类型页码
        /// </summary>
        private int nowFirstClassPage = 1;

        /// <summary>
        /// 当前第二个类型页码
        /// </summary>
        private int nowSecondClassPage = 1;

        /// <summary>
        /// 宽度item数
        /// </summary>
        private int WNumber { get; set; } = 5;

        /// <summary>
        /// 高度item数
        /// </summary>
        private int HNumber { get; set; } = 5;

        /// <summary>
        /// 挑选商品界面商品宽度
        /// </summary>
        private double productWidth { get; set; } = 116;

        /// <summary>
        /// 挑选商品界面商品高度
        /// </summary>
        private double productHeight { get; set; } = 98;

        /// <summary>
        /// 挑选商品界面键盘高度
        /// </summary>
        private double KeyBordHeight { get; set; } = 230;

        /// <summary>
        /// 当前挑选商品页码
        /// </summary>
        private int nowPage = 0;

        #endregion

        #region 搜索录入数据

        //--是第一次输入
        private bool isFirstInputTime = true;
        #endregion

        #region
        /// <summary>
        /// 是否正在使用触屏操作
        /// </summary>
        private bool touchUsed = false;

        #endregion

        #endregion

        #region 初始化操作

        /// <summary>
        /// Only builds the XAML controls. InitView relies on the lists, scanner callback and
        /// hotkeys that InitData creates.
        /// </summary>
        public TagTemplatePrintWindow() {
            InitializeComponent();
        }

        protected override void InitData() {
            this._MProGeneralitiesTypeNameList = new List<ProGeneralities>(); //商品分类容器
            this._MProTypeNameList = new List<Cate>();                       //商品类型名称装载容器
            this.mProductList = new List<Product>();                      //订单商品容器
            this.mScaGunHelper = new ScanGunHelper();                             //扫码工具
            // The scanner helper reports each code through FindProByCode, passing its own flag
            // that chooses exact lookup or keyword search.
            this.mScaGunHelper.SetListener(this.FindProByCode);                   //绑定条码回调
            this.RegisterHetKeyEvent();                                           //绑定键位盘事件
        }

        public override void InitView() {
            FullScreen(false);//强制全屏
            // This must run before SetWAndHNumber, because the SquareScreen flag it sets decides
            // how the keyboard height is taken there.
            GetScreenMode();

            #region 搜索及虚拟键盘设置
            Ride.util.ViewOnClick.OnClickDown(this.gCleraText, delegate (object sender, MouseButtonEventArgs e) {
                this.crlSearch.Clear();
                e.Handled = true;
            });
            // Sets widthCount as well as the tile sizes, and GetProMap below needs widthCount to
            // slice the category rows, so this call has to come first.
            this.SetWAndHNumber();

            // The two paging tiles sit inside the product grid itself. Their positions are moved
            // by the paging methods, so only their clicks are wired here.
            this.ggLastPageInfo.Click += delegate (object sender, System.Windows.RoutedEventArgs args) {
                LastPage();
                args.Handled = true;
            };
            this.ggNextPageInfo.Click += delegate (object sender, System.Windows.RoutedEventArgs args) {
                NextPage();
                args.Handled = true;
            };
            ViewOnClick.OnClickDown(this.btExit, delegate (object sender, MouseButtonEventArgs args) {
                Close();
                args.Handled = true;
            });
            ViewOnClick.OnClickDown(this.bdPrintTag, delegate (object sender, MouseButtonEventArgs args)
            {
                // Nothing prints until the confirmation is accepted. Each row of the print list is
                // then wrapped in a LabelPrintProduct, and the whole set goes to the printer
                // helper in a single call.
                this.AlertDialog("确定开始打印吗？", delegate
                {
                    List<LabelPrintProduct> preItems = new List<LabelPrintProduct>();
                    preItems.AddRange(mProductList.Select(product => new LabelPrintProduct(product)));

                    //批量打印所有商品
                    CreateAndPrintTagFormat.CreateAndPrintTag(preItems);
                });

                args.Handled = true;
            });
            ViewOnClick.OnClickDown(this.bdClearList, delegate (object sender, MouseButtonEventArgs args)
            {
                this.AlertDialog("确定清空列表吗", delegate
                {
                    // A new list instance replaces the old one, so ItemsSource must be bound
                    // again. Otherwise the control would keep showing the old list. Later
                    // AddProduct calls read mProductList and so use the new instance.
                    this.mProductList = new List<Product>();
                    this.lvOrderPro.ItemsSource = mProductList;
                    this.RefreshUi();
                });

                args.Handled = true;
            });
            ViewOnClick.OnClickDown(this.bdSettingTagModel, delegate (object sender, MouseButtonEventArgs args)
            {
                // Opens the tag template window modally with this window passed in. Control
                // returns here only after it closes.
                new TagTemplateWindow(this).ShowDialog();

                args.Handled = true;
            });
            // The on-screen keyboard width tracks its parent's width on every resize. This is only
            // wired when the parent is a Panel.
            var panel = this.FullKeyboard.Parent;

            if (panel is Panel p)
            {
                p.SizeChanged += delegate (object sender, SizeChangedEventArgs args)
                {
                    var a = args.NewSize;
                    this.FullKeyboard.Width = a.Width;
                };
            }
            // Function keys arrive by label, and the long and short label of a key run the same
            // action. The letter and number switch labels do nothing here. After any key, focus
            // moves to the product grid.
            this.FullKeyboard.ActionFun = delegate (string s) {
                switch (s) {
                    case "字母":
                        break;
                    case "数字":
                    case "123":
                    case "数":
                        break;
                    case "退格":      //退格
                    case "退":
                        // After removing a character, the box is scrolled and the caret is put at
                        // the end, so the next typed key is appended.
                        this.BackSpace();
                        this.crlSearch.ScrollToEnd();
                        crlSearch.SelectionStart = crlSearch.Text.Length;
                        break;
                    case "确定":      //确认
                        this.OnEnter();
                        break;
                    case "清空":      //清空
                    case "清":
                        this.crlSearch.Clear();
                        break;
                    case "关闭":      //关闭键盘
                    case "关":
                        this.FullKeyboard.Visibility = Visibility.Hidden;
                        break;
                }
                lbProductList.Focus();
            };              //功能按钮回调

            // Character keys are appended to the search box, and that text change starts the
            // search in SearchTextChange.
            this.FullKeyboard.ActionInput = delegate (string s) {
                Append(s);
                lbProductList.Focus();
            };//值输入按钮回调
            #endregion

            #region 第二列表左右按钮按下事件
            // The gGeneralities button advances the general-category row one slice through
            // LastFirstClassPage, and gNextGeneralities steps back through NextFirstClassPage. The
            // two buttons below do the same for the child row.
            Ride.util.ViewOnClick.OnClickDown(this.gGeneralities, delegate (object sender, MouseButtonEventArgs args) {
                LastFirstClassPage();
                args.Handled = true;
            });
            Ride.util.ViewOnClick.OnClickDown(this.gNextGeneralities, delegate (object sender, MouseButtonEventArgs args) {
                NextFirstClassPage();
                args.Handled = true;
            });
            Ride.util.ViewOnClick.OnClickDown(this.gListName, delegate (object sender, MouseButtonEventArgs args) {
                LastSecondClassPage();
                args.Handled = true;
            });
            Ride.util.ViewOnClick.OnClickDown(this.gNextListName, delegate (object sender, MouseButtonEventArgs args) {
                NextSecondClassPage();
                args.Handled = true;
            });
            #endregion

            //绑定类型点击商品回调
            this.lbProductGeneralities.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.OnMouseLeftButtonDownGeneralities);
            // Both category rows react on the preview button-up event, and their handlers find the
            // clicked item themselves.
            this.lbProductListName.PreviewMouseLeftButtonUp += new MouseButtonEventHandler(this.OnMouseLeftButtonDownListName);
            // Fills both category rows and shows the first page of products. It needs widthCount,
            // which SetWAndHNumber has already set.
            this.GetProMap();

            #region 绑定搜索框搜索及键盘回车事件

            // Only text changes are bound here. The Enter key reaches OnEnter through the hotkey
            // registration and the keyboard callback.
            this.crlSearch.TextChanged += this.SearchTextChange;        //绑定搜索输入框搜索事件
            #endregion

            #region 购物车容器设置

            // Binds the print list instance itself. AddProduct and the edit dialogs change this
            // list or its items in place and then call RefreshUi to redraw.
            this.lvOrderPro.ItemsSource = this.mProductList;
            #endregion
        }
        /// <summary>
        /// 录入商品编码
        /// </summary>
        /// <param name="e"></param>
        protected override void OnPreviewTextInput(TextCompositionEventArgs e) {
            // All text input reaching the window is collected in mProCode and marked handled, so
            // it does not reach the focused control. This includes scanner keystrokes arriving as
            // keyboard text. OnEnter uses the buffer when the search box is empty and then empties
            // it.
            base.OnPreviewTextInput(e);

            string proCodeKey = e.Text;
            mProCode = mProCode + proCodeKey;
            e.Handled = true;
        }

        /// <summary>
        /// 获取屏幕模式
        /// </summary>
        private void GetScreenMode() {
            // SquareScreen is true only when the primary screen bounds are exactly 1024 by 768.
            // The bounds are integers, so "differs by less than 1" means "equal".
            var s = System.Windows.Forms.Screen.PrimaryScreen;
            var inch = s.Bounds.Width;
            var inchH = s.Bounds.Height;
            SquareScreen = Math.Abs(inchH - 768) < 1 && Math.Abs(inch - 1024) < 1;
        }
        /// <summary>
        /// 根据数据得出列数
        /// </summary>
        private void SetWAndHNumber() {
            // Everything here is derived from the window's Width and Height. widthCount is the
            // number of category tabs per row. For a window 1280 wide: (1280 - 506) / 97 = 7.98,
            // floored to 7, minus 1, gives 6 tabs.
            double height = this.Height;
            double width = this.Width;
            widthCount = (int)Math.Floor((width - 506) / 97) - 1;
            this.tbPricesize.FontSize =DecimalUtils.ParseInt( GlobalSetting.Get().TouchMainSetting.ProPriceAndNumAndTotalSize); //触屏条码价格数量小计模式大小
            //触屏商品名称大小
            string proNameSize = GlobalSetting.Get().TouchMainSetting.ProNameSize;
            int proNameSizeTemp = DecimalUtils.ParseInt(proNameSize);
            // The name font size from the settings is kept within 10 to 24.
            if (proNameSizeTemp < 10) { proNameSizeTemp = 10; }
            if (proNameSizeTemp > 24) { proNameSizeTemp = 24; }
            this.tbNamesize.FontSize = proNameSizeTemp;

            //触屏条码与价格大小
            string proBarCodeAndPriceSize = GlobalSetting.Get().TouchMainSetting.ProbarAndPriceSize;
            int proBarCodeAndPriceSizeTemp = DecimalUtils.ParseInt(proBarCodeAndPriceSize);
            // A barcode and price size below 10 becomes 10, and any value above 20 becomes 24.
            if (proBarCodeAndPriceSizeTemp < 10) { proBarCodeAndPriceSizeTemp = 10; }
            if (proBarCodeAndPriceSizeTemp > 20) { proBarCodeAndPriceSizeTemp = 24; }
            this.tbBarcodeAndPriceSize.FontSize = proBarCodeAndPriceSizeTemp;
            //行数
            string widthNumber = GlobalSetting.Get().TouchMainSetting.WidthNumber;
            // The column count from the settings is kept within 1 to 10. The row count is the
            // setting plus one, also kept within 1 to 10.
            this.WNumber = DecimalUtils.ParseInt(widthNumber);
            if (this.WNumber > 10) this.WNumber = 10;
            if (this.WNumber < 1) this.WNumber = 1;
            //唤起键盘时高度的格子数
            string keyboardOpenRows = GlobalSetting.Get().TouchMainSetting.WhenKeyboardOpenHeightNumber;
            this.HNumber = DecimalUtils.ParseInt(keyboardOpenRows) + 1;
            if (this.HNumber > 10) this.HNumber = 10;
            if (this.HNumber < 1) this.HNumber = 1;

            //键盘高度
            double key = height * 0.3;
            // On a 1024 by 768 screen, the keyboard control's own height is used instead of 30
            // percent of the window height.
            if (SquareScreen)
            {
                key = this.FullKeyboard.Height;
            }
            this.KeyBordHeight = key;
            //每商品大小
            this.productWidth = (width * 0.6 - (width <= 1024 ? 5 : 20)) / this.WNumber - 2;
            this.productHeight = (height - 170.0 - this.KeyBordHeight) / this.HNumber - 2;

            // The item template and both paging tiles take the computed size. The paging tiles are
            // 4 smaller each way.
            this.ggProductFormat.Width = this.productWidth;
            this.ggLastPageInfo.Width = this.ggNextPageInfo.Width = this.productWidth - 4;
            this.ggProductFormat.Height = this.productHeight;
            this.ggLastPageInfo.Height = this.ggNextPageInfo.Height = this.productHeight - 4;
        }
        /// <summary>
        /// 获取商品类型map
        /// </summary>
        private void GetProMap() {
            //加载商品类型 键位盘分类列表-通用分类
            this._MProGeneralitiesTypeNameList.Clear();
            // Only the first widthCount general categories are shown. The row's paging methods
            // show the rest later.
            this._MProGeneralitiesTypeNameList.AddRange(ShopConfigUtils.Get().GetProGeneralitiesList());
            lbProductGeneralities.ItemsSource = this._MProGeneralitiesTypeNameList.Count > widthCount ? this._MProGeneralitiesTypeNameList.GetRange(0, widthCount) : this._MProGeneralitiesTypeNameList;
            lbProductGeneralities.Items.Refresh();

            //加载商品类型 键位盘分类列表-分类
            this._MProTypeNameList.Clear();
            List<ProGeneralities> genList = this._MProGeneralitiesTypeNameList;
            if (genList != null && genList.Count > 0) {
                // AddRange copies the first category's children into this window's own list.
                // Filtering in SetFirstProList therefore does not change that category's child
                // list here, unlike the assignment in OnClickProGeneralitiesTypeName.
                this._MProTypeNameList.AddRange(this._MProGeneralitiesTypeNameList[0].child);
                this.lbProductGeneralities.SelectedIndex = 0;//选中通用分隔符第一个
            }
            // With no child categories, the second row is collapsed to height 0.
            // OnClickProGeneralitiesTypeName sets it back to 50.
            if (this._MProTypeNameList.Count == 0) this.lbProductListName.Height = 0;

            lbProductListName.ItemsSource = this._MProTypeNameList;

            List<Cate> cList = this._MProTypeNameList;
            if (cList != null && cList.Count > 0) {
                this.mCateCount = this._MProTypeNameList.Count;
                this.lbProductListName.SelectedIndex = 0;//选中通用分隔符第一个
            }

            this.SetFirstProList();
        }
        /// <summary>
        /// 设置第一个类型下的商品
        /// </summary>
        private void SetFirstProList() {
            // When the product pool has no category map at all, both rows stay as loaded and the
            // grid is left unfilled.
            if (this.IsProductMapNull()) return;

            //三分类，一分类下的毛商品，现在修改二分类也挂毛商品，所以默认选中一分类时要看看这个一分类（毛商品）是否有商品
            List<ProGeneralities> gList = this._MProGeneralitiesTypeNameList;
            if (!(gList != null && gList.Count > 0)) return;

            ProGeneralities first = this._MProGeneralitiesTypeNameList[0];
            // If the pool has a list for the general category's own id, a pseudo child with that
            // id and name goes to the front. This makes products attached directly to the general
            // category reachable from the child row.
            if (GetProListByCateId(first.id) != null)
            {
                this._MProTypeNameList.Insert(0, new Cate { category_name = first.category_name, id = first.id });
            }

            // The loop runs over a copy because removing items from a list while enumerating it
            // would throw. An empty id gets an empty list back rather than null, so such entries
            // are kept. The id -9999 is kept in every case.
            List<Cate> cates = new List<Cate>(this._MProTypeNameList);
            foreach (var cate in cates.Where(typeName => !typeName.id.Equals("-9999") && GetProListByCateId(typeName.id) == null))
            {
                this._MProTypeNameList.Remove(cate);
            }

            if (!(this._MProTypeNameList.Count > 0)) return;
            this.lbProductListName.Items.Refresh();
            this.lbProductListName.SelectedIndex = 0;
            // Shows the first remaining category's products. mCateId records that category,
            // because paging and search read it.
            this.SetProFirstPaging(this.GetProListByCateId(this._MProTypeNameList[0].id));
            this.mCateId = this._MProTypeNameList[0]?.id;
            this.lbProductListName.Items.Refresh();
            cates.Clear();
        }
        /// <summary>
        /// 判断商品是否为空
        /// </summary>
        /// <returns></returns>
        private bool IsProductMapNull() {
            // True when the pool's category-to-product map is empty.
            return ProPool.Get().MapCatePro.Count == 0;
        }
        #endregion

        #region 触发后的操作
        //获取当前分类商品
        private List<Product> GetProListByCateId(string cateId) {
            // An empty id returns a new empty list. Other ids return whatever the pool gives,
            // which callers check for null.
            if (cateId.IsEmpty()) return new List<Product>();
            return ProPool.Get().GetProListByCateId(cateId);
        }
        /// <summary>
        /// 选中一类型调用
        /// </summary>
        /// <param name="proGeneralities"></param>
        private void OnClickProGeneralitiesTypeName(ProGeneralities proGeneralities) {
            // Assigns the child list itself, not a copy. The insertion and removals below
            // therefore change proGeneralities.child too, and persist across clicks.
            this._MProTypeNameList = proGeneralities.child;
            mCateCount = _MProTypeNameList.Count;
            //加载第一个分类下的商品（处理商品与子类没挂靠一分类情况）
            //存在没挂靠的一分类ID的商品则将一分类分类对象作为特殊处理塞到二分类集合下的最前面
            if (GetProListByCateId(proGeneralities.id) != null)
            {
                // The flag stays true only if no child already has this id. The child list keeps
                // earlier changes, so without this check a second click on the same category would
                // insert the pseudo entry again.
                bool flag = true;
                foreach (var cate in _MProTypeNameList.Where(cate => cate.id.Equals(proGeneralities.id)))
                {
                    flag = false;
                }//确认二分类中是否已经有这个一分类
                if (flag)
                {   //塞进去
                    this._MProTypeNameList.Insert(0, new Cate { category_name = proGeneralities.category_name, id = proGeneralities.id });
                }
            }

            List<Cate> cates = new List<Cate>(this._MProTypeNameList);
            // Ids -9999 and -9998 are kept even when the pool returns null for them. Other ids
            // with no product list are dropped. As above, the loop runs over a copy.
            foreach (var cate in cates.Where(typeName => !StringExtensions.EqualsAnyOne(typeName.id, new string[] { "-9999", "-9998" }) && GetProListByCateId(typeName.id) == null))
            {
                this._MProTypeNameList.Remove(cate);
            }//移除没有商品的类型（不识别“常购与新品传值”）

            // The first id left on the bar is taken after empty categories are removed, as the
            // cashier window does, so the products shown are those of the selected tab.
            String cateId = proGeneralities.child.Count > 0 ? proGeneralities.child[0]?.id : proGeneralities?.id;

            // Product and child-row paging restart from the first page for the new category.
            this.nowPage = 0;
            this.nowSecondClassPage = 1;
            if (this._MProTypeNameList.Count > 0)
            {
                // Restores the row height that GetProMap may have set to 0, and selects the first
                // remaining child.
                this.lbProductListName.Height = 50;
                this.lbProductListName.ItemsSource = this._MProTypeNameList;
                this.lbProductListName.SelectedIndex = 0;
            }
            // mCateId becomes "" when no id is found. The grid then shows an empty page, because
            // GetProListByCateId returns an empty list for an empty id.
            this.mCateId = cateId.IsEmpty() ? "" : cateId;
            this.SetProFirstPaging(this.GetProListByCateId(cateId));
        }
        /// <summary>
        /// 第二分类点击回调
        /// </summary>
        /// <param name="cate"></param>
        private void OnClickProTypeName(Cate cate)
        {
            // Resets to the first product page and records the clicked child's id for later paging
            // and search.
            this.nowPage = 0;
            String cateId = cate.id.IsEmpty() ? "" : cate.id;
            this.mCateId = cateId;
            this.SetProFirstPaging(this.GetProListByCateId(cate.id));
        }
        /// <summary>
        /// 替换商品列表
        /// </summary>
        /// <param name="getProListByCateId"></param>
        private void ReplaceProductList(List<Product> getProListByCateId)
        {
            // A null list is treated as empty.
            if (getProListByCateId == null)
                getProListByCateId = new List<Product>() { };
            // The grid's list is created and bound once, the first time. After that its contents
            // are swapped in place, and Items.Refresh makes the grid redraw.
            if (mListProduct == null)
            {
                this.mListProduct = new List<Product>();
                lbProductList.ItemsSource = this.mListProduct;
            }
            this.mListProduct.Clear();
            this.mListProduct.AddRange(getProListByCateId);
            this.lbProductList.Items.Refresh();
        }
        #region 分页操作

        /// <summary>
        /// 第一页按钮调用
        ///-当前页面小于等于WNumber和HNumber则使用默认分页
        /// </summary>
        private void SetProFirstPaging(List<Product> products) {
            // onePageCount is the number of grid cells. If there are more products, only
            // onePageCount - 1 are shown so the last cell can hold the next tile. Example: a 5 by
            // 5 grid with 60 products shows products 0 to 23, and the next tile sits at column 4,
            // row 4.
            if (products == null) products = new List<Product>();
            var count = products.Count;
            var onePageCount = HNumber * WNumber;
            List<Product> p = count > onePageCount ? products.GetRange(0, onePageCount - 1) : products;

            //出现多余后的分页按钮样式
            if (count > onePageCount)
            {
                this.ggNextPageInfo.Visibility = Visibility.Visible;
                this.ggLastPageInfo.Visibility = Visibility.Hidden;
                this.ggNextPageInfo.Margin = new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }
            else
            {
                // When everything fits on one page, both paging tiles are hidden.
                this.ggNextPageInfo.Visibility = Visibility.Hidden;
                this.ggLastPageInfo.Visibility = Visibility.Hidden;
            }

            //重置商品数据和提示数据
            this.ReplaceProductList(p);
            this.nowPage = 0;
        }
        /// <summary>
        /// 第一页按钮被调用
        /// </summary>
        private void NextFirstClassPage() {
            // Moves the general-category row back one slice, and does nothing on the first slice.
            // Going from slice 2 to slice 1 shows items 0 to widthCount - 1.
            if (this.nowFirstClassPage <= 1) return;
            this.nowFirstClassPage--;
            this.lbProductGeneralities.ItemsSource = this._MProGeneralitiesTypeNameList.GetRange((nowFirstClassPage - 1) * widthCount, widthCount);
        }
        /// <summary>
        /// 右一页按钮被调用
        /// </summary>
        private void LastFirstClassPage() {
            // No paging when all general categories fit. Example with 10 categories and 4 tabs per
            // row: maxPage is 3. Slice 2 shows items 4 to 7, and slice 3 shows the last 10 - 8 = 2
            // items.
            if (this._MProGeneralitiesTypeNameList.Count <= this.widthCount) return;
            int maxPage = (int)Math.Ceiling((double)_MProGeneralitiesTypeNameList.Count / widthCount);
            if (maxPage == nowFirstClassPage) return;
            this.nowFirstClassPage++;
            int first = (nowFirstClassPage - 1) * widthCount;
            lbProductGeneralities.ItemsSource = maxPage == nowFirstClassPage ? _MProGeneralitiesTypeNameList.GetRange(first, _MProGeneralitiesTypeNameList.Count - first) : _MProGeneralitiesTypeNameList.GetRange(first, widthCount);
        }
        /// <summary>
        /// 第二页按钮被调用
        /// </summary>
        private void NextSecondClassPage() {
            // Same as NextFirstClassPage, but for the child-category row.
            if (this.nowSecondClassPage <= 1) return;
            this.nowSecondClassPage--;
            this.lbProductListName.ItemsSource = this._MProTypeNameList.GetRange((nowSecondClassPage - 1) * widthCount, widthCount);
        }

        /// <summary>
        /// 右一页按钮被调用
        /// </summary>
        private void LastSecondClassPage() {
            // Same as LastFirstClassPage, for the child row: the last slice takes whatever remains
            // after (page - 1) * widthCount.
            if (this._MProTypeNameList.Count <= this.widthCount) return;
            int maxPage = (int)Math.Ceiling((double)_MProTypeNameList.Count / widthCount);
            if (maxPage == nowSecondClassPage) return;
            this.nowSecondClassPage++;
            int first = (nowSecondClassPage - 1) * widthCount;
            lbProductListName.ItemsSource = (maxPage == nowSecondClassPage ? _MProTypeNameList.GetRange(first, _MProTypeNameList.Count - first) : _MProTypeNameList.GetRange(first, widthCount));
        }
        /// <summary>
        /// 点击后一页
        /// ---点击次数小于等总页数的时候
        /// </summary>
        private void NextPage() {
            // The page is always cut from the category in mCateId, freshly read from the pool, not
            // from whatever list the grid is showing. nowPage is raised before the range check.
            // LastPage clamps it back to the last page later.
            var o = this.GetProListByCateId(this.mCateId);
            nowPage++;
            if (nowPage + 1 > this.GetInAllPage(o)) return; //判断是否能翻页--不能翻页则返回
            this.SetProNextPaging(o, nowPage);
        }
        /// <summary>
        /// 设置商品下一页
        /// </summary>
        /// <param name="products"></param>
        /// <param name="pageInfo"></param>
        private void SetProNextPaging(List<Product> products, int pageInfo = 0) {
            // Page 0 holds onePageCount - 1 products. Each later page holds onePageCount - 2,
            // leaving room for both tiles. The last page holds the remainder and only the previous
            // tile.
            if (products == null) products = new List<Product>();

            int allPageCount = this.GetInAllPage(products);
            if (pageInfo + 1 > allPageCount) return; //判断是否能翻页--不能翻页则返回

            List<Product> p;
            var onePageCount = this.WNumber * this.HNumber;
            if (pageInfo + 1 == allPageCount)
            {
                // Start index of page k (k of 1 or more) is onePageCount - 1 + (onePageCount - 2)
                // * (k - 1). With 25 cells and 60 products, page 1 starts at 24 and holds 23
                // items. Page 2 is the last and starts at 47, holding 13.
                int index = onePageCount - 1 + (onePageCount - 2) * (pageInfo - 1);
                p = products.GetRange(index, products.Count - index);

                this.ggLastPageInfo.Visibility = Visibility.Visible;
                this.ggNextPageInfo.Visibility = Visibility.Hidden;
                this.ggLastPageInfo.Margin = new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }
            else
            {
                p = products.GetRange(onePageCount - 1 + (onePageCount - 2) * (pageInfo - 1), onePageCount - 2);
                this.ggLastPageInfo.Visibility = Visibility.Visible;
                this.ggNextPageInfo.Visibility = Visibility.Visible;
                // On middle pages the previous tile takes the second-to-last cell of the bottom
                // row, and the next tile takes the last cell.
                this.ggLastPageInfo.Margin = new Thickness(3 + (WNumber - 2) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
                this.ggNextPageInfo.Margin = new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }


            //重置商品数据和提示数据
            this.ReplaceProductList(p);
        }

        /// <summary>
        /// 获取所有的页数
        /// </summary>
        /// <param name="products"></param>
        /// <returns></returns>
        private int GetInAllPage(System.Collections.ICollection products) {
            // Accepts any ICollection, so a product list can be passed directly. The result is
            // never below 2.
            var count = products.Count;
            var onePageCount = this.HNumber * this.WNumber;
            int pageinfo = 0;
            if (count <= onePageCount * 2 - 2)
            {
                // With 25 cells, up to 48 products fit in two pages: 24 on page 0, then up to 24
                // on a last page that shows only one tile.
                pageinfo = 2;
            }
            else
            {
                // Example with a 5x5 grid (onePageCount 25) and 60 products: 60-25-1 = 34, and the
                // count is 34/23 + 2 = 3 pages.
                pageinfo = ((count - onePageCount - 1) / (onePageCount - 2)) + 2;
            }
            return pageinfo;
        }
        /// <summary>
        /// 点击前一页
        /// </summary>
        private void LastPage() {
            // Nothing happens on page 0.
            if (this.nowPage <= 0) return;
            var o = this.GetProListByCateId(this.mCateId);
            nowPage--;
            // If the page index has run past the total, for example after extra next clicks, it is
            // pulled back to the last page before the previous page is drawn.
            if (nowPage + 1 > this.GetInAllPage(o)) nowPage = this.GetInAllPage(o) - 1; //判断是否能翻页--不能翻页则返回
            this.SetProLastPaging(o, nowPage);
        }

        /// <summary>
        /// 设置商品前一页
        /// </summary>
        /// <param name="products"></param>
        /// <param name="pageInfo"></param>
        private void SetProLastPaging(List<Product> products, int pageInfo = 0) {

            if (products == null) products = new List<Product>();

            int allPageCount = this.GetInAllPage(products);
            if (pageInfo + 1 > allPageCount) return; //判断是否能翻页--不能翻页则返回

            List<Product> p;

            var onePageCount = this.WNumber * this.HNumber;
            // Page 0 again shows onePageCount - 1 products with only the next tile. Any other page
            // uses the same start index and size as a middle page in SetProNextPaging.
            if (pageInfo < 1)
            {
                p = products.GetRange(0, onePageCount - 1);
                this.ggLastPageInfo.Visibility = Visibility.Hidden;
                this.ggNextPageInfo.Visibility = Visibility.Visible;
                this.ggNextPageInfo.Margin = new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }
            else
            {
                int inEx = onePageCount - 1 + (onePageCount - 2) * (pageInfo - 1);
                p = products.GetRange(inEx, onePageCount - 2);

                this.ggLastPageInfo.Visibility = Visibility.Visible;
                this.ggNextPageInfo.Visibility = Visibility.Visible;
                this.ggLastPageInfo.Margin = new Thickness(3 + (WNumber - 2) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
                this.ggNextPageInfo.Margin = new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }

            //重置商品数据和提示数据
            this.ReplaceProductList(p);
        }
        #endregion
        #region 搜索操作
        /// <summary>
        /// 搜索框内容改变事件(且内容不能为空)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SearchTextChange(object sender, System.Windows.Controls.TextChangedEventArgs e) {
            string input = this.crlSearch.Text;//获取输入
            // Empty text returns at once, so clearing the box leaves the grid showing its last
            // content.
            if (StringExtensions.IsEmpty(input)) return;
            // The search is handed to TaskManager.CoverTask under the key mnemonicCodeSearch with
            // the value 400. The work itself is posted to the UI thread because it redraws the
            // grid.
            TaskManager.CoverTask(new Action(() => {
                //查询逻辑的代码，必须要支持传入查询字符串就是模糊查询，界面不用处理模糊查询逻辑
                this.RunOnUiThread(delegate {
                    //搜索
                    List<Product> productCateId = this.GetNewProductList();
                    List<Product> pros = new List<Product>();
                    if (productCateId != null && productCateId.Count > 0)
                    {
                        if (input.Length != 0)
                        {
                            // First pass: products of the current category whose cn_py contains
                            // the input.
                            pros = productCateId.Select(pro => new { pro, proMnemonic = pro.cn_py }).Where(a => a.proMnemonic.NotEmpty() && a.proMnemonic.Contains(input)).Select(a => a.pro).ToList();
                        }
                    }
                    // Builds a comma-wrapped id string such as ",5,12,". Testing for ",id," then
                    // avoids partial matches: ",12," is found, but ",1," is not.
                    string ex = pros.Aggregate(",", (current, pro) => current + pro.proid + ",");

                    var searchPros = ProPool.Get().LooseProMap.Values.ToList();
                    // Second pass: products from the pool's loose map that match by cn_py or
                    // barcode and are not already in the result. They are added as Copy() objects.
                    pros.AddRange(searchPros.Where(product => !ex.Contains("," + product.proid + ",") && (product.cn_py.NotEmpty() && product.cn_py.Contains(input) || product.bar_code.NotEmpty() && product.bar_code.Contains(input))).Select(product => product.Copy()));

                    //搜索结果
                    List<Product> test = this.SetProSequence(pros, input);
                    // With no matches, the grid keeps its current page.
                    if (!(test != null && test.Count > 0)) { return; }
                    this.SetProFirstPaging(test);
                });
            }), 400, "mnemonicCodeSearch");
        }

        /// <summary>
        /// 优先搜索拼音首字母
        /// </summary>
        /// <param name="list"></param>
        /// <param name="include"></param>
        /// <returns></returns>
        private List<Product> SetProSequence(List<Product> list, string include)
        {
            // Returns null for an empty list or empty input, and the search treats null as no
            // result.
            if (!(list != null && list.Count > 0)) return null;
            if (!(include.Length > 0)) return null;

            List<Product> tt = new List<Product>(list);

            if (tt.Count > 0)
            {
                // Order comes from HeapSortWay.Sort with the typed text. The result is then capped
                // at one grid page, so SetProFirstPaging never shows a next tile for search
                // results.
                tt = new List<Product>(HeapSortWay.Sort(tt, include));
                if (tt.Count > WNumber * HNumber) tt = new List<Product>(tt.GetRange(0, WNumber * HNumber));
            }
            return tt;
        }
        /// <summary>
        /// //获取新的当前分类下的产品
        /// </summary>
        /// <returns></returns>
        private List<Product> GetNewProductList() {
            // With no current category, the search's first pass has nothing to look in.
            return StringExtensions.IsEmpty(this.mCateId) ? new List<Product>() : this.GetProListByCateId(this.mCateId);
        }

        #endregion

        #region 内部事件
        /// <summary>
        /// 绑定键位盘事件
        /// </summary>
        private void RegisterHetKeyEvent() {
            // Escape closes the window, Backspace removes the last search character, and Return
            // runs OnEnter. REPLACE is passed for each key.
            Map<Key, Action> keyEvents = new Map<Key, Action>();
            keyEvents.Put(Key.Escape, this.Close, KeyAlreadyExistAction.REPLACE);
            keyEvents.Put(Key.Back, this.BackSpace, KeyAlreadyExistAction.REPLACE);
            keyEvents.Put(Key.Return, this.OnEnter, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, keyEvents);
        }

        /// <summary>
        /// enter 按回车相当于搜索触发
        /// </summary>
        private void OnEnter() {
            // The search box text is used first, then the keystroke buffer from
            // OnPreviewTextInput. Either way it goes to an exact lookup. Both are emptied
            // afterwards. Clearing the box fires TextChanged, but the empty-text check stops that
            // search.
            var code = this.crlSearch.Text;
            if (StringExtensions.IsEmpty(code)) code = this.mProCode;
            this.FindProByCode(code, true);
            this.crlSearch.Clear();
            this.mProCode = "";
        }

        /// <summary>
        /// 刷新购物车
        /// </summary>
        private void RefreshUi() {
            // Rows are changed in place (num, price), so the list view has to be told to redraw.
            this.lvOrderPro.Items.Refresh();
        }

        /// <summary>
        /// backspace 退格删除搜索框值
        /// </summary>
        private void BackSpace() {
            // An empty box is left alone. Each shortening of the text fires TextChanged and reruns
            // the search with the shorter text.
            string text = this.crlSearch.Text;
            var length = text.Length;
            switch (length)
            {
                case 0:
                    break;
                case 1:
                    this.crlSearch.Clear();
                    break;
                default:
                    this.crlSearch.Text = text.Substring(0, length - 1);
                    break;
            }
        }
        /// <summary>
        /// 搜索并添加商品
        /// </summary>
        /// <param name="code">条码/会员卡号</param>
        /// <returns></returns>
        private void FindProByCode(string code, bool scanGun) {
            // Empty codes are ignored. true asks the pool for an exact code match; false asks for
            // a keyword search. The matching result handler gets the code back for its not-found
            // message.
            if (string.IsNullOrEmpty(code)) return;

            if (scanGun)
            {
                ProPool.Get().FindProByCode(code, result => this.AccurateQueryPro(result, code));
            }
            else
            {
                ProPool.Get().SearchProByKeyword(code, result => this.DimQueryPro(result, code));
            }
        }

        /// <summary>
        /// 精确查询商品
        /// </summary>
        /// <param name="res"></param>
        /// <param name="no"></param>
        private void AccurateQueryPro(TaskResult<FindProTaskResult> res, string no) {
            // A single match is added to the print list. Any other successful result, including
            // zero matches, goes to DropDownPro, which either shows the matches in the grid or
            // reports not found.
            if (res.IsSucceed)
            {
                List<Product> productResult = res.Data.ProList;
                if (productResult.Count == 1)
                {
                    this.AddProduct(productResult[0]);//成功添加好添加进去
                }
                else
                {
                    this.DropDownPro(res, no);//不止一个弹出下拉选择
                }
            }
            else
            {
                //未找到商品，请检查条码是否正确：{0}
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"), "DEF_QUEUE_TAG", 50);
                // On failure, a spoken "not found" task is pushed onto the DEF_QUEUE_TAG stack
                // with 50, and a hint dialog shows the code.
                this.HintDialog("未找到商品，请检查条码是否正确：" + no, true);
            }
        }

        /// <summary>
        /// 模糊查询商品
        /// </summary>
        /// <param name="res"></param>
        private void DimQueryPro(TaskResult<FindProTaskResult> res, string no)
        {
            // Same handling as AccurateQueryPro, for results of the keyword search.
            if (res.IsSucceed)
            {
                List<Product> productResult = res.Data.ProList;
                if (productResult.Count == 1)
                {
                    this.AddProduct(productResult[0]);//成功添加好添加进去
                }
                else
                {
                    this.DropDownPro(res, no);//不止一个弹出下拉选择
                }
            }
            else
            {
                //未找到商品，请检查条码是否正确：{0}
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"), "DEF_QUEUE_TAG", 50);
                this.HintDialog("未找到商品，请检查条码是否正确：" + no, true);
            }
        }

        /// <summary>
        /// 下拉框显示单品
        /// </summary>
        /// <param name="res"></param>
        /// <param name="code"></param>
        private void DropDownPro(TaskResult<FindProTaskResult> res, string code)
        {
            // Matches are capped at one grid page and shown as the first page, so the user picks
            // one by tapping its tile.
            List<Product> mList = res.Data.ProList;
            if (mList.Count > 0)
            {
                if (mList.Count > HNumber * WNumber) mList = mList.GetRange(0, HNumber * WNumber);
                SetProFirstPaging(mList);
            }
            else
            {
                //未找到商品，请检查条码是否正确：{0}
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"), "DEF_QUEUE_TAG", 50);
                this.HintDialog("未找到商品，请检查条码是否正确：" + code, true);
            }
        }

        /// <summary>
        /// 在搜索文本框中添加录入商品bacode
        /// </summary>
        /// <param name="input"></param>
        private void Append(string input) {
            // The caret is put at the end so later keys keep appending.
            this.crlSearch.AppendText(input);
            this.crlSearch.ScrollToEnd();
            crlSearch.SelectionStart = crlSearch.Text.Length;
        }
        /// <summary>
        /// 在激活指定窗口或应用程序时发生。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            // While this window is active, Growl notifications from HandyControl are shown in its
            // GrowlPanel. They are detached again on deactivation. A closed window is skipped.
            if (this.isClosed) return;
            HandyControl.Controls.Growl.SetGrowlParent(this.GrowlPanel, true);
        }
        /// <summary>
        /// 当活动窗口变成非活动状态时发生。
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDeactivated(EventArgs e) {
            base.OnDeactivated(e);
            HandyControl.Controls.Growl.SetGrowlParent(this.GrowlPanel, false);
        }

        /// <summary>
        /// 添加商品到购物车
        /// </summary>
        /// <param name="product"></param>
        private void AddProduct(Product product) {
            // The row added or matched is the object returned by Copy(), not the grid's product
            // instance.
            product = product.Copy();

            var list = this.mProductList;
            // Only rows with a non-empty barcode can match. The first match has its string count
            // parsed, raised by one and stored back, and the method returns. Products without a
            // barcode always get a new row.
            foreach (var pro in list.Where(pro => !pro.bar_code.IsEmpty()).Where(pro => pro.bar_code.Equals(product.bar_code)))
            {
                pro.num = (int.Parse(pro.num) + 1).ToString();
                var index = list.IndexOf(pro);

                //滑动指定行到最顶部 Act
                DependencyObject border = null;
                ScrollViewer scrollViewer = null;
                try
                {

                    this.lvOrderPro.SelectedIndex = index;
                    // The list view's scroll viewer is found as the first child of its first
                    // visual child and scrolled to an offset equal to the row index. If that
                    // lookup fails, the last row is selected instead.
                    border = VisualTreeHelper.GetChild(this.lvOrderPro, 0);
                    scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                    scrollViewer.ScrollToVerticalOffset(index);
                }
                catch (Exception)
                {
                    this.lvOrderPro.SelectedIndex = this.lvOrderPro.Items.Count - 1;
                }
                finally { border = null; scrollViewer = null; }
                //滑动指定行到最顶部 End

                this.RefreshUi();
                return;
            }

            // New rows start with a count of "1", are selected, and are scrolled into view at the
            // bottom.
            product.num = 1 + "";
            list.Add(product);
            this.RefreshUi();
            if (this.lvOrderPro.HasItems) this.lvOrderPro.SelectedIndex = this.lvOrderPro.Items.Count - 1;

            //出现滑块直接滑动到底部-Act
            this.ScrollToBottom();
        }
        /// <summary>
        /// 滚动到底部
        /// </summary>
        private void ScrollToBottom() {
            try
            {
                // Uses the same visual-tree walk as AddProduct to find the scroll viewer. A
                // failure is only logged.
                DependencyObject border = VisualTreeHelper.GetChild(this.lvOrderPro, 0);
                ScrollViewer scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(border, 0);
                scrollViewer.ScrollToBottom();
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
        /// <summary>
        /// 列表注册直添商品
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegisterDirectAddPro(object sender, MouseButtonEventArgs e) {
            // ContainerFromElement finds the grid item under the clicked element. Clicking empty
            // space gives null and does nothing.
            ListBoxItem item = ItemsControl.ContainerFromElement(this.lbProductList, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (item == null) return;
            item.IsSelected = true;
            Product product = item.DataContext as Product;
            if (product != null)
            {
                // WPF also raises a mouse event for a touch. After the touch handler has added the
                // product and set touchUsed, this mouse call only resets the flag, so one tap adds
                // one item.
                if (this.touchUsed)
                {
                    this.touchUsed = false;
                    e.Handled = true;
                }
                else
                {
                    this.AddProduct(product);
                }
            }
            e.Handled = true;
        }

        /// <summary>
        /// 触屏注册直添商品
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RegisterDirectAddPro(object sender, TouchEventArgs e)
        {
            // Adds the touched product and sets touchUsed, so the mouse event raised from the same
            // touch is skipped.
            ListBoxItem item = ItemsControl.ContainerFromElement(this.lbProductList, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (item == null) return;
            item.IsSelected = this.touchUsed = true;
            Product product = item.DataContext as Product;
            if (product != null)
            {
                this.AddProduct(product);
            }
            e.Handled = true;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Keys no earlier handler took are offered to the hotkey manager with the
            // TouchScreenMainShotCut map before the window's own handling.
            if (!e.Handled) HotKeyManager.Get().Handle(TouchScreenMainShotCut.Get(), e, true);
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// 左键单击商品种类列表回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDownGeneralities(object sender, MouseButtonEventArgs e)
        {
            // Finds the tapped general category, selects it, and reloads the child row and product
            // grid. Empty space is ignored.
            ListBoxItem item = ItemsControl.ContainerFromElement(this.lbProductGeneralities, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (item == null) return;
            item.IsSelected = true;
            ProGeneralities proType = item.DataContext as ProGeneralities;

            if (proType != null)
                this.OnClickProGeneralitiesTypeName(proType);
            e.Handled = true;
        }
        /// <summary>
        /// 左键单击商品类型名称列表回调
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDownListName(object sender, MouseButtonEventArgs e)
        {
            // Finds the tapped child category, selects it, and shows its first product page.
            ListBoxItem item = ItemsControl.ContainerFromElement(this.lbProductListName, e.OriginalSource as DependencyObject) as ListBoxItem;

            if (item == null) return;
            item.IsSelected = true;
            Cate cate = item.DataContext as Cate;

            if (cate != null)
                this.OnClickProTypeName(cate);
            e.Handled = true;
        }
        /// <summary>
        /// 按下数字键调用
        /// </summary>
        /// <param name="num"></param>
        public void OnClickNum(string num) {
            // The keypad methods below edit the search box directly. Each change reaches
            // SearchTextChange.
            this.crlSearch.AppendText(num);
        }
        /// <summary>
        /// 点击dot调用
        /// </summary>
        public void OnClickDot() {
            this.crlSearch.AppendText(".");
        }

        /// <summary>
        /// 点击退格键调用
        /// </summary>
        public void OnClickBackspace() {
            this.BackSpace();
        }

        /// <summary>
        /// 点击功能键调用
        /// </summary>
        public void OnClickFunctionButton() {
            this.crlSearch.Clear();
        }

        /// <summary>
        /// 点击确定键调用
        /// </summary>
        public void OnClickConfirm() {
            // Unlike OnEnter, this does nothing on empty text and does not fall back to the
            // keystroke buffer.
            var code = this.crlSearch.Text;
            if (string.IsNullOrEmpty(code)) return;
            this.FindProByCode(code, true);
            this.crlSearch.Clear();
        }
        /// <summary>
        /// 打印数量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickPrintNum(object sender, MouseButtonEventArgs e)
        {
            // Edits the copy count of the clicked print row. Dots are not allowed, and the float
            // entered is truncated to an int, so 3 stays 3. The row is redrawn through RefreshUi.
            ListBoxItem item = ItemsControl.ContainerFromElement(this.lvOrderPro, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) return;
            var pub = item.DataContext;
            var product = pub as Product;
            if (product != null)
            {
                var dialog = new SetMenuItemSortDialog("")
                {
                    tvTitle = { Text = @"请输入打印份数" },
                    tvHint = { Text = @"当前打印份数" + product.num },
                    mAllowInputDot = false
                };
                dialog.SetLimit(1000);
                dialog.SetAction(delegate (float i) {
                    product.num = ((int)i).ToString();
                    this.RefreshUi();
                });
                dialog.ShowDialog();
            }
            e.Handled = true;
        }

        /// <summary>
        /// 原价
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickPrice(object sender, MouseButtonEventArgs e)
        {
            // Edits the clicked row's price with decimals allowed. The value is stored through
            // DecimalUtils.Format, and the list is redrawn.
            ListBoxItem item = ItemsControl.ContainerFromElement(this.lvOrderPro, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) return;
            var pub = item.DataContext;
            var product = pub as Product;
            if (product != null)
            {
                var dialog = new SetMenuItemSortDialog("")
                {
                    tvTitle = { Text = @"请输入商品单价" },
                    tvHint = { Text = @"当前售价" + product.price },
                    mAllowInputDot = true
                };
                dialog.SetLimit(1000);
                dialog.SetAction(delegate (float i) {
                    product.price = DecimalUtils.Format(i);
                    this.RefreshUi();

                });
                dialog.ShowDialog();
            }
            e.Handled = true;
        }
        /// <summary>
        /// 单条会员价
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnClickVipPrice(object sender, MouseButtonEventArgs e)
        {
            // Same as the price edit, but for the row's member price, UIVipPrice.
            ListBoxItem item = ItemsControl.ContainerFromElement(this.lvOrderPro, e.OriginalSource as DependencyObject) as ListBoxItem;
            if (item == null) return;
            var pub = item.DataContext;
            var product = pub as Product;
            if (product != null)
            {
                var dialog = new SetMenuItemSortDialog("")
                {
                    tvTitle = { Text = @"请输入商品会员价" },
                    tvHint = { Text = @"当前会员价" + product.UIVipPrice },
                    mAllowInputDot = true
                };
                dialog.SetLimit(1000);
                dialog.SetAction(delegate (float i) {
                    product.UIVipPrice = DecimalUtils.Format(i);
                    this.RefreshUi();
                });
                dialog.ShowDialog();
            }
            e.Handled = true;
        }
        #endregion
    }
    #endregion
}
