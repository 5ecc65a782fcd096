/*
 * Lets the user pick one product unit, supplier or category from a server list, with the Type
 * string given at construction deciding which of the three it is. AfterInit posts the shop id to
 * the matching endpoint, keeps the full reply in UnitList, SupplierList or CateList, shows the
 * matching list box and selects its first row. Typing, whether in tbSearch or anywhere else in the
 * window via OnPreviewTextInput, re-filters that cached list in memory through QueryByKeyword.
 * Return hands the selected item to the callback set through the matching Set*Lisenter method and
 * closes, so that callback must be registered before the user confirms.
 */
using Ride.module.hotkey;
using Ride.module.product.model;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.result;
using Ride.util;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using FocusManager = System.Windows.Input.FocusManager;

namespace Ride.view.dialog
{
    /// <summary>
    /// 选择其他信息界面
    /// </summary>
    public partial class SelectInfoDialog : BaseDialog
    {
        /// <summary>
        /// Receives only the chosen unit's name, not the ProUnit object, which stays readable
        /// through the ProUnit field.
        /// </summary>
        public Action<string>? UnitAction;
        public Action<Cate>? CateAction;
        public Action<SupplierInfo>? SupplierAction;


        /// <summary>
        /// Compared against the same three literal strings in AfterInit, OnEnter and
        /// QueryByKeyword; any other value leaves every list hidden and makes Return and typing do
        /// nothing.
        /// </summary>
        public string Type;

        /// <summary>
        /// Holds the unfiltered server reply; QueryByKeyword filters from it and restores it when
        /// the keyword is cleared, so it must never be replaced by a filtered result.
        /// </summary>
        public List<Cate>? CateList = null;
        public Cate? ProCate = null;

        public List<SupplierInfo>? SupplierList = null;
        /// <summary>
        /// Set only when Return confirms a supplier; stays at its default until then.
        /// </summary>
        public SupplierInfo ProSupplier;

        public List<ProUnit>? UnitList = null;
        public ProUnit ProUnit;


        public SelectInfoDialog(string type, Window? owner = null) : base(owner)
        {
            Type = type;
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Empty lists until the request succeeds, so a keyword typed before the reply arrives
            // filters to an empty result instead of dereferencing null.
            UnitList = new List<ProUnit>();
            CateList = new List<Cate>();
            SupplierList = new List<SupplierInfo>();
            enableHotKeyFuse = false;
            var actionMap = new Map<Key, Action>();
            // REPLACE overwrites any existing binding for the key in this map, so each key ends up
            // mapped to exactly one action here.
            actionMap.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            actionMap.Put(Key.Return, OnEnter, KeyAlreadyExistAction.REPLACE);
            // Needed because focus usually sits in the list box after IsSelectIndex, where
            // Backspace would not edit tbSearch on its own.
            actionMap.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE); //退格键
            HotKeyManager.Get().Register(this, actionMap);
        }


        public override void InitView()
        {
            // Every text change filters again, including changes made in code by BackSpace and by
            // OnPreviewTextInput.
            tbSearch.TextChanged += (sender,args) =>
            {
                var text = tbSearch.Text;
                QueryByKeyword(text);
                args.Handled = true;
            };
            btEnter.Click += (sender, args) =>
            {
                OnEnter();
                args.Handled = true;
            };
            tbClose.OnClickDown((sender, args) =>
            {
                Close();
                args.Handled = true;
            });
            
            // The Type string doubles as the visible dialog title.
            tbTitle.Text = Type;
        }

