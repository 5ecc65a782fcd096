/*
 * Drives the product side of the touch-screen checkout window. It switches between a
 * product-selection layout and a product-entry layout, sizes the product grid from touch settings,
 * fills two levels of category lists and pages the product grid, and it also runs the start-up
 * work once the window is initialised. Grid size lives in WNumber, HNumber, productWidth and
 * productHeight, which SetWAndHNumber must set before any paging call, because page sizes and the
 * page buttons' positions come from them. Categories flow from GetProMap to SetFirstProList, and
 * clicks go through OnClickProGeneralitiesTypeName or OnClickProTypeName; each path ends in
 * SetProFirstPaging, which hands one page to ReplaceProductList. NextPage and LastPage then move
 * nowPage over the products of mCateId, or over the preset list in preset mode, slicing pages in
 * which the page buttons take up grid cells.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;
using HandyControl.Controls;
using Ride.@global;
using Ride.hardware.led;
using Ride.hardware.scale;
using Ride.hardware.scale.aiscale;
using Ride.module.order.model;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.setting;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.net.websocket;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using Ride.view.model;
using DialogResult = System.Windows.Forms.DialogResult;
using Grid = System.Windows.Controls.Grid;
using ListView = System.Windows.Controls.ListView;
using Microsoft.Web.WebView2.Wpf;

#endregion

namespace Ride.view.window {
    /**
     * 支持触摸屏的主界面
     */
    public partial class TouchScreenMainWindowDialog : BaseWindow,WebSocketWatcher, ScaleWeighListener, KeyboardEventListener {

        /// <summary>
        /// Switches to the product-selection layout ("商品选择"), where the left area takes 35% of the
        /// window width and the category and product panels show. SetWAndHNumber runs before
        /// SetProFirstPaging so that the first page of the current category mCateId is cut with the
        /// new grid size.
        /// </summary>
        private void OnclickProSelect() {
            NewModel = "商品选择";
            tpTopInfo.OnClickModel(NewModel);
            gLeftArea.Width = Width * 0.35;
            gFullkeyboard.Visibility = productMapBar.Visibility = gMemberLogin.Visibility = gProSelectTotil.Visibility = lbProductListName.Visibility = lbProductGeneralities.Visibility = gNextGeneralities.Visibility = gGeneralities.Visibility = gListName.Visibility =
                gNextListName.Visibility = productMapBar.Visibility = Visibility.Visible;
            gEnteringProTotil.Visibility = gEnteringProPayAndNum.Visibility = Visibility.Hidden;
            changePrice.FontSize = 40;
            //大索引分页
            SetWAndHNumber();

            //小索引分页
            SetProFirstPaging(GetProListByCateId(mCateId));
            //当前页索引归零
            nowPage = 0;
        }

        private void OnclickEnteringPro() {
            NewModel = "录入商品";
            // NewModel is set before this return, so a call made while the entry button is already
            // visible still changes the mode string but leaves the layout unchanged.
            if (tpTopInfo.bEnteringPro.Visibility == Visibility.Visible) return;
            tpTopInfo.OnClickModel(NewModel);
            // The width comes from the hosting Window rather than from this element, and entry
            // mode gives the left area 70% of it.
            gLeftArea.Width = System.Windows.Window.GetWindow(this).Width * 0.7;
            gFullkeyboard.Visibility = productMapBar.Visibility = gMemberLogin.Visibility = gProSelectTotil.Visibility = FullKeyboard.Visibility = gNextGeneralities.Visibility = gGeneralities.Visibility = gListName.Visibility = gNextListName.Visibility =
                Visibility.Hidden;
            gEnteringProTotil.Visibility = gEnteringProPayAndNum.Visibility = Visibility.Visible;
            changePrice.FontSize = 50;
        }

        /// <summary>
        /// Reads the computer model through the WMI class Win32_ComputerSystem. If several
        /// instances come back, the last one's "model" wins, and no instances leave the empty
        /// string. Any exception, including one from a null model value, returns the fallback text
        /// instead.
        /// </summary>
        private string GetMachineModel() {
            ManagementClass mc = new ManagementClass();
            
            string machineModel = "";
            
            try {
                mc = new ManagementClass("Win32_ComputerSystem"); //ManagementClass类代表一个指定的CIM管理类；
                ManagementObjectCollection moc = mc.GetInstances(); //获取当前实例集合
                foreach (var item in moc) {
                    ManagementObject mo = (ManagementObject)item; //ManagementObject类代表一个CIM类别的WMI对象
                    
                    
                    machineModel = mo["model"].ToString();
                }
            }
            catch (Exception e) {
                machineModel = "未能成功加载型号";
            }
            return machineModel;
        }

        /// <summary>
        /// Recomputes the grid's font sizes, cell counts and cell sizes from TouchMainSetting.
        /// Unless the full-keyboard box is checked or skip is "skip", it first clears the menu
        /// style, the search mode and the menu selection.
        /// </summary>
        private void SetWAndHNumber(string skip = "noskip") {
            if (cbFullkeyboard.IsChecked ?? false) {
            }
            else {
                if (skip.Equals("skip")) {
                }
                else {
                    SetMenuStyle("");
                    SearchMode = "";
                    ListViewMenu.SelectedIndex = -1;
                }
            }

            var height = Height;
            var width = Width;

            //表格样式------------------------------------------------------开始
            //设置表格内部信息大小
            int proPriceAndNumAndTotalSizeData = DecimalUtils.ParseInt(GlobalSetting.Get().TouchMainSetting.ProPriceAndNumAndTotalSize);
            // This font size is taken from the setting without any clamping.
            tbPricesize.FontSize = proPriceAndNumAndTotalSizeData;
            int size = 10;
            var proNameSize = GlobalSetting.Get().TouchMainSetting.ProNameSize;
            int v1 = DecimalUtils.ParseInt(proNameSize);
            // The product-name font size is clamped to the range 10 to 24.
            if (v1 < 10)
                v1 = 10;
            if (v1 > 24)
                v1 = 24;

            size = v1;
            tbNamesize.FontSize = size;
            var probarAndPriceSize = GlobalSetting.Get().TouchMainSetting.ProbarAndPriceSize;
            int v = DecimalUtils.ParseInt(probarAndPriceSize);
            if (v < 10)
                v = 10;
            if (v > 20)
                v = 24;

            size = v;
            tbBarcodeAndPriceSize.FontSize = size;


            //设置宽和高
            var WidthNumber = GlobalSetting.Get().TouchMainSetting.WidthNumber;
            // Columns are clamped to 1..10. Showing product pictures then forces 4 columns, or 3
            // on a square screen.
            WNumber = DecimalUtils.ParseInt(WidthNumber);
            if (WNumber > 10)
                WNumber = 10;
            if (WNumber < 1)
                WNumber = 1;

            if (IsShowProPic)
                WNumber = 4;
            if (IsShowProPic && SquareScreen) WNumber = 3;

            var HeightNumber = GlobalSetting.Get().TouchMainSetting.HeightNumber;
            var WhenKeyboardOpenHeightNumber = GlobalSetting.Get().TouchMainSetting.WhenKeyboardOpenHeightNumber;
            // With pictures the row count is forced to 6. Otherwise it comes from the
            // keyboard-open setting while the full keyboard is visible, and from the normal
            // setting when it is not. Either way it is then clamped to 1..10.
            if (IsShowProPic)
                HeightNumber = "6";
            HNumber = FullKeyboard.Visibility == Visibility.Visible ? DecimalUtils.ParseInt(WhenKeyboardOpenHeightNumber) : DecimalUtils.ParseInt(HeightNumber);
            if (HNumber > 10)
                HNumber = 10;
            if (HNumber < 1)
                HNumber = 1;

            // The keyboard's space is 30% of the window height, or the keyboard's own height on a
            // square screen, and it only counts while the keyboard is visible.
            double kbHeight = height * 0.3;
            if (SquareScreen)
                kbHeight = FullKeyboard.Height;
            KeyBordHeight = FullKeyboard.Visibility == Visibility.Visible ? kbHeight : 0;
            // Example: a width of 1920 with 5 columns gives (1248 − 18) / 5 − 2 = 244. At a width
            // of 1024 or less, only 5 is taken off instead of 18.
            productWidth = ((width * 0.65) - (width <= 1024 ? 5 : 18)) / WNumber - 2;

            // 300 pixels are kept for the rest of the layout, or 240 in preset mode. Example: a
            // height of 1080 with the keyboard hidden and 6 rows gives 780 / 6 − 2 = 128, or 138
            // in preset mode.
            productHeight = (height - 300 - KeyBordHeight) / HNumber - 2;
            if (NewModel.Equals("预设模式"))
                productHeight = (height - 240 - KeyBordHeight) / HNumber - 2;

            ggProductFormat.Width = productWidth;
            // The page buttons are drawn 4 pixels smaller than a product cell in both width and
            // height.
            ggNextPageInfo.Width = ggLastPageInfo.Width = productWidth - 4;
            //表格样式------------------------------------------------------结束

            ggProductFormat.Height = productHeight;
            ggNextPageInfo.Height = ggLastPageInfo.Height = productHeight - 4;

            // The cast applies to the floored value before the division, so this is integer
            // division: a height of 1080 gives 710 / 74 = 9 cart rows.
            ShoppingCarNumber = (int)Math.Floor(height - 370) / 74;
        }


        /// <summary>
        /// Runs once the window is initialised. It schedules AI scale set-up, registers the
        /// customer-display and operation-log watchers and shows the hang-up order count. On the
        /// first run of a new day it also resets the order number and checks the shop's expiry.
        /// </summary>
        protected override void AfterInit() {
            base.AfterInit();
            //异步初始化AI
            if (Debug.isAiScaleTouch && SetOpenAI) {
                // AI initialisation is deferred by 3000 ms, and a failure is only logged, leaving
                // IsInitAi unchanged.
                PostDelay(() => {
                    try {
                        AIScaleManager.Get().Init();
                        IsInitAi = true;
                    }
                    catch (Exception e) {
                        LogHelper.Warn("AI初始化失败", e);
                    }
                }, 3000, true);
            }

            if (!TextUtils.isEmpty(GlobalSetting.Get().DeviceSetting.LedPort)) {
                // LED port "无" (none) only leaves the customer display unregistered.
                if (!GlobalSetting.Get().DeviceSetting.LedPort.Equals("无")) LedUtils.Get().RegisterEventWatcher();
            }

            if (ShopConfigUtils.Get().ReportOpLog()) OpDetailUtils.Get().RegisterEventWatcher();

            try {
                // A failure while reading the hang-up order count is swallowed, so both badges
                // keep their previous value.
                tvBadge.Value = tvBadgeV2.Value = HangupOrderManager.Get().getSize();
            }
            catch (Exception e) {
            }

            //今天日期
            var oldTimeStr =
                JsonUtils.FromJson<String>(LocalData.Get(@"TODAY_NOW_DATETIME", ""), false);
            DateTime now = DateTime.Now;
            string nowTimeStr = now.ToShortDateString();
            // A new day is detected when no date is stored, or when the stored short date string
            // differs from today's in the current culture.
            if (!oldTimeStr.NotEmpty() || !oldTimeStr.Equals(nowTimeStr)) {
                //新的一天来临
                var shopId = ShopConfigUtils.Get().GetShopId();
                //重置订单号成1
                LocalData.PutObj(@"GET_ORDER_NO" + shopId, "1");

                // In offline mode this return leaves AfterInit altogether, so after the order
                // number reset neither the expiry request nor SetWarningHint runs on that path.
                if (Global.sOfflineMode) return;
                HttpRequester.Post<GetShopExpireInfoResult>(ApiClient.GET_SHOP_EXPIRE_TIME, Map(),
                    new Success<GetShopExpireInfoResult>(data => {
                        // The callback stops if the window has closed, the request failed, either
                        // field is empty, or the type is "永久" (permanent).
                        if (isClosed) return;
                        if (!data.IsSucceed()) return;
                        if (data.result.type.IsEmpty() || data.result.expire_time.IsEmpty()) return;
                        if (data.result.type.Equals("永久")) return; //永久
                        var endTimeStr = data.result.expire_time; //到期时间
                                                                  //解析字符串为 DateTime
                        if (DateTime.TryParseExact(endTimeStr, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture,
                            DateTimeStyles.None, out DateTime endDate)) {
                            DateTime nowDate = DateTime.Now;
                            // TimeSpan.Days truncates toward zero, so the dialog shows from 5
                            // whole days before expiry until less than a day after it. For
                            // example, 5 days 23 hours ahead gives 5, and 2 hours past expiry
                            // gives 0.
                            int cha = (endDate - nowDate).Days;
                            if (cha <= 5 && cha >= 0) {
                                new AnticipatoryWarningDialog(data.result, this)
                                    .ShowDialog();
                            }
                        }
                    }), null);
            }
           
            SetWarningHint();
        }

        /// <summary>
        /// Loads the quick-menu buttons and orders them by Sort; OrderBy keeps the stored order for
        /// equal Sort values.
        /// </summary>
        private void GetMenuList() {
            // 这个界面显示几个快捷按钮。
            mListNewMenuItem = SetMenuSort.Get().mListNewMenuItem;

            //按照自定义顺序进行排序
            List<NewMenuItemModel> compute = new List<NewMenuItemModel>();
            IOrderedEnumerable<NewMenuItemModel> tempNewMenuItemModels = mListNewMenuItem.OrderBy(x => x.Sort);
            compute.AddRange(tempNewMenuItemModels);

            int MaxDisplayMenu = 8; //最大显示按钮数为8个
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            // Example: a primary screen 1024 or 1025 pixels wide keeps at most 8 buttons, while
            // 1280 allows up to 12.
            if (screenWidth - 1024 > 1) MaxDisplayMenu = 12;

            ListViewMenu.ItemsSource = compute.Count > MaxDisplayMenu ? compute.GetRange(0, MaxDisplayMenu) : compute;
        }

        /// <summary>
        /// Rebuilds the first-level category list from the shop configuration, then puts pseudo
        /// categories in front of the real ones. The AI category (ids -999/-9999) goes first when
        /// AI is on and results are not shown in a dialog. The common category "常用" (ids
        /// -998/-9998) follows when preset products are stored.
        /// </summary>
        private void GetProMap() {
            _MProGeneralitiesTypeNameList.Clear();

            _MProGeneralitiesTypeNameList.AddRange(ShopConfigUtils.Get().GetProGeneralitiesList());
            // The list box is bound to this same list object, so the inserts below also land in
            // its source.
            lbProductGeneralities.ItemsSource = _MProGeneralitiesTypeNameList;
            lbProductGeneralities.Items.Refresh();


            if (SetOpenAI && !ResultIsShowDialog) {
                _MProGeneralitiesTypeNameList.Insert(0, new ProGeneralities() {
                        category_name = "AI识别类",
                        child = new List<Cate>() {
                            new Cate() {
                                id = "-9999",
                                code = "",
                                category_name = "AI识别类",
                            }
                        },
                        code = "",
                        id = "-999",
                    }
                    );
            }


            // A missing or empty stored preset list becomes an empty list, which adds no common
            // category.
            var presetProList =
                JsonUtils.FromJson<List<PresetProduct>>(LocalData.Get(@"SET_PRESET_PRODUCT", ""), false) ?? new List<PresetProduct>();
            if (presetProList != null && presetProList.Count > 0) {
                int index = 0;
                if (SetOpenAI && !ResultIsShowDialog) index = 1;
                // Example: with AI on the order becomes AI, common, then the shop's categories;
                // with AI off, common comes first.
                _MProGeneralitiesTypeNameList.Insert(index, new ProGeneralities() {
                        category_name = "常用",
                        child = new List<Cate>() {
                            new Cate() {
                                id = "-9998",
                                code = "",
                                category_name = "常用",
                            }
                        },
                        code = "",
                        id = "-998",
                    }
                );
            }

            //小索引分页
            _MProTypeNameList.Clear();
            List<ProGeneralities> proGeneralitiesList2 = _MProGeneralitiesTypeNameList;
            if (proGeneralitiesList2 != null && proGeneralitiesList2.Count > 0) {
                // The second-level list starts as the children of whichever entry ended up first,
                // pseudo categories included.
                _MProTypeNameList.AddRange(_MProGeneralitiesTypeNameList[0].child);
                lbProductGeneralities.SelectedIndex = 0;
            }

            lbProductListName.ItemsSource = _MProTypeNameList;
            // Second-level paging restarts at page 1, and mCateCount records how many children the
            // first entry has.
            nowSecondClassPage = 1;
            List<Cate> mProTypeNameList = _MProTypeNameList;
            if (mProTypeNameList != null && mProTypeNameList.Count > 0) {
                mCateCount = _MProTypeNameList.Count;
                lbProductListName.SelectedIndex = 0;
            }

            SetFirstProList();
        }

        /// <summary>
        /// Prepares the second-level list for the first category and shows its first page. It stops
        /// with a message in the loading text when the product pool has no categories or there is
        /// no first-level category.
        /// </summary>
        private void SetFirstProList() {
            if (IsProductMapNull()) {
                tbProLoading.Text = "商品库无商品！";
                return;
            }

            List<ProGeneralities> proGeneralitiesList = _MProGeneralitiesTypeNameList;
            if (!(proGeneralitiesList != null && proGeneralitiesList.Count > 0)) {
                tbProLoading.Text = "商品库没有一级分类";
                return;
            }

            ProGeneralities proGeneralities1 = _MProGeneralitiesTypeNameList[0];
            // A first-level category that has products of its own gets an entry at the front of
            // its children, so those products stay reachable.
            if (GetProListByCateId(proGeneralities1.id) != null) {
                _MProTypeNameList.Insert(0, new Cate() {
                        category_name = proGeneralities1.category_name,
                        id = proGeneralities1.id
                    }
                );
            }

            // Removal iterates a copy so that entries can be taken out of the live list. Entries
            // whose product list is null are dropped, except the AI entry -9999.
            List<Cate> mtnNameList = new List<Cate>(_MProTypeNameList);
            foreach (Cate cate in mtnNameList.Where(typeName =>
                         !typeName.id.Equals("-9999") && GetProListByCateId(typeName.id) == null)) {
                _MProTypeNameList.Remove(cate);
            }

            tbProLoading.Visibility = Visibility.Hidden;
            productMapBar.Visibility = Visibility.Visible;
            // With no entries left, the loading text is hidden but no product page is shown.
            if (!(_MProTypeNameList.Count > 0)) return;
            lbProductListName.Items.Refresh();
            lbProductListName.SelectedIndex = 0;
            SetProFirstPaging(GetProListByCateId(_MProTypeNameList[0].id));
            mCateId = _MProTypeNameList[0]?.id;

            lbProductListName.Items.Refresh();
            mtnNameList.Clear();
        }

        //获取商品
        private bool IsProductMapNull() {
            // An empty category map in the pool is treated as a product library with no products.
            return ProPool.Get().MapCatePro.Count == 0;
        }

        /*
         * 根据分类id获取商品
         */
        private List<Product> GetProListByCateId(string cateId) {
            // An empty id gives an empty list rather than null. A null from the pool passes
            // through unsorted, and callers test for null to drop categories without products.
            if (cateId.IsEmpty()) return new List<Product>();
            List<Product> list =
                IsShowLoosePro ? ProPool.Get().GetLooseProListByCateId(cateId) : ProPool.Get().GetProListByCateId(cateId);
            // A sort mode of 0 keeps the pool order; otherwise a copy is sorted, so every page click
            // slices the same order and the pool's list keeps its own.
            if (ProSortMode != 0 && list != null) list = HeapSortWayV2.Sort(new List<Product>(list), ProSortMode);
            return list;
        }

        /// <summary>
        /// Opens a first-level category. _MProTypeNameList becomes the category's own child list,
        /// so the insert and removals below change proGeneralities.child itself and persist across
        /// clicks.
        /// </summary>
        private void OnClickProGeneralitiesTypeName(ProGeneralities proGeneralities) {
            _MProTypeNameList = proGeneralities.child;
            // mCateCount is taken before the insert and removals, so it counts the children as
            // they stood on entry.
            mCateCount = _MProTypeNameList.Count;

            if (GetProListByCateId(proGeneralities.id) != null) {
                // The scan finds a pseudo entry inserted on an earlier click (it has the parent's
                // id) and prevents a second copy.
                bool dataExist = true;
                foreach (Cate cate in _MProTypeNameList.Where(cate => cate.id.Equals(proGeneralities.id))) {
                    dataExist = false;
                }

                if (dataExist) {
                    _MProTypeNameList.Insert(0, new Cate() {
                        category_name = proGeneralities.category_name,
                        id = proGeneralities.id,
                    });
                }
            }

            // Unlike SetFirstProList, this keeps both the AI and the common entries even when
            // their id has no product list.
            List<Cate> mtnNameList = new List<Cate>(_MProTypeNameList);
            //排除特殊分类
            foreach (Cate cate in mtnNameList.Where(typeName =>
                         !typeName.id.EqualsAnyOne("-9999", "-9998") && GetProListByCateId(typeName.id) == null)) {
                _MProTypeNameList.Remove(cate);
            }


            // Because child and _MProTypeNameList are the same list, child[0] is the inserted
            // parent entry whenever one was added. Example: parent 12 with its own products and
            // children 13 and 14 becomes 12, 13, 14, and id is 12. With no children, the parent's
            // id is used.
            string id = proGeneralities.child.Count > 0 ? proGeneralities.child[0]?.id : proGeneralities?.id;
            nowPage = 0;
            nowSecondClassPage = 1;
            // When every child has been removed, the list box keeps its previous source.
            if (_MProTypeNameList.Count > 0) {
                lbProductListName.ItemsSource = _MProTypeNameList;
                lbProductListName.SelectedIndex = 0;
            }

            mCateId = id.IsEmpty() ? "" : id;
            SetProFirstPaging(products: GetProListByCateId(id));
        }

        /// <summary>
        /// Opens a second-level category on its first page; a null or empty id is stored in mCateId
        /// as "".
        /// </summary>
        private void OnClickProTypeName(Cate cate) {
            nowPage = 0;
            string sId = cate.id.IsEmpty() ? "" : cate.id;
            mCateId = sId;
            SetProFirstPaging(GetProListByCateId(cate.id));
        }


        /// <summary>
        /// Keeps one List instance bound as the product list's ItemsSource and replaces its
        /// contents. Items.Refresh is needed because List&lt;T&gt; raises no change notifications.
        /// A null input clears the grid.
        /// </summary>
        private void ReplaceProductList(List<Product> getProListByCateId) {
            if (getProListByCateId == null) getProListByCateId = new List<Product>();
            if (mListProduct == null) {
                mListProduct = new List<Product>();
                lbProductList.ItemsSource = mListProduct;
            }

            mListProduct.Clear();
            mListProduct.AddRange(getProListByCateId);
            lbProductList.Items.Refresh();
        }

        /// <summary>
        /// Shows page 0 of the products. A page holds HNumber × WNumber cells, with one extra row
        /// in preset mode. When the products overflow it, the last cell holds the next-page button,
        /// so only one less than the cell count fits.
        /// </summary>
        private void SetProFirstPaging(List<Product> products) {
            if (products == null) products = new List<Product>();
            int allInProSize = products.Count;

            int waitInProNum = HNumber * WNumber;
            if (NewModel.Equals("预设模式"))
                waitInProNum = (HNumber + 1) * WNumber;
            // Example: 6 rows × 5 columns gives 30 cells. 45 products show items 0..28 plus the
            // next button, while exactly 30 products all show with no button.
            List<Product> productsMap =
                allInProSize > waitInProNum ? products.GetRange(0, waitInProNum - 1) : products; //当前页的商品
            //页码处理
            if (allInProSize > waitInProNum) {
                ggNextPageInfo.Visibility = Visibility.Visible;
                ggLastPageInfo.Visibility = Visibility.Hidden;
                // The button sits in the bottom-right cell: its left offset is 8 + (columns − 1) ×
                // cell width and its top offset is 3 + (rows − 1) × cell height.
                ggNextPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                    3 + ((HNumber - 1) * productHeight), 0, 0);
            }
            else {
                ggNextPageInfo.Visibility = Visibility.Hidden;
                ggLastPageInfo.Visibility = Visibility.Hidden;
            }

            ReplaceProductList(productsMap);
            nowPage = 0;
        }


        //点击上页按钮
        private void NextFirstClassPage() {
            // Despite the name, this steps first-level paging back one page. Earlier pages are
            // always full, so a full widthCount slice fits.
            if (nowFirstClassPage <= 1) return;
            nowFirstClassPage--;
            //显示当前页的商品类型
            lbProductGeneralities.ItemsSource =
                _MProGeneralitiesTypeNameList.GetRange((nowFirstClassPage - 1) * widthCount, widthCount);
        }

        //点击下页按钮
        private void LastFirstClassPage() {
            // Steps first-level paging forward, with the page count rounded up and the last page
            // taking the remainder. Example: 11 categories with widthCount 5 give 3 pages, and
            // page 3 holds only index 10.
            if (_MProGeneralitiesTypeNameList.Count <= widthCount) return;
            int Count = (int)Math.Ceiling(_MProGeneralitiesTypeNameList.Count / (double)widthCount);
            if (Count == nowFirstClassPage) return;
            nowFirstClassPage++;
            int startNumber = (nowFirstClassPage - 1) * widthCount;
            // GetRange returns a new list, so the list box now shows a slice of the categories
            // rather than the list itself.
            lbProductGeneralities.ItemsSource = Count == nowFirstClassPage
                ? _MProGeneralitiesTypeNameList.GetRange(startNumber, _MProGeneralitiesTypeNameList.Count - startNumber)
                : _MProGeneralitiesTypeNameList.GetRange(startNumber, widthCount);
            //显示当前页的商品类型
        }

        private void NextSecondClassPage() {
            // Steps the second-level list back one page in the same way as the first-level paging.
            if (nowSecondClassPage <= 1) return;
            nowSecondClassPage--;
            lbProductListName.ItemsSource = _MProTypeNameList.GetRange((nowSecondClassPage - 1) * widthCount, widthCount);
        }

        //点击下页按钮
        private void LastSecondClassPage() {
            // Steps the second-level list forward one page, with the last page taking the
            // remainder.
            if (_MProTypeNameList.Count <= widthCount) return;
            int Count = (int)Math.Ceiling(_MProTypeNameList.Count / (double)widthCount);
            if (Count == nowSecondClassPage) return;
            nowSecondClassPage++;
            //显示当前页的商品类型
            int startNumber = (nowSecondClassPage - 1) * widthCount;
            lbProductListName.ItemsSource = Count == nowSecondClassPage
                ? _MProTypeNameList.GetRange(startNumber, _MProTypeNameList.Count - startNumber)
                : _MProTypeNameList.GetRange(startNumber, widthCount);
        }

        //点击下页按钮
        private void NextPage() {
            // Steps to the next product page, using a copy of mPresetProducts in preset mode.
            // nowPage is advanced before the bound check, so at the end it can sit one past the
            // last page; LastPage clamps it back.
            List<Product> products = GetProListByCateId(mCateId);
            if (NewModel.Equals("预设模式")) {
                products = new List<Product>(mPresetProducts);
            }

            nowPage++;
            if (nowPage + 1 > GetInAllPage(products)) return;
            SetProNextPaging(products, nowPage);
        }

        /// <summary>
        /// Renders page pageInfo, counting from 1 up. Page 0 holds v − 1 products and middle pages
        /// hold v − 2, because the previous and next buttons take two cells. The last page holds
        /// the remainder with only the previous button, so page p starts at (v − 1) + (v − 2)(p −
        /// 1).
        /// </summary>
        private void SetProNextPaging(List<Product> products, int pageInfo = 0) {
            if (products == null) products = new List<Product>();
            if (NewModel.Equals("预设模式")) {
                int allPageNumber = GetPresetModelInAllPage(products);
                if (pageInfo + 1 > allPageNumber) return;
                List<Product> productsMap;
                int v = WNumber * (HNumber + 1);
                if (pageInfo + 1 == allPageNumber) {
                    // Example: with v = 30 and 100 products, page 1 is items 29..56 and page 2 is
                    // items 57..84. The last page, 3, starts at 29 + 28 × 2 = 85 and shows items
                    // 85..99.
                    int index = (v - 1) + (v - 2) * (pageInfo - 1);
                    productsMap = products.GetRange(index, products.Count - index);
                    ggLastPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Visibility = Visibility.Hidden;
                    // On the last page, the previous button takes the bottom-right cell.
                    ggLastPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }
                else {
                    productsMap = products.GetRange((v - 1) + (v - 2) * (pageInfo - 1), v - 2);
                    ggLastPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Visibility = Visibility.Visible;
                    // On a middle page, the previous button sits one cell to the left of the next
                    // button.
                    ggLastPageInfo.Margin = new Thickness(8 + (WNumber - 2) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                    ggNextPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }

                ReplaceProductList(productsMap);
            }
            else {
                // Uses the same slicing as preset mode, with v = columns × rows.
                int allPageNumber = GetInAllPage(products);
                if (pageInfo + 1 > allPageNumber) return;
                List<Product> productsMap;
                int v = WNumber * HNumber;
                if (pageInfo + 1 == allPageNumber) {
                    int index = (v - 1) + (v - 2) * (pageInfo - 1);
                    productsMap = products.GetRange(index, products.Count - index);
                    ggLastPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Visibility = Visibility.Hidden;
                    ggLastPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }
                else {
                    productsMap = products.GetRange((v - 1) + (v - 2) * (pageInfo - 1), v - 2);
                    ggLastPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Visibility = Visibility.Visible;
                    ggLastPageInfo.Margin = new Thickness(8 + (WNumber - 2) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                    ggNextPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }

                ReplaceProductList(productsMap);
            }
        }

        /// <summary>
        /// Counts pages for n = rows × columns cells. Up to 2n − 2 products give 2 pages, with n −
        /// 1 on each, and beyond that each middle page adds n − 2. Example: with n = 30, 58
        /// products give 2 pages, 59 give (59 − 31) / 28 + 2 = 3, and 100 give (100 − 31) / 28 + 2
        /// = 4. A list that fits on one page also counts as 2 here.
        /// </summary>
        private int GetInAllPage(ICollection products) {
            int allInProSize = products.Count;

            int oldNumber = HNumber * WNumber;
            int temp = 0;
            if (!(allInProSize > oldNumber * 2 - 2)) {
                temp = 2;
            }
            else {
                temp = (allInProSize - oldNumber - 1) / (oldNumber - 2) + 2; //左翻按钮占用掉2个位置
            }

            return temp;
        }

        /// <summary>
        /// Counts pages the same way with one extra row per page, matching the preset-mode slicing.
        /// </summary>
        private int GetPresetModelInAllPage(ICollection products) {
            int allInProSize = products.Count;
            int oldNumber = (HNumber + 1) * WNumber;
            int temp = 0;
            if (!(allInProSize > oldNumber * 2 - 2)) {
                temp = 2;
            }
            else {
                temp = (allInProSize - oldNumber - 1) / (oldNumber - 2) + 2; //左翻按钮占用掉2个位置
            }

            return temp;
        }


        /// <summary>
        /// Steps back one page, and does nothing from page 0. Clamping nowPage to the last page
        /// undoes the overshoot that NextPage can leave.
        /// </summary>
        private void LastPage() {
            if (nowPage <= 0) return;
            List<Product> products = GetProListByCateId(mCateId);
            if (NewModel.Equals("预设模式")) {
                products = new List<Product>(mPresetProducts);
            }

            nowPage--;
            if (nowPage + 1 > GetInAllPage(products)) nowPage = GetInAllPage(products) - 1;
            SetProLastPaging(products, nowPage);
        }

        /// <summary>
        /// Going back always leaves a later page, so this renders either page 0 (v − 1 products and
        /// only the next button) or a middle page with both buttons. The last-page layout is never
        /// used here.
        /// </summary>
        private void SetProLastPaging(List<Product> products, int pageInfo = 0) {
            if (products == null) products = new List<Product>();
            if (NewModel.Equals("预设模式")) {
                int allPageNumber = GetPresetModelInAllPage(products);
                if (pageInfo + 1 > allPageNumber) return;
                List<Product> productsMap;
                int v = WNumber * (HNumber + 1);
                if (pageInfo < 1) {
                    // Example: v = 30 gives items 0..28, the same slice that SetProFirstPaging
                    // shows.
                    productsMap = products.GetRange(0, v - 1);
                    ggLastPageInfo.Visibility = Visibility.Hidden;
                    ggNextPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }
                else {
                    productsMap = products.GetRange((v - 1) + (v - 2) * (pageInfo - 1), v - 2);
                    ggLastPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Visibility = Visibility.Visible;
                    ggLastPageInfo.Margin = new Thickness(8 + (WNumber - 2) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                    ggNextPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }

                ReplaceProductList(productsMap);
            }
            else {
                int allPageNumber = GetInAllPage(products);
                if (pageInfo + 1 > allPageNumber) return;
                List<Product> productsMap;
                int v = WNumber * HNumber;
                if (pageInfo < 1) {
                    productsMap = products.GetRange(0, v - 1);
                    ggLastPageInfo.Visibility = Visibility.Hidden;
                    ggNextPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }
                else {
                    productsMap = products.GetRange((v - 1) + (v - 2) * (pageInfo - 1), v - 2);
                    ggLastPageInfo.Visibility = Visibility.Visible;
                    ggNextPageInfo.Visibility = Visibility.Visible;
                    ggLastPageInfo.Margin = new Thickness(8 + (WNumber - 2) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                    ggNextPageInfo.Margin = new Thickness(8 + (WNumber - 1) * productWidth,
                        3 + ((HNumber - 1) * productHeight), 0, 0);
                }

                ReplaceProductList(productsMap);
            }
        }


        /// <summary>
        /// After the hint, clears _firstRecognize and opens the dialog for products without
        /// barcodes modally; products chosen there go to Add2ShoppingCart.
        /// </summary>
        private void CodeLess() {
            ShowHintMessage("无码商品");

            _firstRecognize = false;
            CodeLessProDialog codeLessProDialog = new CodeLessProDialog(this);
            codeLessProDialog.SetListener(Add2ShoppingCart);
            codeLessProDialog.ShowDialog();
        }

        /// <summary>
        /// ShowDialog blocks until the menu dialog closes, and only then does GetMenuList reload
        /// the quick buttons from SetMenuSort.
        /// </summary>
        private void ShowNewMenuDialog() {
            ShowHintMessage("功能菜单");

            new NewMenuDialog(this, ActionQuickMenuClick).ShowDialog();
            GetMenuList();
        }
    }
}
