/*
 * Weighs loose goods and prints prepackaged price labels for them. The right side browses products
 * through two rows of category tabs and a paged product grid, and products can also be found by
 * fuzzy search, soft-keyboard input or scanner codes; the left side shows the chosen product's
 * name, unit, price, quantity, shelf life and label count. Every way of picking a product ends by
 * setting mProduct and calling RefreshUi, while scale callbacks push the live weight into the
 * quantity box. The quantity and price boxes drive the total through their TextChanged handlers.
 * PrintPack encodes the product code plus that total into a CODE_128 label, prints it the
 * requested number of times and clears the selection. The category lists created in InitData are
 * filled by GetProMap from InitView, so InitData has to run first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using HandyControl.Controls;
using Ride.hardware.scale;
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
using ZXing;
using ZXing.Common;
using Window = System.Windows.Window;
using Panel = System.Windows.Controls.Panel;
using Size = System.Windows.Size;

namespace Ride.view.window
{
    /// <summary>
    /// 商品称重界面
    /// </summary>
    public partial class PrepackagingWindow : BaseWindow, KeyboardEventListener, ScaleWeighListener
    {
        /// <summary>
        /// Scanner helper whose listener is FindProByCode, so scanned codes go through the same
        /// lookup path as codes typed into the window.
        /// </summary>
        private ScanGunHelper mScaGunHelper;

        /// <summary>
        /// Id of the category whose products the grid currently shows. NextPage, LastPage and the
        /// fuzzy search all re-read the product list from this id, so it must change whenever a
        /// category tab is picked.
        /// </summary>
        private string mCateId { get; set; }

        /// <summary>
        /// The product being weighed and labelled. It is only ever set to a product whose type is
        /// "散称"; null means nothing is chosen, which blocks the edit dialogs and PrintPack and
        /// makes RefreshUi reset the panel.
        /// </summary>
        private Product mProduct;

        public PrepackagingWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every first-level category from the shop config. lbProductGeneralities shows it in
        /// slices of widthCount items.
        /// </summary>
        private System.Collections.Generic.List<ProGeneralities> _MProGeneralitiesTypeNameList;
        /// <summary>
        /// Second-level tabs of the selected first-level category. GetProMap fills it with a copy
        /// of the children, but a first-level click replaces it with the child list itself, so
        /// later inserts and removals on it also change that category's child list.
        /// </summary>
        private System.Collections.Generic.List<Cate> _MProTypeNameList;

        /// <summary>
        /// Only builds the empty lists, the scanner helper and the hot keys; no data is loaded
        /// until InitView calls GetProMap.
        /// </summary>
        protected override void InitData()
        {
            _MProGeneralitiesTypeNameList = new System.Collections.Generic.List<ProGeneralities>();
            _MProTypeNameList = new System.Collections.Generic.List<Cate>();
            mScaGunHelper = new ScanGunHelper();
            mScaGunHelper.SetListener(FindProByCode);
            // 注册热键事件
            RegisterHetKeyEvent();
        }

        public int mCateCount = 0;

        /// <summary>
        /// Grid columns and rows. SetWAndHNumber clamps both to 1..10, and their product is the
        /// page size used by all paging code and the cap on search and drop-down results.
        /// </summary>
        private int WNumber { get; set; } = 5;
        private int HNumber { get; set; } = 5;

        /// <summary>
        /// Size of one product cell, recomputed by SetWAndHNumber; the paging buttons are placed by
        /// multiplying these sizes, so they land exactly on grid cells.
        /// </summary>
        private double productWidth { get; set; } = 116;
        private double productHeight { get; set; } = 98;

        /// <summary>
        /// Vertical space kept for the soft keyboard, subtracted from the window height before the
        /// row height is worked out.
        /// </summary>
        private double KeyBordHeight { get; set; } = 230;

        /// <summary>
        /// Collects text typed while no edit box has focus, which is how a keyboard-emulating
        /// scanner's digits arrive. OnEnter falls back to it when the search box is empty and then
        /// resets it.
        /// </summary>
        public string mProCode = "";

        /// <summary>
        /// Set by GetScreenMode; when true the grid leaves room for the keyboard's own height
        /// instead of 30% of the window.
        /// </summary>
        private bool SquareScreen = false;

        /// <summary>
        /// Wires every handler and sizes the layout. The order matters: GetScreenMode must run
        /// before SetWAndHNumber so the keyboard height is chosen right, gLeftArea.Width must be
        /// set before SetWAndHNumber because widthCount subtracts it, and SetWAndHNumber must run
        /// before GetProMap because widthCount and the page size decide how many tabs and products
        /// the first load shows.
        /// </summary>
        public override void InitView()
        {
            FullScreen(false);
            GetScreenMode();
            //设置左框的比例
            gLeftArea.Width = this.Width * 0.4;
            //清空搜索框
            gCleraText.OnClickDown((s, e) =>
            {
                crlSearch.Clear();
                e.Handled = true;
            });
            spEmptyWeigh.OnClickDown((s, e) =>
            {
                this.Zero();
                e.Handled = true;
            });
            spRemoveThePeel.OnClickDown((s, e) =>
            {
                this.RemoveThePeel();
                e.Handled = true;
            });
            //减
            bdReduce.OnClickDown((s, e) =>
            {
                // The print count never goes below 1: "3" becomes "2", but "1" stays "1" because
                // the decrement only runs when the parsed value is above 1.
                string printNum = tbPrintNum.Text;
                int PrintNum = printNum.ParseInt();
                if (PrintNum > 1)
                    tbPrintNum.Text = (PrintNum - 1).ToString();
                e.Handled = true;
            });
            //点击商品数量框
            tbProNum.OnClickDown((sender, e) =>
            {
                if (mProduct == null)
                {
                    ToastWaring("请先选择商品");
                    e.Handled = true;
                    return;
                }

                //如果不是重量 就允许修改
                if (!(mWeight > 0 && mProduct.unit_name.isUnitOfWeight()))
                {
                    InputPriceDialog proNumIn = new InputPriceDialog(this);
                    proNumIn.SetLimit(10000);
                    proNumIn.tvTitle.Text = "请输入商品重量";
                    proNumIn.tvHint.Text = "请输入商品重量";
                    proNumIn.SetAction(s =>
                    {
                        // Empty or non-positive input shows a warning and returns false, leaving
                        // the box untouched; only a positive value reaches tbProNum, whose
                        // TextChanged handler then recomputes the total.
                        if (s.IsEmpty() || s.Trim(2) <= 0)
                        {
                            ToastWaring("输入有误，请重新输入!");
                            return false;
                        }

                        tbProNum.Text = s;
                        return true;
                    });
                    proNumIn.ShowDialog();
                }

                e.Handled = true;
            });
            //点击商品单价
            tbProPrice.OnClickDown((sender, e) =>
            {
                if (mProduct == null)
                {
                    ToastWaring("请先选择商品");
                    e.Handled = true;
                    return;
                }

                InputPriceDialog proPriceIn = new InputPriceDialog(this);
                proPriceIn.SetLimit(10000);
                proPriceIn.tvTitle.Text = "请输入商品单价";
                proPriceIn.tvHint.Text = "请输入商品单价";
                proPriceIn.SetAction(s =>
                {
                    if (s.IsEmpty() || s.Trim(2) <= 0)
                    {
                        ToastWaring("输入有误，请重新输入!");
                        return false;
                    }

                    tbProPrice.Text = s;
                    return true;
                });
                proPriceIn.ShowDialog();
                e.Handled = true;
            });

            //点击商品保质期
            tbProQgp.OnClickDown((sender, e) =>
            {
                if (mProduct == null)
                {
                    ToastWaring("请先选择商品");
                    e.Handled = true;
                    return;
                }

                // Turning off the dot makes the shelf life a whole number, which PrintPack writes
                // between "保质期：" and "天".
                InputPriceDialog proQgpIn = new InputPriceDialog(this)
                {
                    mAllowInputDot = false
                };
                proQgpIn.SetLimit(10000);
                proQgpIn.tvTitle.Text = "请输入商品保质期";
                proQgpIn.tvHint.Text = "请输入商品保质期";
                proQgpIn.SetAction(s =>
                {
                    if (s.IsEmpty() || s.Trim(2) <= 0)
                    {
                        ToastWaring("输入有误，请重新输入!");
                        return false;
                    }

                    tbProQgp.Text = s;
                    return true;
                });
                proQgpIn.ShowDialog();
                e.Handled = true;
            });
            // No upper limit here; PrintPack prints the label as many times as this box parses to.
            bdAdd.OnClickDown((s, e) =>
            {
                string printNum = tbPrintNum.Text;
                int PrintNum = printNum.ParseInt();
                tbPrintNum.Text = (PrintNum + 1).ToString();
                e.Handled = true;
            });
            // Price and quantity each recompute the total on change, so dialogs, scale readings
            // and RefreshUi all update it the same way. Example: price "12.5" and quantity "0.8"
            // give 10, which Format turns into the text shown before " 元".
            tbProPrice.TextChanged += (sender, args) =>
            {
                tbProTotailPrice.Text = (tbProPrice.Text.Trim(2) * tbProNum.Text.Trim(3)).Format() + " 元";
                args.Handled = true;
            };
            tbProNum.TextChanged += (sender, args) =>
            {
                tbProTotailPrice.Text = (tbProPrice.Text.Trim(2) * tbProNum.Text.Trim(3)).Format() + " 元";
                args.Handled = true;
            };

            bdPrintPack.OnClickDown((s, e) =>
            {
                PrintPack();
                e.Handled = true;
            });

            // Must follow the gLeftArea.Width assignment above, because widthCount is derived from
            // the space left beside it.
            SetWAndHNumber();

            ggLastPageInfo.Click += (sender, args) =>
            {
                LastPage();
                args.Handled = true;
            };
            ggNextPageInfo.Click += (sender, args) =>
            {
                NextPage();
                args.Handled = true;
            };

            btExit.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            //在输入框页面大小变化时，改变键盘大小
            DependencyObject parent = FullKeyboard.Parent;
            // Keeps the soft keyboard as wide as its containing panel when that panel resizes; a
            // parent that is not a Panel is left alone.
            if (parent is Panel panel)
            {
                panel.SizeChanged += (sender, args) =>
                {
                    Size newSize = args.NewSize;
                    FullKeyboard.Width = newSize.Width;
                };
            }


            //软件盘设置
            FullKeyboard.ActionFun = new Action<string>(s =>
            {
                switch (s)
                {
                    case "字母":
                    case "数字":
                    case "123":
                    case "数":
                        break;
                    case "退格":
                    case "退":
                        BackSpace();
                        crlSearch.ScrollToEnd();
                        crlSearch.SelectionStart = crlSearch.Text.Length;
                        break;
                    case "确定":
                        OnEnter();
                        break;
                    case "清空":
                    case "清":
                        crlSearch.Clear();
                        break;
                    case "关闭":
                    case "关":
                        FullKeyboard.Visibility = Visibility.Collapsed;
                        break;
                }

                // Moving focus to the product list takes it off the three edit boxes, so
                // OnPreviewTextInput goes back to collecting typed text into mProCode.
                lbProductList.Focus();
            });

            // Character keys are appended to the search box, which triggers SearchTextChange.
            FullKeyboard.ActionInput = new Action<string>(s =>
            {
                Append(s);
                lbProductList.Focus();
            });

            //方向键
            gGeneralities.OnClickDown((sender, args) =>
            {
                // This arrow moves the first-level tabs forward one page, and gNextGeneralities
                // below moves them back.
                LastFirstClassPage();
                args.Handled = true;
            });
            gNextGeneralities.OnClickDown((sender, args) =>
            {
                NextFirstClassPage();
                args.Handled = true;
            });

            gListName.OnClickDown((sender, args) =>
            {
                // Same pattern for the second-level row: gListName moves forward, gNextListName
                // moves back.
                LastSecondClassPage();
                args.Handled = true;
            });

            gNextListName.OnClickDown((sender, args) =>
            {
                NextSecondClassPage();
                args.Handled = true;
            });

            //商品分类点击监听
            lbProductGeneralities.PreviewMouseLeftButtonUp += OnMouseLeftButtonDownGeneralities;
            // Preview up-events are used so the selection is handled here before the ListBox
            // reacts; each handler marks the event handled.
            lbProductListName.PreviewMouseLeftButtonUp += OnMouseLeftButtonDownListName;


            //开始默认进入
            GetProMap();

            //窗口改变的时候
            Window window = Window.GetWindow(this);
            // Only the left area follows window resizes; widthCount, the cell sizes and the page
            // size keep the values computed by SetWAndHNumber at start.
            window.SizeChanged += (sender, args) =>
            {
                Size newSize = args.NewSize;
                gLeftArea.Width = newSize.Width * 0.4;
            };

            //商品模糊搜索
            crlSearch.TextChanged += SearchTextChange;
        }

        /// <summary>
        /// Registers this window with the scale so OnGet, OnKeep and OnFloating start firing; an
        /// exception is swallowed so the window still opens when registration throws.
        /// </summary>
        protected override void AfterInit()
        {
            try
            {
                ScaleManager.Get().RegisterWatcher(this);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Unless a quantity, price or shelf-life box has focus, typed text is added to mProCode
        /// and marked handled, so it never reaches the search box or any other control. Example: a
        /// scanner sending "6901" then Return leaves "6901" here for OnEnter.
        /// </summary>
        protected override void OnPreviewTextInput(System.Windows.Input.TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            if (tbProNum.IsFocused || tbProPrice.IsFocused || tbProQgp.IsFocused) return;
            string word = e.Text;
            mProCode += word;
            e.Handled = true;
        }

        /// <summary>
        /// Stops scale callbacks once the window is gone; exceptions are ignored so closing always
        /// completes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try
            {
                ScaleManager.Get().UnregisterWatcher(this, false);
            }
            catch (Exception ex)
            {
            }
            base.OnClosed(e);
        }

        /// <summary>
        ///     横竖屏检测
        /// </summary>
        private void GetScreenMode()
        {
            // The bounds width is stored in Height and the bounds height in Width, so the test is
            // true when the primary screen is 1024 wide by 768 high; a tolerance under 1 means an
            // exact match for whole-pixel bounds.
            var s = System.Windows.Forms.Screen.PrimaryScreen;
            var Height = s.Bounds.Width;
            var Width = s.Bounds.Height; //纵向的
            //误差大概范围1
            SquareScreen = (Math.Abs(Width - 768) < 1 && Math.Abs(Height - 1024) < 1); //如果是方屏
        }

        /// <summary>
        /// Number of category tabs shown per page in each category row, set once by SetWAndHNumber.
        /// </summary>
        private int widthCount;

        //根据界面大小，计算出横向允许的商品个数
        private void SetWAndHNumber()
        {
            // Reads layout settings from GlobalSetting and turns the window size into tab counts,
            // font sizes and cell sizes.
            var height = this.Height;
            var width = Width;


            // Each tab is reckoned at 97 px, with one slot kept back. Example: width 1280 and a
            // left area of 512 give floor(762 / 97) = 7, minus 1, so 6 tabs per page.
            widthCount = (int)Math.Floor((width - 6 - gLeftArea.Width) / 97) - 1;


            tbPricesize.FontSize =
                GlobalSetting.Get().TouchMainSetting.ProPriceAndNumAndTotalSize.ParseInt();

            //商品名称大小，单位px
            var proNameSize = GlobalSetting.Get().TouchMainSetting.ProNameSize;
            var proNameSizeNumber = proNameSize.ParseInt();
            // Product name font is clamped to 10..24.
            if (proNameSizeNumber < 10) proNameSizeNumber = 10;
            if (proNameSizeNumber > 24) proNameSizeNumber = 24;
            tbNamesize.FontSize = proNameSizeNumber;

            //条码和价格大小，单位px
            var probarAndPriceSize = GlobalSetting.Get().TouchMainSetting.ProbarAndPriceSize;
            var probarAndPriceSizeNumber = probarAndPriceSize.ParseInt();
            // Values below 10 become 10 and values above 20 become 24, so 22 turns into 24 while
            // 18 stays 18.
            if (probarAndPriceSizeNumber < 10) probarAndPriceSizeNumber = 10;
            if (probarAndPriceSizeNumber > 20) probarAndPriceSizeNumber = 24;
            tbBarcodeAndPriceSize.FontSize = probarAndPriceSizeNumber;

            //商品显示区列，列*60
            var widthNumber = GlobalSetting.Get().TouchMainSetting.WidthNumber;
            // Columns come straight from the setting, clamped to 1..10.
            WNumber = widthNumber.ParseInt();
            if (WNumber > 10) WNumber = 10;
            if (WNumber < 1) WNumber = 1;

            //键盘OpenHeightNumber+1
            var whenKeyboardOpenHeightNumber =
                GlobalSetting.Get().TouchMainSetting.WhenKeyboardOpenHeightNumber;
            // The setting is raised by one before clamping, so a setting of 4 gives 5 rows.
            HNumber = whenKeyboardOpenHeightNumber.ParseInt() + 1;
            if (HNumber > 10) HNumber = 10;
            if (HNumber < 1) HNumber = 1;


            //设置键盘占三分之一
            double keybordHeigth = height * 0.3;
            // Normally the keyboard gets 30% of the window height; on the 1024 by 768 screen the
            // keyboard's own height is kept instead.
            if (SquareScreen)
            {
                keybordHeigth = FullKeyboard.Height;
            }

            KeyBordHeight = keybordHeigth;

            // The grid gets 60% of the width minus a margin of 5 on widths up to 1024 and 20
            // above, split into columns with 2 px spacing. Example: width 1280 and 5 columns give
            // (768 - 20) / 5 - 2 = 147.6.
            productWidth = (width * 0.6 - (width <= 1024 ? 5 : 20)) / WNumber - 2;
            // 2 是 行距   
            productHeight = (height - 170 - KeyBordHeight) / HNumber - 2;
            ggProductFormat.Width = productWidth;
            ggLastPageInfo.Width = ggNextPageInfo.Width = productWidth - 4;
            ggProductFormat.Height = productHeight;
            ggLastPageInfo.Height = ggNextPageInfo.Height = productHeight - 4;
        }

        /// <summary>
        ///     加载一级分类 与 二级分类
        /// </summary>
        private void GetProMap()
        {
            // Reloads the first-level categories, shows their first page and selects the first
            // one. Its children are copied into _MProTypeNameList, and the second-level row
            // collapses to height 0 when there are none; SetFirstProList then fills the product
            // grid.
            _MProGeneralitiesTypeNameList.Clear();
            _MProGeneralitiesTypeNameList.AddRange(ShopConfigUtils.Get().GetProGeneralitiesList());
            if (_MProGeneralitiesTypeNameList.Count > widthCount)
            {
                lbProductGeneralities.ItemsSource =
                    _MProGeneralitiesTypeNameList.GetRange(0, widthCount);
            }
            else
            {
                lbProductGeneralities.ItemsSource = _MProGeneralitiesTypeNameList;
            }

            lbProductGeneralities.Items.Refresh();
            _MProTypeNameList.Clear();
            if (_MProGeneralitiesTypeNameList != null && _MProGeneralitiesTypeNameList.Count > 0)
            {
                _MProTypeNameList.AddRange(_MProGeneralitiesTypeNameList[0].child);
                lbProductGeneralities.SelectedIndex = 0;
            }

            if (_MProTypeNameList.Count == 0) lbProductListName.Height = 0;
            lbProductListName.ItemsSource = _MProTypeNameList;


            if (_MProTypeNameList != null && _MProTypeNameList.Count > 0)
            {
                mCateCount = _MProTypeNameList.Count;
                lbProductListName.SelectedIndex = 0;
            }


            // 加载第一次商品信息
            SetFirstProList();
        }

        /// <summary>
        ///     设置店铺全部商品的
        /// </summary>
        private void SetFirstProList()
        {
            // With no categories in the product pool there is nothing to show, and the grid and
            // mCateId keep their earlier state.
            if (IsProductMapNull())
            {
                return;
            }

            if (!(_MProGeneralitiesTypeNameList != null && _MProGeneralitiesTypeNameList.Count > 0)) return;
            ProGeneralities proGeneralities = _MProGeneralitiesTypeNameList[0];
            // When the pool returns a list for the first-level id itself, a tab with that id and
            // name is put first so products filed directly under the parent can be reached.
            if (GetProListByCateId(proGeneralities.id) != null)
            {
                _MProTypeNameList.Insert(0,
                    new Cate()
                    {
                        category_name = proGeneralities.category_name, id = proGeneralities.id
                    });
            }


            // Iterates a copy because removing items from the list being enumerated would throw.
            // Tabs whose lookup gives null are dropped, except the id "-9999".
            System.Collections.Generic.List<Cate> removeMProTypeNameLists =
                new System.Collections.Generic.List<Cate>(_MProTypeNameList);

            foreach (var typeName in removeMProTypeNameLists.Where(typeName =>
                !typeName.id.Equals("-9999") && GetProListByCateId(typeName.id) == null))
            {
                _MProTypeNameList.Remove(typeName);
            }

            // Shows the first remaining tab's products and makes it the current category; when no
            // tab remains, mCateId and the grid are not touched.
            if (_MProTypeNameList.Count > 0)
            {
                lbProductListName.Items.Refresh();
                lbProductListName.SelectedIndex = 0;
                SetProFirstPaging(GetProListByCateId(_MProTypeNameList[0].id));
                mCateId = _MProTypeNameList[0]?.id;
                lbProductListName.Items.Refresh();
            }

            removeMProTypeNameLists.Clear();
        }

        /// <summary>
        ///     判断商品列表是否为空
        /// </summary>
        /// <returns></returns>
        private bool IsProductMapNull()
        {
            // True when the pool holds no category entries at all.
            return ProPool.Get().MapCatePro.Count == 0;
        }

        /// <summary>
        ///     按大分类获得小分类下的商品列表
        /// </summary>
        /// <param name="cateId"></param>
        /// <returns></returns>
        private System.Collections.Generic.List<Product> GetProListByCateId(string cateId)
        {
            // An empty id gives an empty list instead of a pool lookup; callers that test for null
            // treat that empty list as a real result.
            if (cateId.IsEmpty()) return new System.Collections.Generic.List<Product>();

            return ProPool.Get().GetLooseProListByCateId(cateId);
        }

        /// <summary>
        ///     点击第一级分类下的商品分类
        /// </summary>
        /// <param name="proGeneralities"></param>
        private void OnClickProGeneralitiesTypeName(ProGeneralities proGeneralities)
        {
            // Shares the child list rather than copying it, so the parent tab inserted below and
            // the removals stay in proGeneralities.child across later clicks.
            _MProTypeNameList = proGeneralities.child;
            mCateCount = _MProTypeNameList.Count;
            // 查询第二集分类有没有数据
            if (GetProListByCateId(proGeneralities.id) != null)
            {
                //判断是否重复故此不添加
                bool isRepeated = true;
                // isRepeated stays true only when no child already carries the parent's id;
                // because the insert lands in the shared child list, a second click on the same
                // parent finds it and does not add it twice.
                foreach (var item in _MProTypeNameList.Where(cate => cate.id.Equals(proGeneralities.id)))
                {
                    isRepeated = false;
                }

                if (isRepeated)
                {
                    _MProTypeNameList.Insert(0,
                        new Cate()
                        {
                            category_name = proGeneralities.category_name, id = proGeneralities.id
                        });
                }
            }


            System.Collections.Generic.List<Cate> removeMTNLists =
                new System.Collections.Generic.List<Cate>(_MProTypeNameList);

            // Same pruning as at startup, but the ids "-9998" and "-9999" are both kept.
            foreach (var typeName in removeMTNLists.Where(typeName =>
                !typeName.id.EqualsAnyOne("-9999", "-9998") && GetProListByCateId(typeName.id) == null))
            {
                _MProTypeNameList.Remove(typeName);
            }

            // The first child id left after empty categories are removed is shown if there is
            // one, else the parent's own id.
            var flag =
                proGeneralities.child.Count > 0
                    ? proGeneralities.child[0]?.id
                    : proGeneralities?.id;

            // Picking a new parent always starts on the first product page and first second-level
            // page; ItemsSource gets the whole tab list, not a widthCount slice.
            nowPage = 0;
            nowSecondClassPage = 1;
            if (_MProTypeNameList.Count > 0)
            {
                // A height of 50 shows the second-level row and 0 hides it when no tab survived.
                lbProductListName.Height = 50;
                lbProductListName.ItemsSource = _MProTypeNameList;
                lbProductListName.SelectedIndex = 0;
            }
            else
            {
                lbProductListName.Height = 0;
            }

            // The chosen id becomes the category for paging and search; a null or empty flag is
            // stored as "" and its lookup gives an empty grid.
            mCateId = (flag.IsEmpty() ? "" : flag);
            SetProFirstPaging(GetProListByCateId(flag));
        }


        /// <summary>
        ///     点击小分类下的商品分类
        /// </summary>
        /// <param name="cate"></param>
        private void OnClickProTypeName(Cate cate)
        {
            // Switching second-level tab resets the product page and shows that tab's first page.
            nowPage = 0;
            string mCateIdCopy = (cate.id.IsEmpty() ? "" : cate.id);
            mCateId = mCateIdCopy;
            SetProFirstPaging(GetProListByCateId(cate.id));
        }

        /// <summary>
        /// The list is created and bound once; later calls clear and refill the same instance and
        /// call Refresh, because a plain List raises no change notifications for the ListBox.
        /// </summary>
        private void ReplaceProductList(System.Collections.Generic.List<Product> getProListByCateId)
        {
            if (getProListByCateId == null) getProListByCateId = new System.Collections.Generic.List<Product>();
            if (mListProduct == null)
            {
                mListProduct = new System.Collections.Generic.List<Product>();
                lbProductList.ItemsSource = mListProduct;
            }

            mListProduct.Clear();
            mListProduct.AddRange(getProListByCateId);
            lbProductList.Items.Refresh();
        }

        private System.Collections.Generic.List<Product> mListProduct = null;

        /// <summary>
        /// Shows the first page. With page size P, more than P products put P - 1 on the page and
        /// the next button in the last cell; otherwise all are shown and both buttons are hidden.
        /// Example: 5 x 5 and 40 products show 24 items with the button in cell 25.
        /// </summary>
        private void SetProFirstPaging(System.Collections.Generic.List<Product> products)
        {
            if (products == null) products = new System.Collections.Generic.List<Product>();
            var product_number = products.Count;
            int pageProductNumber = HNumber * WNumber;
            //一页能容纳的数量加一
            System.Collections.Generic.List<Product> pageListProduct =
                product_number > pageProductNumber ? products.GetRange(0, pageProductNumber - 1) : products;

            if (product_number > pageProductNumber)
            {
                ggNextPageInfo.Visibility = Visibility.Visible;
                ggLastPageInfo.Visibility = Visibility.Collapsed;
                // The margin puts the button at column WNumber - 1, row HNumber - 1, the
                // bottom-right cell of the grid.
                ggNextPageInfo.Margin =
                    new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }
            else
            {
                ggNextPageInfo.Visibility = Visibility.Collapsed;
                ggLastPageInfo.Visibility = Visibility.Collapsed;
            }

            ReplaceProductList(pageListProduct);
            nowPage = 0;
        }


        /// <summary>
        ///     商品一级分类上一页
        /// </summary>
        private void NextFirstClassPage()
        {
            // Moves the first-level row back one page; every earlier page is a full slice, so
            // widthCount items from (page - 1) * widthCount always exist.
            if (nowFirstClassPage <= 1) return;
            nowFirstClassPage--;
            lbProductGeneralities.ItemsSource =
                _MProGeneralitiesTypeNameList.GetRange((nowFirstClassPage - 1) * widthCount, widthCount);
        }

        /// <summary>
        ///     商品一级分类下一页
        /// </summary>
        private void LastFirstClassPage()
        {
            // Moves the first-level row forward; the last page takes the remainder. Example: 14
            // tabs with widthCount 6 give 3 pages, and page 3 starts at 12 with 2 tabs.
            if (_MProGeneralitiesTypeNameList.Count <= widthCount) return;
            var totalPage = (int)Math.Ceiling(_MProGeneralitiesTypeNameList.Count / Convert.ToDouble(widthCount));
            if (totalPage == nowFirstClassPage) return;
            nowFirstClassPage++;
            var startIndex = (nowFirstClassPage - 1) * widthCount;
            lbProductGeneralities.ItemsSource = totalPage == nowFirstClassPage
                ? _MProGeneralitiesTypeNameList.GetRange(startIndex, _MProGeneralitiesTypeNameList.Count - startIndex)
                : _MProGeneralitiesTypeNameList.GetRange(startIndex, widthCount);
        }

        /// <summary>
        ///     商品二级分类上一页
        /// </summary>
        private void NextSecondClassPage()
        {
            // Back one page of second-level tabs, using the same widthCount slices as the
            // first-level row.
            if (nowSecondClassPage <= 1) return;
            nowSecondClassPage--;
            lbProductListName.ItemsSource =
                _MProTypeNameList.GetRange((nowSecondClassPage - 1) * widthCount, widthCount);
        }

        /// <summary>
        ///     商品二级分类下一页
        /// </summary>
        private void LastSecondClassPage()
        {
            // Forward one page of second-level tabs, with the remainder on the last page as in
            // LastFirstClassPage.
            if (_MProTypeNameList.Count <= widthCount) return;
            var totalPage = (int)Math.Ceiling(_MProTypeNameList.Count / Convert.ToDouble(widthCount));
            if (totalPage == nowSecondClassPage) return;
            nowSecondClassPage++;
            var startIndex = (nowSecondClassPage - 1) * widthCount;
            lbProductListName.ItemsSource = totalPage == nowSecondClassPage
                ? _MProTypeNameList.GetRange(startIndex, _MProTypeNameList.Count - startIndex)
                : _MProTypeNameList.GetRange(startIndex, widthCount);
        }

        /// <summary>
        ///     商品阅读区进行下一页
        /// </summary>
        private void NextPage()
        {
            // nowPage is raised before the bound check, so a press on the last page leaves it one
            // too high; LastPage clamps it back. Example: 40 products, P = 25, gives 2 pages, and
            // page 1 is shown.
            var proList = GetProListByCateId(mCateId);
            nowPage++;
            if ((nowPage + 1) > GetInAllPage(proList)) return;
            SetProNextPaging(proList, nowPage);
        }

        /// <summary>
        ///     商品阅读区就进行下一页
        /// </summary>
        /// <param name="products"></param>
        /// <param name="pageInfo"></param>
        private void SetProNextPaging(System.Collections.Generic.List<Product> products, int pageInfo = 0)
        {
            // Pages after the first hold P - 2 products because the back and next buttons take two
            // cells; page k starts at (P - 1) + (P - 2) * (k - 1). Example: P = 25 gives starts
            // 24, 47, 70.
            if (products == null) products = new System.Collections.Generic.List<Product>();
            if ((pageInfo + 1) > GetInAllPage(products)) return;
            int page_number = GetInAllPage(products);
            System.Collections.Generic.List<Product> pageListProduct;
            int pageProductNumber = WNumber * HNumber;
            if ((pageInfo + 1) == page_number)
            {
                // The last page shows everything from its start with only the back button, in the
                // bottom-right cell. Example: 60 products, P = 25, page 2 starts at 47 and shows
                // 13.
                var startIndex = pageProductNumber - 1 + (pageProductNumber - 2) * (pageInfo - 1);
                pageListProduct = products.GetRange(startIndex, products.Count - startIndex);
                ggLastPageInfo.Visibility = Visibility.Visible;
                ggNextPageInfo.Visibility = Visibility.Collapsed;
                ggLastPageInfo.Margin =
                    new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }
            else
            {
                // A middle page shows P - 2 items, with back in the second-last cell and next in
                // the last cell of the bottom row.
                pageListProduct =
                    products.GetRange(pageProductNumber - 1 + (pageProductNumber - 2) * (pageInfo - 1),
                        pageProductNumber - 2);
                ggLastPageInfo.Visibility = Visibility.Visible;
                ggNextPageInfo.Visibility = Visibility.Visible;
                ggLastPageInfo.Margin =
                    new Thickness(3 + (WNumber - 2) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
                ggNextPageInfo.Margin =
                    new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }

            ReplaceProductList(pageListProduct);
        }


        /// <summary>
        ///     获取总页数
        /// </summary>
        /// <param name="products"></param>
        /// <returns></returns>
        private int GetInAllPage(System.Collections.ICollection products)
        {
            // Page count for the first-page P - 1 and later-page P - 2 layout; it is never below
            // 2.
            var productNumber = products.Count;
            int pageProductNumber = HNumber * WNumber;
            int page_number = 0;
            // Up to 2P - 2 products fit on two pages. Beyond that, integer division adds pages: P
            // = 25 and 60 products give (60 - 26) / 23 + 2 = 3.
            if (productNumber <= pageProductNumber * 2 - 2)
            {
                page_number = 2;
            }
            else
            {
                page_number = (productNumber - pageProductNumber - 1) / (pageProductNumber - 2) + 2;
            }

            return page_number;
        }

        /// <summary>
        ///     获取总页数
        /// </summary>
        /// <param name="products"></param>
        /// <returns></returns>
        private int GetPresetModelInAllPage(System.Collections.ICollection products)
        {
            // Same scheme, but with one extra row in the page size. Because % binds before -, plus
            // is the remainder minus 2, and one page is subtracted when that is zero. Example: P =
            // 30 and 90 products give 59 % 30 - 2 = 27, so 59 / 28 + 2 = 4.
            var productNumber = products.Count;
            int pageProductNumber = (HNumber + 1) * WNumber;
            int page_number = 0;
            if (productNumber <= pageProductNumber * 2 - 2)
            {
                page_number = 2;
            }
            else
            {
                var plus = (productNumber - pageProductNumber - 1) % pageProductNumber - 2;
                if (plus != 0)
                {
                    page_number = (productNumber - pageProductNumber - 1) / (pageProductNumber - 2) + 2;
                }
                else
                {
                    page_number = (productNumber - pageProductNumber - 1) / (pageProductNumber - 2) + 1;
                }
            }

            return page_number;
        }

        /// <summary>
        /// Page 0 has no previous page. After stepping back, nowPage is clamped to the last page,
        /// which undoes the overshoot NextPage can leave. Example: nowPage 3 with 2 pages becomes
        /// 2, then 1.
        /// </summary>
        private void LastPage()
        {
            if (nowPage <= 0) return;
            var proList = GetProListByCateId(mCateId);
            nowPage--;
            if ((nowPage + 1) > GetInAllPage(proList)) nowPage = GetInAllPage(proList) - 1;
            SetProLastPaging(proList, nowPage);
        }

        /// <summary>
        /// Rebuilds the page reached by going back: page 0 uses the first-page layout with only the
        /// next button, and any other page uses the middle-page layout with both buttons.
        /// </summary>
        private void SetProLastPaging(System.Collections.Generic.List<Product> products, int pageInfo = 0)
        {
            if (products == null) products = new System.Collections.Generic.List<Product>();
            if ((pageInfo + 1) > GetInAllPage(products)) return;
            System.Collections.Generic.List<Product> pageListProduct;
            int pageProductNumber = WNumber * HNumber;
            if (pageInfo < 1)
            {
                pageListProduct = products.GetRange(0, pageProductNumber - 1);
                ggLastPageInfo.Visibility = Visibility.Collapsed;
                ggNextPageInfo.Visibility = Visibility.Visible;
                ggNextPageInfo.Margin =
                    new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }
            else
            {
                pageListProduct =
                    products.GetRange(pageProductNumber - 1 + (pageProductNumber - 2) * (pageInfo - 1),
                        pageProductNumber - 2);
                ggLastPageInfo.Visibility = Visibility.Visible;
                ggNextPageInfo.Visibility = Visibility.Visible;
                ggLastPageInfo.Margin =
                    new Thickness(3 + (WNumber - 2) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
                ggNextPageInfo.Margin =
                    new Thickness(3 + (WNumber - 1) * productWidth, 8 + (HNumber - 1) * productHeight, 0, 0);
            }

            ReplaceProductList(pageListProduct);
        }

        /// <summary>
        /// Empty text is ignored, so clearing the box keeps the current grid. The lookup runs on
        /// the UI thread through the covered task keyed "mnemonicCodeSearch".
        /// </summary>
        private void SearchTextChange(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var input = crlSearch.Text;
            if (input.IsEmpty()) return;
            // 400 ms 内的同个任务 无效，只执行最后一次
            TaskManager.CoverTask(() =>
            {
                RunOnUiThread(() =>
                {
                    // Matches in the current category come first: products whose cn_py contains
                    // the input, compared case-sensitively by string.Contains.
                    System.Collections.Generic.List<Product> pros = GetNewProductList();
                    System.Collections.Generic.List<Product> newProList = new System.Collections.Generic.List<Product>();
                    if (pros != null && pros.Count > 0)
                    {
                        if (input.Length > 0)
                        {
                            newProList = (from pro in pros
                                    let proMnemonic = pro.cn_py
                                    select new
                                    {
                                        pro, proMnemonic
                                    }
                                    into a
                                    where a.proMnemonic.NotEmpty() && a.proMnemonic.Contains(input)
                                    select a.pro)
                                .ToList();
                        }
                    }

                    // Builds ",id1,id2," so the membership test below searches for ",id," and id 3
                    // does not match inside ",34,".
                    string ex = newProList.Aggregate(",",
                        (current, pro) => current + pro.proid + ",");
                    System.Collections.Generic.List<Product> list =
                        ProPool.Get().LooseProMap.Values.ToList();
                    // Adds copies of pool products not already listed whose cn_py or bar_code
                    // contains the input, so codes from any category are found.
                    newProList.AddRange((from product in list
                        where !ex.Contains("," + product.proid + ",") && ((product.cn_py.NotEmpty() && product.cn_py.Contains(input)) || (product.bar_code.NotEmpty() && product.bar_code.Contains(input)))
                        select product.Copy()));
                    System.Collections.Generic.List<Product> sortProduct =
                        SetProSequence(newProList, input);
                    // When nothing matches, the grid keeps its previous contents rather than going
                    // blank.
                    if (sortProduct == null || sortProduct.Count <= 0) return;
                    SetProFirstPaging(sortProduct);
                });
            }, 400, "mnemonicCodeSearch");
        }


        //设置匹配度 并不是匹配成功就行 需要根据匹配度重新排序
        private System.Collections.Generic.List<Product> SetProSequence(System.Collections.Generic.List<Product> list, string include)
        {
            // Returns null for an empty list or empty input; otherwise it orders a copy with
            // HeapSortWay.Sort against the input and keeps at most one page, WNumber * HNumber
            // items. SetProFirstPaging then sees no more than P items and shows no page buttons.
            if (!(list != null && list.Count > 0)) return null;

            if (!(include.Length > 0)) return null;

            System.Collections.Generic.List<Product> newList = new System.Collections.Generic.List<Product>(list);
            if (!(newList != null && newList.Count > 0)) return newList;

            newList = new System.Collections.Generic.List<Product>(HeapSortWay.Sort(newList, include));

            if (newList.Count > WNumber * HNumber) newList = new System.Collections.Generic.List<Product>(newList.GetRange(0, WNumber * HNumber));
            return newList;
        }


        /// <summary>
        /// 获取新商品列表
        /// </summary>
        /// <returns></returns>
        private System.Collections.Generic.List<Product> GetNewProductList()
        {
            // An empty current category gives an empty base list, so search then relies only on
            // the pool-wide pass.
            return mCateId.IsEmpty()
                ? new System.Collections.Generic.List<Product>()
                : GetProListByCateId(mCateId);
        }

        /// <summary>
        /// 注册热键事件
        /// </summary>
        private void RegisterHetKeyEvent()
        {
            // Escape closes the window, Backspace deletes from the search box and Return runs
            // OnEnter; REPLACE overwrites any earlier binding of the same key.
            Map<System.Windows.Input.Key, Action> map = new Map<System.Windows.Input.Key, Action>();
            map.Put(System.Windows.Input.Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(System.Windows.Input.Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
            map.Put(System.Windows.Input.Key.Return, () => OnEnter(), KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        /// <summary>
        /// 回车
        /// </summary>
        private void OnEnter()
        {
            // The search box wins over mProCode. The lookup is always exact (scanGun true), and
            // both sources are emptied afterwards so the next code starts fresh.
            string input = crlSearch.Text;
            if (input.IsEmpty()) input = mProCode;
            FindProByCode(input, true);
            crlSearch.Clear();
            mProCode = "";
        }

        private void RefreshUi()
        {
            // With no product, every field goes back to its default, including a print count of 1.
            // Picking a product fills name, unit, price and unit label, but keeps quantity, shelf
            // life and print count, so a weight already on the scale stays.
            if (mProduct == null)
            {
                tbProName.Text = "未选择";
                tbProUnit.Text = "Kg";
                tbProUnitInfo.Text = "元/Kg";
                tbProTotailPrice.Text = "0.00 元";
                tbPrintNum.Text = "1";
                tbProNum.Clear();
                tbProPrice.Clear();
                tbProQgp.Clear();
            }
            else
            {
                tbProName.Text = mProduct.name;
                tbProUnit.Text = mProduct.unit_name;
                tbProPrice.Text = mProduct.price;
                tbProUnitInfo.Text = "元/" + (mProduct.unit_name);
            }

            // Recomputed here as well because the TextChanged handlers do not fire when the texts
            // are unchanged.
            tbProTotailPrice.Text = (tbProPrice.Text.Trim(2) * tbProNum.Text.Trim(3)).Format() + " 元";
        }

        /// <summary>
        /// Removes the last character; empty text matches neither case and is left alone.
        /// </summary>
        private void BackSpace()
        {
            string input = crlSearch.Text;
            int length = input.Length;
            switch (length)
            {
                case 1:
                    crlSearch.Clear();
                    break;
                case > 1:
                    crlSearch.Text = input.Substring(0, length - 1);
                    break;
            }
        }


        /// <summary>
        ///     按条码查询商品
        /// </summary>
        /// <param name="code">条码</param>
        /// <param name="scanGun">是否扫描产生</param>
        /// <returns></returns>
        private void FindProByCode(string code, bool scanGun)
        {
            // Null or empty codes are dropped. The flag chooses the path: true does an exact pool
            // lookup answered by AccurateQueryPro, false does a keyword search answered by
            // DimQueryPro.
            if (string.IsNullOrEmpty(code))
                return;
            if (scanGun)
            {
                ProPool.Get().FindProByCode(code, result => AccurateQueryPro(result, code));
            }
            else
            {
                ProPool.Get().SearchProByKeyword(code, result => DimQueryPro(result, code));
            }
        }


        /// <summary>
        ///  精确查询商品
        /// </summary>
        /// <param name="res"></param>
        /// <param name="no"></param>
        private void AccurateQueryPro(TaskResult<FindProTaskResult> res, string no)
        {
            // Exactly one hit selects it if its type is "散称" and warns otherwise. Zero or several
            // hits go to DropDownPro, which lists them or reports not found.
            if (res.IsSucceed)
            {
                System.Collections.Generic.List<Product> pros = res.Data.ProList;
                if (pros.Count == 1)
                {
                    if (pros[0].type.Equals("散称"))
                    {
                        mProduct = pros[0];
                        RefreshUi();
                    }
                    else
                    {
                        ToastWaring("当前只能添加散称商品");
                    }
                }
                else
                {
                    DropDownPro(res, no);
                }
            }
            else
            {
                // A failed lookup queues a spoken message and shows the code that was tried.
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"));
                HintDialog("未找到商品，请检查条码是否正确：" + no);
            }
        }

        /// <summary>
        ///  模糊查询商品
        /// </summary>
        /// <param name="res"></param>
        /// <param name="no"></param>
        private void DimQueryPro(TaskResult<FindProTaskResult> res, string no)
        {
            // Handles keyword results exactly like AccurateQueryPro handles exact ones.
            if (res.IsSucceed)
            {
                System.Collections.Generic.List<Product> pros = res.Data.ProList;
                if (pros.Count == 1)
                {
                    if (pros[0].type.Equals("散称"))
                    {
                        mProduct = pros[0];
                        RefreshUi();
                    }
                    else
                    {
                        ToastWaring("当前只能添加散称商品");
                    }
                }
                else
                {
                    DropDownPro(res, no);
                }
            }
            else
            {
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"));
                HintDialog("未找到商品，请检查条码是否正确：" + no);
            }
        }


        /// <summary>
        ///     下拉搜索商品
        /// </summary>
        /// <param name="res"></param>
        /// <param name="code"></param>
        private void DropDownPro(TaskResult<FindProTaskResult> res, string code)
        {
            // Several hits are cut to one page and shown in the grid without page buttons; none
            // gives the same voice and dialog message as a failed lookup.
            System.Collections.Generic.List<Product> pros = res.Data.ProList;
            if (pros.Count > 0)
            {
                if (pros.Count > HNumber * WNumber) pros = pros.GetRange(0, HNumber * WNumber);
                SetProFirstPaging(pros);
            }
            else
            {
                TaskManager.Get().Add2Stack(new VoiceBroadcastTask("未找到该商品"));
                HintDialog("未找到商品，请检查条码是否正确：" + code);
            }
        }

        /// <summary>
        /// Keeps the caret at the end after appending so backspace and further input act on the
        /// tail.
        /// </summary>
        private void Append(string input)
        {
            crlSearch.AppendText(input);
            crlSearch.ScrollToEnd();
            crlSearch.SelectionStart = crlSearch.Text.Length;
        }


        #region <软键盘设置>

        /// <summary>
        /// While this window is active, Growl notifications go to its GrowlPanel; the isClosed
        /// check avoids claiming the panel for a window that is already closed.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            if (isClosed) return;
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        /// <summary>
        /// Releases the panel so other windows can show notifications.
        /// </summary>
        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }

        #endregion

        #region <直接添加商品事件>

        /// <summary>
        /// Maps the clicked element to its ListBoxItem; clicks outside an item give null and are
        /// ignored.
        /// </summary>
        private void RegisterDirectAddPro(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Windows.Controls.ListBoxItem item = System.Windows.Controls.ItemsControl.ContainerFromElement(lbProductList,
                e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;
            if (item == null) return;
            item.IsSelected = true;
            if (item.DataContext is Product pro)
            {
                // A touch tap also raises a mouse event afterwards; the touch handler already
                // chose the product and set touchUsed, so this one event is skipped and the flag
                // cleared.
                if (touchUsed)
                {
                    touchUsed = false;
                    e.Handled = true;
                }
                else
                {
                    if (pro.type.Equals("散称"))
                    {
                        mProduct = pro;
                        RefreshUi();
                    }
                    else
                    {
                        ToastWaring("当前只能添加散称商品");
                    }
                }
            }

            e.Handled = true;
        }

        private bool isFirstInputTime = true;
        /// <summary>
        /// Set by the touch handler and cleared by the next mouse handler, so one tap selects the
        /// product once.
        /// </summary>
        private bool touchUsed = false;

        private void RegisterDirectAddPro(object sender, System.Windows.Input.TouchEventArgs e)
        {
            System.Windows.Controls.ListBoxItem item = System.Windows.Controls.ItemsControl.ContainerFromElement(lbProductList,
                e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;
            if (item == null) return;

            // Marks the tap so the mouse event that follows it does no work.
            item.IsSelected = touchUsed = true;

            if (item.DataContext is Product pro)
            {
                if (pro.type.Equals("散称"))
                {
                    mProduct = pro;
                    RefreshUi();
                }
                else
                {
                    ToastWaring("当前只能添加散称商品");
                }
            }

            e.Handled = true;
        }

        /// <summary>
        /// Gives HotKeyManager the first chance at keys no earlier handler took.
        /// </summary>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            if (!e.Handled)
                HotKeyManager.Get().Handle(TouchScreenMainShotCut.Get(), e);
            base.OnPreviewKeyDown(e);
        }

        #endregion


        /// <summary>
        /// Both forward to the scale manager; the ?. means nothing happens when no manager is
        /// returned.
        /// </summary>
        private void Zero()
        {
            ScaleManager.Get()?.Zero();
        }

        private void RemoveThePeel()
        {
            ScaleManager.Get()?.RemoveThePeel();
        }

        /// <summary>
        /// Latest raw weight from the scale, divided by 1000 for display in KG; tbProNum's click
        /// handler reads it to decide whether manual entry is allowed.
        /// </summary>
        private float mWeight { get; set; }

        /// <summary>
        /// True after OnKeep and false after OnFloating.
        /// </summary>
        private bool isStable { get; set; }

        /// <summary>
        /// Scale callbacks are marshalled onto the UI thread and ignored while the window is
        /// inactive. Example: a weight of 1250 shows 1.25 KG.
        /// </summary>
        public void OnGet(float weight)
        {
            RunOnUiThread(() =>
            {
                // 收到数据，通常是称重中。
                if (!IsActive) return;
                mWeight = weight; //不管怎么样，有重量，那么应该显示这个重量。
                tbWeighNumber.Text = (weight / 1000.0f).Format3() + " KG";
                //单位是kg 就改成重量
                if (mProduct == null)
                {
                    // With no product, the quantity is the weight in KG.
                    tbProNum.Text = (weight / 1000.0f).Format3();
                }
                else
                {
                    // For weight units the reading is converted to the product's unit; other units
                    // keep a hand-typed quantity.
                    if (mProduct.unit_name.isUnitOfWeight())
                        tbProNum.Text = ((double)ProductUtils
                            .getWeightByUnit(mWeight, mProduct.unit_name)).Trim(3).Format3();
                }
            });
        }

        /// <summary>
        /// A stable reading turns the weight background and text green.
        /// </summary>
        public void OnKeep(float weight)
        {
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                isStable = true;
                gWeighBackgroud.Background = new System.Windows.Media.SolidColorBrush
                {
                    Color = System.Windows.Media.Color.FromRgb(76, 150, 115)
                };
                tbWeighNumber.Foreground = new System.Windows.Media.SolidColorBrush
                {
                    Color = System.Windows.Media.Color.FromRgb(76, 150, 115)
                };
            });
        }

        /// <summary>
        /// A moving reading shows grey with black text.
        /// </summary>
        public void OnFloating()
        {
            RunOnUiThread(() =>
            {
                if (!IsActive) return;
                isStable = false;
                gWeighBackgroud.Background = System.Windows.Media.Brushes.Gray;
                tbWeighNumber.Foreground = new System.Windows.Media.SolidColorBrush
                {
                    Color = System.Windows.Media.Color.FromRgb(0, 0, 0),
                };
            });
        }

        /// <summary>
        /// First- and second-level tab pages count from 1; the product page nowPage counts from 0.
        /// </summary>
        private int nowFirstClassPage = 1;
        private int nowSecondClassPage = 1;
        private int nowPage = 0;


        /// <summary>
        ///     商品一级分类
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDownGeneralities(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Selects the tab under the pointer by hand because the preview event is handled here
            // before the ListBox sees it.
            System.Windows.Controls.ListBoxItem item = System.Windows.Controls.ItemsControl.ContainerFromElement(lbProductGeneralities,
                e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;
            if (item == null) return;
            item.IsSelected = true;
            if (item.DataContext is ProGeneralities proGeneralities)
                OnClickProGeneralitiesTypeName(proGeneralities);
            e.Handled = true;
        }

        /// <summary>
        ///     商品二级分类
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDownListName(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Same as the first-level handler, but shows the chosen second-level category's
            // products.
            System.Windows.Controls.ListBoxItem item = System.Windows.Controls.ItemsControl.ContainerFromElement(lbProductListName,
                e.OriginalSource as DependencyObject) as System.Windows.Controls.ListBoxItem;
            if (item == null) return;
            item.IsSelected = true;
            if (item.DataContext is Cate cate) OnClickProTypeName(cate);
            e.Handled = true;
        }


        /// <summary>
        /// These methods are the KeyboardEventListener callbacks and all edit the search box.
        /// </summary>
        public void OnClickNum(string num)
        {
            crlSearch.AppendText(num);
        }

        public void OnClickDot()
        {
            crlSearch.AppendText(".");
        }

        public void OnClickBackspace()
        {
            BackSpace();
        }

        public void OnClickFunctionButton()
        {
            crlSearch.Clear();
        }

        /// <summary>
        /// Unlike OnEnter, this does not fall back to mProCode and does not clear it.
        /// </summary>
        public void OnClickConfirm()
        {
            string input = crlSearch.Text;
            if (string.IsNullOrEmpty(input))
                return;
            FindProByCode(input, true);
            crlSearch.Clear();
        }


        /// <summary>
        /// Needs a selected product and a configured USB label printer, then draws a label on a 40
        /// mm x 30 mm page.
        /// </summary>
        private void PrintPack()
        {
            if (mProduct == null)
            {
                ToastWaring("请先选择商品！");
                return;
            }


            //商品名称
            string productName = mProduct?.name;
            //店铺名称
            string shopName = ShopConfigUtils.Get().GetShop()?.name;
            Font font = new Font("宋体", 8);
            float leftDistance = 0;

            // Centres the text on a 157-unit width, allowing about 13.9 per character. Example: 6
            // characters give (157 - 83.4) / 2 = 36.8. Twelve or more characters, or a null name,
            // start at 0, since a comparison with null is false.
            if (shopName?.Length < 12)
            {
                leftDistance = (float)((157 - shopName?.Length * 13.9) ?? 0) / 2;
            }

            //产品名称
            float leftDistance1 = 0;
            if (productName?.Length < 12)
            {
                leftDistance1 = (float)((157 - productName?.Length * 13.9) ?? 0) / 2;
            }

            // Printing stops with a warning when no label printer name is configured.
            string printerName = GlobalSetting.Get().DeviceSetting.UsbPriceTagPrinterName;
            if (printerName.IsEmpty())
            {
                ToastWaring("请选择USB价签打印机");
                return;
            }


            // The label prints the texts as shown on screen, whether typed or from the scale.
            string proNum = tbProNum.Text;
            string proPrice = tbProPrice.Text;
            string proQgp = tbProQgp.Text;

            //商品条码
            //生成条形码图片

            var barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_128,
                Options = new EncodingOptions { Height = 30, Width = 90, PureBarcode = true }
            };
            var labelBarcode = mProduct.bar_code;
            // Codes shorter than 7 characters get the shop's configured prefix first.
            if (labelBarcode.Length < 7)
            {
                labelBarcode = ShopConfigUtils.Get().GetShopConfigList().scatter_barcode_rule_customize_prefix + labelBarcode;
            }

            // The total is worked out from the texts the same way as the on-screen total.
            string totailPrice = (proPrice.Trim(2) * proNum.Trim(3)).Format();
            // The total without its dot, left-padded to 5 digits: if Format gives "12.50", this
            // appends "01250".
            string n = totailPrice.Replace(".", "").PadLeft(5, '0');
            labelBarcode += n;
            // A check digit from GetEAN13CheckCode over the digits so far ends the code.
            string cs = EncryptUtils.GetEAN13CheckCode(labelBarcode);
            labelBarcode += cs;

            // PureBarcode leaves the digits out of the image, so the code is drawn as text below
            // it at y 74.
            var bitmap = barcodeWriter.Write(labelBarcode);
            // PaperSize takes hundredths of an inch: 157 x 118 is about 40 mm x 30 mm.
            PaperSize ps = new PaperSize("40mm * 30mm", 157, 118);
            PrintDocument pd =
                new PrintDocument
                {
                    PrinterSettings = { PrinterName = printerName },
                    DefaultPageSettings = { PaperSize = ps }
                };

            // SelectedDate starts at today from the XAML; a cleared picker gives an empty date.
            var mDate = DatePicker.SelectedDate?.SimpleFormat();

            //是否打印商品包装日期
            if (tbIsPrintDate.IsChecked == true)
            {
                // With the date checked, the date is added to the title and value rows and the
                // total column moves to x 94.
                pd.PrintPage += (sender, args) =>
                {
                    System.Drawing.Graphics graphics = args.Graphics;
                    //商品名称
                    graphics.DrawString(productName ?? "", font, Brushes.Black,
                        new PointF(leftDistance1, 3));
                    //净重、单价、包装日期标题
                    graphics.DrawString("净重(Kg) 单价/Kg 包装日期", font, Brushes.Black, new PointF(2, 16));

                    //商品数量，单价，日期
                    graphics.DrawString(proNum.Format3() + " " + proPrice.Format() + "  " + mDate, font,
                        Brushes.Black, new PointF(2, 29));

                    graphics.DrawImage(bitmap, 2, 42, 90, 30);
                    //商品总价，价格
                    graphics.DrawString("总价", new Font("宋体", 10), Brushes.Black, new PointF(94, 42));
                    graphics.DrawString("￥" + totailPrice, new Font("宋体", 9), Brushes.Black,
                        new PointF(94, 60));
                    graphics.DrawString(labelBarcode ?? "", font, Brushes.Black, new PointF(2, 74));
                    graphics.DrawString("保质期：" + proQgp + "天", font, Brushes.Black, new PointF(2, 86));

                    //店铺名称
                    graphics.DrawString(shopName ?? "", font, Brushes.Black,
                        new PointF(leftDistance, 98));

                    graphics.ResetTransform();
                };
            }
            else
            {
                // Without the date the total column sits at x 100; every other item is drawn at
                // the same place.
                pd.PrintPage += (sender, args) =>
                {
                    System.Drawing.Graphics graphics = args.Graphics;
                    //商品名称
                    graphics.DrawString(productName ?? "", font, Brushes.Black,
                        new PointF(leftDistance1, 3));

                    //净重、单价标题
                    graphics.DrawString("净重(Kg) 单价/Kg", font, Brushes.Black, new PointF(2, 16));

                    //商品数量，单价
                    graphics.DrawString(proNum.Format3() + " " + proPrice.Format(), font, Brushes.Black,
                        new PointF(2, 29));

                    graphics.DrawImage(bitmap, 2, 42, 90, 30);
                    //商品总价，价格
                    graphics.DrawString("总价", new Font("宋体", 10), Brushes.Black, new PointF(100, 42));
                    graphics.DrawString("￥" + totailPrice, new Font("宋体", 9), Brushes.Black,
                        new PointF(100, 60));
                    graphics.DrawString(labelBarcode ?? "", font, Brushes.Black, new PointF(2, 74));
                    graphics.DrawString("保质期：" + proQgp + "天", font, Brushes.Black, new PointF(2, 86));

                    //店铺名称
                    graphics.DrawString(shopName ?? "", font, Brushes.Black,
                        new PointF(leftDistance, 98));

                    graphics.ResetTransform();
                };
            }

            // Each Print call prints one page, since the handler never sets HasMorePages; the
            // count box is parsed again on each pass.
            for (int i = 0; i < tbPrintNum.Text.ParseInt(); i++)
            {
                //开始打印
                pd.Print();
            }

            // Clearing the product after printing means the next label needs a fresh pick, and
            // RefreshUi resets every field, including the print count, to 1.
            mProduct = null;
            //清空界面
            RefreshUi();
        }
    }
}