        protected override void AfterInit()
        {
            // Every one of the three endpoints is queried with the current shop's id.
            var shopId = ShopConfigUtils.Get().GetShop().id;
            ParamsMap paramsMap = new ParamsMap().Put("shop_id", shopId);
            switch (Type)
            {
                case "单位":
                    tbSearch.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "请输入单位名称");
                    HttpRequester.Post(ApiClient.GET_PRODUCT_UNITLIST, paramsMap, (GetProUnitResult data) =>
                    {
                        // The reply can arrive after the user has closed the dialog; returning
                        // early keeps the callback from touching controls of a closed window.
                        if (isClosed) return;
                        if (data.IsSucceed())
                        {
                            lvProUnitList.Visibility = System.Windows.Visibility.Visible;
                            // Unit replies carry the list one level deeper (result.data) than
                            // supplier and category replies (result).
                            UnitList = data.result.data;
                            lvProUnitList.ItemsSource = UnitList;
                            // Selecting the first row at once lets the user confirm with Return
                            // without touching the mouse.
                            IsSelectIndex(lvProUnitList);
                        }
                        else
                        {
                            ToastWaring(data.getErrMsg());
                        }
                    }, msg =>
                    {
                        if (isClosed) return;
                        ToastWaring(msg);
                    });
                    break;
                case "供应商":
                    tbSearch.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "请输入供应商编号");
                    HttpRequester.Post(ApiClient.GET_ALL_SUPPLIER, paramsMap, (GetSupplierResult data) =>
                    {
                        if (isClosed) return;
                        if (data.IsSucceed())
                        {
                            lvProSupplierList.Visibility = System.Windows.Visibility.Visible;
                            SupplierList = data.result;
                            lvProSupplierList.ItemsSource = SupplierList;
                            IsSelectIndex(lvProSupplierList);
                        }
                        else
                        {
                            ToastWaring(data.getErrMsg());
                        }
                    }, msg =>
                    {
                        if (isClosed) return;
                        ToastWaring(msg);
                    });
                    break;
                case "分类":
                    tbSearch.SetValue(HandyControl.Controls.InfoElement.PlaceholderProperty, "请输入分类编号");
                    HttpRequester.Post(ApiClient.GET_ALL_CATE, paramsMap, (GetProCateResult data) =>
                    {
                        if (isClosed) return;
                        if (data.IsSucceed())
                        {
                            lvProClassList.Visibility = System.Windows.Visibility.Visible;
                            CateList = data.result;
                            lvProClassList.ItemsSource = CateList;
                            IsSelectIndex(lvProClassList);
                        }
                        else
                        {
                            ToastWaring(data.getErrMsg());
                        }
                    }, msg =>
                    {
                        if (isClosed) return;
                        ToastWaring(msg);
                    });
                    break;
            }
        }

        //进行回车操作
        private void OnEnter()
        {
            switch (Type)
            {
                case "单位":
                    object objectName;
                    // A null SelectedItem means the list is empty or nothing is highlighted, so
                    // the user is warned and the dialog stays open.
                    if ((objectName = lvProUnitList.SelectedItem) == null)
                    {
                        ToastWaring("请先选择单位");
                        return;
                    }

                    // Anything other than a ProUnit in the list returns silently without closing.
                    if (!(objectName is ProUnit proUnit)) return;
                    // The item is kept in the public field before the callback runs, so the
                    // callback and later readers see the same selection.
                    ProUnit = proUnit;
                    UnitAction.Invoke(ProUnit.name);
                    Close();
                    break;
                case "供应商":
                    object objectNo;
                    if ((objectNo = lvProSupplierList.SelectedItem) == null)
                    {
                        ToastWaring("请先选择供应商");
                        return;
                    }

                    if (!(objectNo is SupplierInfo supplier)) return;
                    ProSupplier = supplier;
                    SupplierAction.Invoke(ProSupplier);
                    Close();
                    break;
                case "分类":
                    object objectCate;
                    if ((objectCate = lvProClassList.SelectedItem) == null)
                    {
                        ToastWaring("请先选择分类");
                        return;
                    }

                    if (!(objectCate is Cate cate)) return;
                    ProCate = cate;
                    CateAction.Invoke(ProCate);
                    Close();
                    break;
            }
        }

        //退格
        private void BackSpace()
        {
            var tag = tbSearch.Text;
            int textLength = tag.Length;
            // Trims one character from the end and does nothing on empty text; the new Text fires
            // TextChanged, which re-filters the list.
            if (textLength > 0) tbSearch.Text = tag.Substring(0, textLength - 1);
        }

        private void QueryByKeyword(string keyword)
        {
            switch (Type)
            {
                case "单位":
                    // An empty keyword rebinds the full cached list and skips IsSelectIndex, so
                    // the current selection is not moved to the first row.
                    if (keyword.IsEmpty())
                    {
                        lvProUnitList.ItemsSource = UnitList;
                        return;
                    }

                    // Units match on a case-sensitive substring of their name; for example, a
                    // keyword of "箱" keeps every unit whose name contains that character.
                    List<ProUnit> listNo = UnitList.Where(p => p.name.Contains(keyword)).ToList();
                    lvProUnitList.ItemsSource = listNo;
                    IsSelectIndex(lvProUnitList);
                    break;
                case "供应商":
                    if (keyword.IsEmpty())
                    {
                        lvProSupplierList.ItemsSource = SupplierList;
                        return;
                    }

                    // Suppliers match on their no field, not their name; keyword "01" keeps "A010"
                    // and "0123" but not "A100".
                    var listNam = SupplierList.Where(p => p.no.Contains(keyword)).ToList();
                    lvProSupplierList.ItemsSource = listNam;
                    IsSelectIndex(lvProSupplierList);
                    break;
                case "分类":
                    if (keyword.IsEmpty())
                    {
                        lvProClassList.ItemsSource = CateList;
                        return;
                    }

                    // Categories match on their code field, again as a case-sensitive substring.
                    var listCate = CateList.Where(p => p.code.Contains(keyword)).ToList();
                    lvProClassList.ItemsSource = listCate;
                    IsSelectIndex(lvProClassList);
                    break;
            }
        }

        public void IsSelectIndex(ListBox listBox)
        {
            // With no matching items, focus and selection are left untouched, so Return then warns
            // that nothing is selected.
            if (listBox.HasItems)
            {
                // Moving focus into the list is what routes later typing through
                // OnPreviewTextInput into tbSearch.
                listBox.Focus();
                listBox.SelectedIndex = 0;
            }
        }

        public void SetUnitLisenter(Action<string> action)
        {
            this.UnitAction = action;
        }

        public void SetCateLisenter(Action<Cate> action)
        {
            this.CateAction = action;
        }

        public void SetSupplierLisenter(Action<SupplierInfo> action)
        {
            this.SupplierAction = action;
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            base.OnPreviewTextInput(e);
            // When tbSearch already has focus, its own input handling inserts the text, so
            // appending here would type every character twice.
            if (tbSearch.IsKeyboardFocusWithin) return;
            string originalCode = e.Text;
            // AppendText raises TextChanged, so a character typed while the list has focus both
            // extends the keyword and re-filters.
            tbSearch.AppendText(originalCode);
        }
    }
}
