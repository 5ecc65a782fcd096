/*
 * Lets the cashier create a product record from a barcode. The barcode, name, selling price,
 * purchase price and initial stock are filled by typing or with an on-screen keypad, and Enter or
 * the keypad confirm submits them. When the dialog opens with a non-empty code, that code is
 * looked up as a product template, and a match prefills the name and prices. OnEnter validates the
 * fields and posts them as a JSON string to the server. On success it fetches the new product by
 * barcode and puts it in ProPool before closing. mCurTextBox, set by the GotFocus handlers, is the
 * shared target for the keypad callbacks and for Up/Down navigation.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.module.hotkey;
using Ride.module.product;
using Ride.net;
using Ride.net.result;
using Ride.net.RestCsharp;
using Ride.util;
using Ride.view.control.keyboard;
using Ride.view.dialog;
using RestSharp;
using HandyControl.Controls;

namespace Ride.view.window
{
    /// <summary>
    /// QuickCreatProductDialog.xaml 的交互逻辑
    /// </summary>
    public partial class QuickCreatProductDialog : KeyboardEventListener
    { 
        /// <summary>
        /// Last edit box that gained focus; it stays null until one does, and the keypad and arrow
        /// handlers return early while it is null.
        /// </summary>
        private Control mCurTextBox;
        private GetQuickCreatProList mGetQuickCreatProList;

        private string mCode;

        /// <summary>
        /// Category picked in SelectProClass; while it is null, an empty category_id is sent.
        /// </summary>
        private Ride.module.product.model.Cate ProCate = null;

        public QuickCreatProductDialog(System.Windows.Window owner, string code = "") : base(owner)
        {
            mCode = code;
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Starts false; the key handlers of the price and stock boxes set it to true and
            // nothing here resets it, so once one of them gets a key it stays true for the life of
            // the dialog.
            enableHotKeyFuse = false;
            mGetQuickCreatProList = new GetQuickCreatProList();
            crlKeyboard.SetListener(this);
            crlKeyboard.SetFnText("清空");

            tbProBoard.Text = mCode;

            // Runs after the barcode box is filled, so a template match can overwrite the name and
            // prices.
            SelectProductByCode(mCode);

            // Escape closes, Enter submits, and Up and Down move focus along the field chain.
            var map = new Map<Key, Action>();
            map.Put(Key.Escape, Close, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Enter, OnEnter, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Up, OnUp, KeyAlreadyExistAction.REPLACE);
            map.Put(Key.Down, OnDown, KeyAlreadyExistAction.REPLACE);
            HotKeyManager.Get().Register(this, map);
        }

        public override void InitView()
        {
            //关闭悬浮窗
            ViewOnClick.OnClickDown(tbClose, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(gSelectClassify, (s, args) =>
            {
                SelectProClass();
                args.Handled = true;
            });



            tbProBoard.GotFocus += OnGetFocus;
            tbProName.GotFocus += OnGetFocus;
            tbProSellingPrice.GotFocus += OnGetFocus;
            // Only the two price boxes get the lost-focus check, which clears values above 10000.
            tbProSellingPrice.LostFocus += OnLostFocus;
            tbProPurchasePrice.LostFocus += OnLostFocus;
            tbProPurchasePrice.GotFocus += OnGetFocus;
            tbProRepertory.GotFocus += OnGetFocus;



            // The name box passes keys to the hotkey manager without changing enableHotKeyFuse.
            tbProName.PreviewKeyDown += EditTextOnPreviewKeyDown;
            tbProSellingPrice.PreviewKeyDown += (sender, args) =>
            {
                enableHotKeyFuse = true;
                EditTextOnPreviewKeyDown(sender, args);
            };

            tbProPurchasePrice.PreviewKeyDown += (sender, args) =>
            {
                enableHotKeyFuse = true;
                EditTextOnPreviewKeyDown(sender, args);
            };

            tbProRepertory.PreviewKeyDown += (sender, args) =>
            {
                enableHotKeyFuse = true;
                EditTextOnPreviewKeyDown(sender, args);
            };
        }

        public void OnEnter()
        {
            // Barcode, name and selling price are required; purchase price and stock are optional.
            if (tbProBoard.Text.IsEmpty() || tbProName.Text.IsEmpty()
                 || tbProSellingPrice.Text.IsEmpty())
            {
                ToastWaring("商品名称或售价不能为空");
                return;
            }

            // Example: "6901234" passes, while "69-01" and "12.5" are rejected.
            if (!Regex.IsMatch(tbProBoard.Text, @"^\d+$") || tbProBoard.Text.Contains("."))
            {
                ToastWaring("商品条码只能为数字");
                return;
            }

            if (tbProSellingPrice.Text.NotEmpty())
            {
                // The listed spellings of zero are accepted as they are; any other text is
                // rejected when the value from Trim(2) is zero or less, so "-1" fails while "0.00"
                // passes.
                if (!tbProSellingPrice.Text.EqualsAnyOne("0", "0.0", "0.00", "00.00", "00", "000", "0.000", "00.000", "0.") && tbProSellingPrice.Text.Trim(2) <= 0)
                {
                    ToastWaring("商品售价有误，请重新填写");
                    return;
                }
                // The 10000 cap is applied again here, because OnLostFocus only runs when a price
                // box loses focus.
                if (tbProSellingPrice.Text.Trim(2) > 10000f)
                {
                    ToastWaring("商品售价输入过大，请重新填写");
                    return;
                }
            }

            if (tbProPurchasePrice.Text.NotEmpty())
            {
                if (!tbProPurchasePrice.Text.EqualsAnyOne("0", "0.0", "0.00", "00.00", "00", "000", "0.000", "00.000", "0.") && tbProPurchasePrice.Text.Trim(2) <= 0)
                {
                    ToastWaring("进货价有误，请重新填写");
                    return;
                }

                if(tbProPurchasePrice.Text.Trim(2) > 10000f)
                {
                    ToastWaring("商品进价输入过大，请重新填写");
                    return;
                }
            }

            // Stock has no upper bound, only the zero-or-negative check.
            if (tbProRepertory.Text.NotEmpty())
            {
                if (!tbProRepertory.Text.EqualsAnyOne("0", "0.0", "0.00", "00.00", "00", "000", "0.000", "00.000", "0.") && tbProRepertory.Text.Trim(2) <= 0)
                {
                    ToastWaring("初始库存有误，请重新填写");
                    return;
                }
            }

            var barCode = tbProBoard.Text;
            var name = tbProName.Text;
            var categoryId = ProCate != null ? ProCate.id : "";
            var supplierId = "";
            var price = tbProSellingPrice.Text;
            var inventoryNum = tbProRepertory.Text;
            // Only the purchase price is normalized through DecimalUtils.Format; the price and
            // stock are sent as typed.
            var costPrice = tbProPurchasePrice.Text.NotEmpty() ? DecimalUtils.Format(tbProPurchasePrice.Text) : "";

            // supplier_id is always sent empty.
            var obj = new JsonObject
            {
                ["bar_code"] = barCode,
                ["name"] = name,
                ["supplier_id"] = supplierId,
                ["category_id"] = categoryId,
                ["price"] = price,
                ["cost_price"] = costPrice,
                ["inventory_num"] = inventoryNum
            };

            var json = obj.ToString();

            // The whole product goes as one JSON string under a single "data" parameter.
            var param = new ParamsMap().
                Put("data", json);

            HttpRequester.Post<net.Result.BaseResult>(ApiClient.INIT_PRODUCT_FROM_CASHIER, param, data =>
            {
                // Callbacks can arrive after the window has closed; isClosed keeps them from
                // touching its controls.
                if (isClosed) return;

                if (data.IsSucceed())
                {
                    // After the toast, SaveProInLocation runs a synchronous request inside this
                    // callback, and only then is Close scheduled through PostDelay with 3000.
                    ToastSuccess("快速建档成功");
                    //在本地数据库增加这个商品。
                    SaveProInLocation(barCode);

                    //关闭页面
                    PostDelay(Close, 3000);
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
        }

        private void OnDown()
        {
            // Focus order is barcode, name, selling price, purchase price, stock; Down on stock
            // does nothing, so the chain does not wrap around.
            if (mCurTextBox == null) return;
            if (mCurTextBox == tbProBoard)
            {
                tbProName.Focus();
            }
            else if (mCurTextBox == tbProName)
            {
                tbProSellingPrice.Focus();
            }
            else if (mCurTextBox == tbProSellingPrice)
            {
                tbProPurchasePrice.Focus();
            }
            else if (mCurTextBox == tbProPurchasePrice)
            {
                tbProRepertory.Focus();
            }
        }

        private void OnUp()
        {
            // Reverse of OnDown; Up on the barcode box does nothing.
            if (mCurTextBox == null) return;
            if (mCurTextBox == tbProRepertory)
            {
                tbProPurchasePrice.Focus();
            }
            else if (mCurTextBox == tbProPurchasePrice)
            {
                tbProSellingPrice.Focus();
            }
            else if (mCurTextBox == tbProSellingPrice)
            {
                tbProName.Focus();
            }
            else if (mCurTextBox == tbProName)
            {
                tbProBoard.Focus();
            }
        }

        private void EditTextOnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Every key handler set up in InitView routes through here with the current value of
            // the flag.
            HotKeyManager.Get().Handle(this, e, enableHotKeyFuse);
        }

        private void SelectProductByCode(string code)
        {
            // An empty code, the constructor default, skips the lookup.
            if (code.IsEmpty()) return;
            var pm = Map().Put("bar_code", code);

            pm.Put("appid", "YOUR_APP_ID");
            // The failure callback is null and unsuccessful responses are ignored, so a failed
            // lookup leaves the form as the user typed it.
            HttpRequester.Post<GetQuickCreatProListResult>(ApiClient.QUERY_PRODUCT_TEMPLATE_LIST, pm, data =>
            {
                if (isClosed) return;
                if (!data.IsSucceed()) return;

                var result = data.result;
                // With no template, focus goes to the name box with the caret at its end so the
                // name can be typed.
                if (result == null)
                {
                    tbProName.Focus();
                    tbProName.ScrollToEnd();
                    tbProName.SelectionStart = tbProName.Text.Length;
                    return;
                }

                mGetQuickCreatProList = result;

                tbProName.Text = result.name;
                tbProSellingPrice.Text = result.price;
                tbProPurchasePrice.Text = result.cost_price;

                // With a template, the name is already filled, so focus jumps to the selling price
                // with the caret at its end.
                tbProSellingPrice.Focus();
                tbProSellingPrice.ScrollToEnd();
                tbProSellingPrice.SelectionStart = tbProSellingPrice.Text.Length;

            }, null);
        }

        private void SaveProInLocation(string inputCode)
        {
            var param = new ParamsMap().
            Put("bar_code", inputCode);
            // This blocks until the server answers, and it is called from OnEnter's success
            // callback.
            var result = HttpRequester.PostSync<FindProByBarCodeResult>(ApiClient.GET_PRODUCT_BY_BARCODE, param);

            // Checks run in order: no response, then no product, then a failed status; a failed
            // response that has no product is logged as not found rather than with its error
            // message.
            if (result == null)
            {
                LogHelper.Error("新增商品保存本地数据失败，请检查网络后重试。\r\n条码：" + inputCode);
            }
            else if (result.result?.pro == null)
            {
                LogHelper.Error("未找到商品，请检查条码是否正确：" + inputCode);
            }
            else if (!result.IsSucceed())
            {
                LogHelper.Error(result.getErrMsg());
            }
            else
            {
                var data = result.result.pro;
                // Adds the fetched product to ProPool.
                ProPool.Get().Put(data);
            }
        }

        #region 编辑框点击 和 数字点击
        private void OnGetFocus(object sender, RoutedEventArgs e)
        {
            // Records the focused box as the target for keypad input and arrow navigation.
            if (sender is Control edit) mCurTextBox = edit;
        }

        private void OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox edit)
            {
                string text = edit.Text;
                // Example: "12000" triggers the alert and the box is cleared, while "9999" is
                // kept.
                if (text.Trim(2) > 10000f)
                {
                    AlertDialog("输入价格过大，请重新输入");
                    edit.Clear();
                }
            }
        }

        private void SelectProClass()
        {
            var proCategoryDialog = new SelectInfoDialog("分类", this);
            proCategoryDialog.SetCateLisenter(cate =>
            {
                ProCate = cate;
                // The listener receives the chosen category, which is stored for OnEnter and shown
                // by name.
                tbProClassify.Text = cate.category_name;
            });
            proCategoryDialog.ShowDialog();
        }
        public void OnClickNum(string num)
        {
            if (mCurTextBox == null) return;
            var edit = (System.Windows.Controls.TextBox)mCurTextBox;
            int len = edit.Text.Length;
            int selectLen = edit.SelectedText.Length;
            // Typing replaces the selection by cutting that many characters from the end of the
            // text: "1234" with two characters selected becomes "12" before the digit is appended;
            // with all text selected, the box is cleared.
            if (selectLen < len)
            {
                edit.Text = edit.Text.Substring(0, len - selectLen);
            }
            else
            {
                edit.Clear();
            }

            len = edit.Text.Length;
            bool hasDot = edit.Text.Contains(".");
            if (hasDot)
            {
                int start = edit.Text.IndexOf(@".", StringComparison.Ordinal);

                //value=123.45，此时输入4，start是3，len是6，所以6-3>2，直接返回
                if (len - start > 2) return;
            }

            // The caret is moved to the end so the next digit follows this one.
            edit.AppendText(num);
            edit.ScrollToEnd();
            edit.SelectionStart = edit.Text.Length;
        }

        public void OnClickDot()
        {
            var edit = (System.Windows.Controls.TextBox)mCurTextBox;

            // The barcode box never takes a dot, which matches the digits-only barcode check in
            // OnEnter; a second dot in any box is ignored.
            if (edit != null && edit != tbProBoard && edit != tbProClassify)
            {
                if (edit.Text.Contains(".")) return;
                edit.AppendText(".");
                edit.ScrollToEnd();
                edit.SelectionStart = edit.Text.Length;
            }

        }

        public void OnClickBackspace()
        {
            // Sends a real Back key press, so it deletes in whichever element holds keyboard
            // focus.
            Ride.util.Keyboard.Press(Key.Back);
        }

        /// <summary>
        /// 清除输入
        /// </summary>
        public void OnClickFunctionButton()
        {
            var edit = (System.Windows.Controls.TextBox)mCurTextBox;
            // Does nothing before any box has been focused.
            edit?.Clear();
        }

        /// <summary>
        /// 点击确认
        /// </summary>
        public void OnClickConfirm()
        {
            // The keypad confirm goes through the same validation and submit path as the Enter
            // key.
            OnEnter();
        }
        #endregion

        #region 弹窗激活状态提示框

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // While this window is active, Growl toasts go to its GrowlPanel; deactivation
            // releases the panel again.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
        #endregion
    }
}
