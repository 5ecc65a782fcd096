/*
 * Lets the user change one product's stock in one of three modes: stock-in, adjustment or stock
 * count. Numbers are entered through an on-screen keyboard that calls back into this dialog.
 * InitData picks the starting mode from the operation string, and the three mode methods keep
 * CommitType, the checked toggle, the visible panel and the active input box in step. Keypresses
 * go through Append, which writes into whichever box SelectInputBox last marked. On confirm, the
 * branch for CommitType posts an order and then an audit using the returned order number; only
 * when both succeed does it update the product in memory, in the product pool and, through a
 * queued background task, in the local product store, then invoke the listener with true and
 * close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using RestSharp;
using Ride.module.database.dbhelper;
using Ride.module.product;
using Ride.module.product.model;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.module.shop;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;
using Ride.view.control.keyboard;

namespace Ride.view.dialog
{
    /// <summary>
    /// AdjustProductStockDialog.xaml 的交互逻辑
    /// </summary>
    public partial class AdjustProductStockDialog : BaseDialog, KeyboardEventListener
    {
        /// <summary>
        /// Product whose stock is edited; the confirm branches read its fields for the requests and
        /// write the new stock back into this same instance, which is the reference passed to the
        /// constructor, so the caller's object changes too.
        /// </summary>
        private Product mProduct;


        //操作类型
        private string OperateType = "商品入库";

        /// <summary>
        /// 1：入库
        /// 2：调整
        /// 3：盘点
        /// </summary>
        private int CommitType = 1;

        //未选中边框颜色
        SolidColorBrush BrushUnselect = new SolidColorBrush
        {
            Color = Colors.LightGray
        };

        //已选中边框颜色
        SolidColorBrush BrushSelect = new SolidColorBrush
        {
            Color = Color.FromRgb(1, 190, 108)
        };

        /// <summary>
        /// Callback set through SetListener; the shown code invokes it only with true, after a
        /// successful audit, and skips it when none was set.
        /// </summary>
        private Action<bool> mAction;
        /// <summary>
        /// Box that keypad input goes to; while it is null, Append and OnClickBackspace do nothing.
        /// </summary>
        private TextBox mCurTextBox = null;
        /// <summary>
        /// The four editable boxes; SelectInputBox resets all of their borders before highlighting
        /// one, and InitView hooks the same mouse handler onto each.
        /// </summary>
        private List<TextBox> mListTextBox;
        /// <summary>
        /// True right after a box is selected, so the first key replaces the box's text instead of
        /// extending it; Append clears it after that first key.
        /// </summary>
        private bool mRestInput = true;
        /// <summary>
        /// The type string must match one of the three operation names in InitData's switch to
        /// select a mode.
        /// </summary>
        public AdjustProductStockDialog(Product pro, string type, Window window) : base(window)
        {
            this.mProduct = pro;
            this.OperateType = type;
            InitializeComponent();
        }

        /// <summary>
        /// Builds the input box list and the reason list, then maps the operation string to a mode.
        /// </summary>
        protected override void InitData()
        {
            // Built before the switch below because each mode method calls SelectInputBox, which
            // loops over this list.
            mListTextBox = new List<TextBox>
            {
                tbInNum,
                tbInStockPrice,
                tbAdjustNum,
                tbCheckNum
            };
            // Fixed set of adjustment reasons; whatever text the combo box shows is sent as
            // "reason" in adjustment mode, and InitView presets it to the first entry.
            AdjustReason.ItemsSource = new List<string>
            {
                "报损",
                "拆分",
                "损失",
                "丢失",
                "赠送",
                "领用",
                "借用",
                "退赠品",
                "报溢",
                "串码",
                "组合包装",
                "扣重",
            };
            // Any other string leaves CommitType at its initial 1 without checking a toggle,
            // showing a panel or selecting an input box.
            switch (OperateType)
            {
                case "商品入库":
                    CommitType = 1;
                    tbInStockPro.IsChecked = true;
                    InStockPro();
                    break;
                case "库存调整":
                    CommitType = 2;
                    tbStockAdjust.IsChecked = true;
                    StockAdjust();
                    break;
                case "库存盘点":
                    CommitType = 3;
                    tbStockCheck.IsChecked = true;
                    StockCheck();
                    break;
            }
            // Registers this dialog as the keyboard's listener so its keys reach the public
            // OnClick methods below.
            crlKeyboard.SetListener(this);
        }

        /// <summary>
        /// Wires close and confirm gestures, mode toggles, input boxes and the live total
        /// calculations, then fills the product labels.
        /// </summary>
        public override void InitView()
        {
            FullScreen(false);
            // gClosed1, gClosed2 and the Esc border only close the dialog; nothing is sent.
            gClosed1.OnClickDown((_, args) =>
            {
                Close();
                args.Handled = true;
            });
            gClosed2.OnClickDown((_, args) =>
            {
                Close();
                args.Handled = true;
            });
            bdOnEsc.OnClickDown((_, args) =>
            {
                Close();
                args.Handled = true;
            });
            // The Enter border runs the same confirm path as the keyboard's confirm key.
            bdOnEnter.OnClickDown((_, args) =>
            {
                OnClickConfirm();
                args.Handled = true;
            });
            tbInStockPro.Click += (sender, args) =>
            {
                InStockPro();
                args.Handled = true;
            };
            tbStockAdjust.Click += (sender, args) =>
            {
                StockAdjust();
                args.Handled = true;
            };
            tbStockCheck.Click += (sender, args) =>
            {
                StockCheck();
                args.Handled = true;
            };
            // The out and in toggles are kept mutually exclusive by hand: clicking either checks
            // it and unchecks the other, so clicking one already checked leaves it checked.
            // OnClickConfirm reads only tbOutStock.
            tbOutStock.Click += (sender, args) =>
            {
                tbOutStock.IsChecked = true;
                tbInStock.IsChecked = false;
                args.Handled = true;
            };
            tbInStock.Click += (sender, args) =>
            {
                tbInStock.IsChecked = true;
                tbOutStock.IsChecked = false;
                args.Handled = true;
            };
            // One handler shared by all four boxes; it routes the click to SelectInputBox so the
            // keypad targets the clicked box.
            MouseButtonEventHandler onSelectInputBox = (sender, args) =>
            {
                SelectInputBox(sender as TextBox);
                args.Handled = true;
            };
            // Needs mListTextBox from InitData; foreach over a null list would throw.
            foreach (var tbContainEt in mListTextBox)
            {
                tbContainEt.MouseLeftButtonDown += onSelectInputBox;
            }
            // Keeps the adjustment value at quantity times the product's average cost price;
            // quantities read as 2.5 and 4 give 10, passed through Format. A zero or negative on
            // either side shows "0".
            tbAdjustNum.TextChanged += (sender, args) =>
            {
                var curNum = tbAdjustNum.Text.Trim(3);
                var price = (mProduct?.average_cost_price).Trim(2);
                tbAdjustPrice.Text = curNum <= 0 || price <= 0 ? "0" : (curNum * price).Format();
                args.Handled = true;
            };
            // The stock-in total depends on both quantity and unit price, so the same calculation
            // is attached to both boxes' TextChanged.
            tbInNum.TextChanged += (_, args) =>
            {
                var num = tbInNum.Text.Trim(3);
                var price = tbInStockPrice.Text.Trim(2);
                tbInStockTotailPrice.Text = num <= 0 || price <= 0 ? "0" : (num * price).Format();
                args.Handled = true;
            };
            tbInStockPrice.TextChanged += (_, args) =>
            {
                var num = tbInNum.Text.Trim(3);
                var price = tbInStockPrice.Text.Trim(2);
                tbInStockTotailPrice.Text = num <= 0 || price <= 0 ? "0" : (num * price).Format();
                args.Handled = true;
            };

            AdjustReason.Text = "报损";
            tbProName.Text = mProduct?.name;
            tbBarCode.Text = mProduct?.bar_code;
            tbSpe.Text = "规格:" + mProduct?.spe;
            tbSupplier.Text = mProduct?.supplier_name ?? "";
            // Prefills the unit price with the average cost price; this box feeds the total sent
            // as "total" in the stock-in request, while that request's "price" field reads the
            // product's average cost price directly.
            tbInStockPrice.Text = mProduct?.average_cost_price ?? "";
            // Both current-stock labels show the value as loaded; they are not refreshed after a
            // commit because the dialog then closes.
            tbProStock.Text = mProduct?.curr_stock ?? "";
            tbProStockV2.Text = mProduct?.curr_stock ?? "";
        }
        /// <summary>
        /// The three mode methods each set CommitType, which OnClickConfirm branches on, check only
        /// their own toggle, show only their own panel and point the keypad at their quantity box.
        /// </summary>
        private void InStockPro()
        {
            CommitType = 1;
            SelectInputBox(tbInNum);
            tbInStockPro.IsChecked = true;
            tbStockAdjust.IsChecked = tbStockCheck.IsChecked = false;
            spInStockInfo.Visibility = Visibility.Visible;
            spStockAdjustInfo.Visibility = spStockCheck.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adjustment mode; the keypad targets tbAdjustNum.
        /// </summary>
        private void StockAdjust()
        {
            CommitType = 2;
            SelectInputBox(tbAdjustNum);
            tbStockAdjust.IsChecked = true;
            tbInStockPro.IsChecked = tbStockCheck.IsChecked = false;
            spStockAdjustInfo.Visibility = Visibility.Visible;
            spInStockInfo.Visibility = spStockCheck.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Count mode; the keypad targets tbCheckNum.
        /// </summary>
        private void StockCheck()
        {
            CommitType = 3;
            SelectInputBox(tbCheckNum);
            tbStockCheck.IsChecked = true;
            tbInStockPro.IsChecked = tbStockAdjust.IsChecked = false;
            spStockCheck.Visibility = Visibility.Visible;
            spStockAdjustInfo.Visibility = spInStockInfo.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Makes et the keypad target and highlights it; et must be non-null since its border is
        /// set directly.
        /// </summary>
        private void SelectInputBox(TextBox et)
        {
            mCurTextBox = et;
            foreach (var t in mListTextBox)
            {
                t.BorderBrush = BrushUnselect;
            }
            et.BorderBrush = BrushSelect;
            // Arms replace-on-first-key, so selecting a box and typing overwrites its old value.
            mRestInput = true;
        }
        private void Append(string input)
        {
            // Accepts exactly one character per call; empty or longer input is ignored, and any
            // single character other than the dot is appended as it comes.
            if (string.IsNullOrEmpty(input) || input.Length > 1) return;
            var tbView = mCurTextBox;
            if (tbView == null) return;
            var preText = tbView.Text;
            var length = preText.Length;
            const int maxLen = 8;
            // This length check runs before the replace branch, so a box already holding 8
            // characters ignores every key, even the first one after it is selected, until
            // backspace shortens it.
            if (length >= maxLen) return;
            var isDot = input.Equals(".");
            if (mRestInput)
            {
                // A dot as the first key becomes "0." so the text never starts with a bare dot.
                tbView.Text = isDot ? "0." : input;
                mRestInput = false;
            }
            else
            {
                // With a dot already present a second dot is dropped, and digits after the dot are
                // capped: 2 for the unit price box, 3 for the others.
                var containsDot = preText.Contains(".");
                if (containsDot)
                {
                    if (isDot) return;
                    var index = preText.IndexOf(".");
                    if (tbView == tbInStockPrice)
                    {
                        // length minus index counts the dot plus the decimals: "12.3" gives 4 - 2
                        // = 2 and accepts one more digit, while "12.34" gives 5 - 2 = 3 and
                        // rejects it.
                        if ((length - index) > 2) return;
                    }
                    else
                    {
                        // Same rule one place longer: "1.23" gives 4 - 1 = 3 and becomes "1.234",
                        // which gives 4 and rejects further digits.
                        if ((length - index) > 3) return;
                    }
                }
                else
                {
                    // Reached when backspace has emptied the box, since mRestInput is then false;
                    // a dot still yields "0.".
                    if (isDot && length == 0)
                    {
                        tbView.Text = "0.";
                        return;
                    }
                }
                var sb = preText + input;
                tbView.Text = sb;
            }
        }

        /// <summary>
        /// Stores the callback that receives true after a successful commit; set it before the user
        /// confirms.
        /// </summary>
        public void SetListener(Action<bool> action)
        {
            this.mAction = action;
        }

        public void OnClickNum(string num)
        {
            Append(num);
        }

        public void OnClickDot()
        {
            Append(".");
        }

        /// <summary>
        /// Removes only the last character and does not re-arm mRestInput, so following keys append
        /// to what remains.
        /// </summary>
        public void OnClickBackspace()
        {
            if (mCurTextBox == null) return;
            var preText = mCurTextBox.Text;
            var length = preText.Length;
            if(length > 0) mCurTextBox.Text = preText.Substring(0, length - 1);
        }

        public void OnClickFunctionButton()
        {
        }

        /// <summary>
        /// Each branch validates its quantity, sends a create request, then an audit request using
        /// the returned order number "no"; either failure shows the server's error message and
        /// keeps the dialog open with the product unchanged.
        /// </summary>
        public void OnClickConfirm()
        {
            // This map receives only the serialized "order"; the audit request starts from a fresh
            // Map().
            var parasMap = Map();
            switch (CommitType)
            {
                case 1:
                    {
                        // A quantity that reads as zero or less stops here with a warning, before
                        // any request is sent.
                        var num = tbInNum.Text.Trim(3);
                        if (num <= 0)
                        {
                            Toast.WaringGlobal("入库数量错误，请重新输入");
                            return;
                        }
                        // One-line purchase order for this product; "amount" and "mini_amount"
                        // carry the same quantity.
                        var proJson = new JsonObject
                        {
                            ["proid"] = mProduct.proid,
                            ["bar_code"] = mProduct.bar_code,
                            ["name"] = mProduct.name,
                            ["sku_no"] = mProduct.sku_no,
                            ["unit_name"] = mProduct.unit_name,
                            ["amount"] = num.Format3(),
                            ["mini_amount"] = num.Format3(),
                            ["price"] = mProduct.average_cost_price,
                            ["total"] = tbInStockTotailPrice.Text,
                            ["supplier_id"] = mProduct.supplier_id
                        };
                        var orderJsonObjMap = new Map<string, object>();
                        orderJsonObjMap.Put("supplier_id", mProduct.supplier_id);
                        orderJsonObjMap.Put("supplier_name", mProduct.supplier_name);
                        orderJsonObjMap.Put("supplier_no", mProduct.supplier_no);
                        orderJsonObjMap.Put("prolist", new List<JsonObject>
                        {
                            proJson
                        });
                        // The order travels as one JSON string under "order", not as separate
                        // parameters.
                        parasMap.Put("order", JsonUtils.ToJson(orderJsonObjMap));
                        // Of the create response, only result.no is used, as the number the audit
                        // refers to.
                        var httpResult = HttpRequester.PostSync<GetTransferGoodsOrderDetailResult>(ApiClient.ADD_PURCHASE_ORDER, parasMap);

                        if (httpResult.IsSucceed())
                        {
                            var parasMap1 = Map();
                            parasMap1.Put("status", "pass");
                            parasMap1.Put("no", httpResult.result.no);
                            parasMap1.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                            // Auditing with status "pass" is the second request; the stock change
                            // is applied locally only if this also succeeds.
                            var auditResult = HttpRequester.PostSync<BaseResult>(ApiClient.PURCHASE_ORDER_AUDIT, parasMap1);
                            if (auditResult.IsSucceed())
                            {
                                Toast.SuccessGlobal("入库成功");
                                // The in-memory and local product changes happen only after the
                                // audit succeeds, raising the stock by the quantity sent. ChangeNum is
                                // reset to "1" afterwards.
                                mProduct.curr_stock = (mProduct.curr_stock.Trim(2) + num).Format3();
                                mProduct.ChangeNum = "1";
                                var saveProList = new List<Product> { mProduct };
                                // The pool receives the updated instance so in-memory lookups see
                                // the new stock.
                                ProPool.Get().Put(mProduct);
                                // The local store update is queued on "DEF_QUEUE_TAG" instead of
                                // running inline, so the dialog closes without waiting for it.
                                TaskManager.Get().Add2Stack(new SimpleTask(() =>
                                {
                                    var list_all_local = new List<Product>();
                                    var local_dao = DaoManager.Get().ProductDao();
                                    // Stored rows are JSON strings, each holding a list of
                                    // products; the row appended below holds a one-product list
                                    // with the updated product, and older rows are kept as they
                                    // are.
                                    var old_json_strs_local = local_dao.QueryAll();
                                    if (old_json_strs_local != null && old_json_strs_local.Count > 0)
                                    {
                                        foreach (var list_local_pro_part in old_json_strs_local.Select(json => JsonUtils.FromJson<List<Product>>(json, false)).Where(list_local_pro_part => list_local_pro_part != null))
                                        {
                                            list_all_local.AddRange(list_local_pro_part);
                                        }
                                    }
                                    // A null result from QueryAll skips the write; an empty list
                                    // still gets the new row.
                                    if (old_json_strs_local != null)
                                    {
                                        old_json_strs_local.Add(JsonUtils.ToJson(saveProList));
                                        // Under a lock on the "Save2db" literal the table is
                                        // cleared and every row re-inserted, so the store ends as
                                        // the old rows plus the new one.
                                        lock ("Save2db")
                                        {
                                            DaoManager.Get().ProductDao().DeleteAll();
                                            DaoManager.Get().ProductDao().Insert(old_json_strs_local);
                                        }
                                    }
                                }),"DEF_QUEUE_TAG");
                                // The listener is notified before the dialog closes.
                                mAction?.Invoke(true);
                                Close();
                            }
                            else
                            {
                                Toast.WaringGlobal(auditResult.getErrMsg());
                            }
                        }
                        else
                        {
                            Toast.WaringGlobal(httpResult.getErrMsg());
                        }
                    }
                    break;
                case 2:
                    {
                        // The adjustment quantity is always positive; the direction comes from the
                        // out and in toggles.
                        var curNum = tbAdjustNum.Text.Trim(3);
                        if (curNum <= 0)
                        {
                            Toast.WaringGlobal("调整数量错误，请重新输入");
                            return;
                        }
                        // An unchecked or null out toggle counts as inbound.
                        var outBound = tbOutStock.IsChecked ?? false;
                        // pd_stock is the resulting stock: a current 10 with 3 out gives 7, with 3
                        // in gives 13; "amount" carries the stock before the change.
                        var proJson = new JsonObject()
                        {
                            ["proid"] = mProduct.proid,
                            ["name"] = mProduct.name,
                            ["sku_no"] = mProduct.sku_no,
                            ["bar_code"] = mProduct.bar_code,
                            ["unit_name"] = mProduct.unit_name,
                            ["cost_price"] = mProduct.average_cost_price,
                            ["alter_number"] = curNum.Format3(),
                            ["amount"] = mProduct.curr_stock,
                            ["pd_stock"] = outBound
                                ? (mProduct.curr_stock.Trim(3) - curNum).Format3()
                                : (mProduct.curr_stock.Trim(3) + curNum).Format3(),
                        };
                        var orderJsonObjMap = new Map<string, object>();
                        // The update type string follows the same direction flag as pd_stock.
                        orderJsonObjMap.Put("stock_update_type", outBound ? "出库" : "入库");
                        orderJsonObjMap.Put("reason", AdjustReason.Text);
                        orderJsonObjMap.Put("prolist", new List<JsonObject>
                        {
                            proJson
                        });
                        parasMap.Put("order", JsonUtils.ToJson(orderJsonObjMap));
                        var httpResult = HttpRequester.PostSync<GetTransferGoodsOrderDetailResult>(ApiClient.ADD_STOCK_EDIT, parasMap);

                        if (httpResult.IsSucceed())
                        {
                            var parasMap1 = Map();
                            parasMap1.Put("status", "pass");
                            parasMap1.Put("no", httpResult.result.no);
                            parasMap1.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                            var auditResult = HttpRequester.PostSync<BaseResult>(ApiClient.AUDIT_STOCK_EDIT, parasMap1);
                            if (auditResult.IsSucceed())
                            {
                                Toast.SuccessGlobal("调整库存成功");
                                // Local stock takes the exact pd_stock value that was sent, so
                                // memory matches the request.
                                mProduct.curr_stock = (string)proJson["pd_stock"];
                                mProduct.ChangeNum = "1";
                                // IsOutbound is cleared and ChangeNum set to "1", as in the
                                // stock-in branch.
                                mProduct.IsOutbound = false;
                                var saveProList = new List<Product> { mProduct };
                                ProPool.Get().Put(mProduct);
                                // Same queued local-store rewrite as the stock-in branch.
                                TaskManager.Get().Add2Stack(new SimpleTask(() =>
                                {
                                    var list_all_local = new List<Product>();
                                    var local_dao = DaoManager.Get().ProductDao();
                                    var old_json_strs_local = local_dao.QueryAll();
                                    if (old_json_strs_local != null && old_json_strs_local.Count > 0)
                                    {
                                        foreach (var list_local_pro_part in old_json_strs_local.Select(json => JsonUtils.FromJson<List<Product>>(json, false)).Where(list_local_pro_part => list_local_pro_part != null))
                                        {
                                            list_all_local.AddRange(list_local_pro_part);
                                        }
                                    }
                                    if (old_json_strs_local != null)
                                    {
                                        old_json_strs_local.Add(JsonUtils.ToJson(saveProList));
                                        lock ("Save2db")
                                        {
                                            DaoManager.Get().ProductDao().DeleteAll();
                                            DaoManager.Get().ProductDao().Insert(old_json_strs_local);
                                        }
                                    }
                                }), "DEF_QUEUE_TAG");
                                mAction?.Invoke(true);
                                Close();
                            }
                            else
                            {
                                Toast.WaringGlobal(auditResult.getErrMsg());
                            }
                        }
                        else
                        {
                            Toast.WaringGlobal(httpResult.getErrMsg());
                        }
                    }
                    break;
                case 3:
                    {
                        // The count is the absolute stock found, not a difference from the current
                        // stock.
                        var curNum = tbCheckNum.Text.Trim(3);
                        if (curNum <= 0)
                        {
                            Toast.WaringGlobal("盘点数量错误，请重新输入");
                            return;
                        }
                        // pd_amount is the counted quantity at average cost: 5 counted at 3.2
                        // gives 16, formatted; cost_price here reads CostPrice instead of
                        // average_cost_price.
                        var proJson = new JsonObject
                        {
                            ["proid"] = mProduct.proid,
                            ["name"] = mProduct.name,
                            ["sku_no"] = mProduct.sku_no,
                            ["bar_code"] = mProduct.bar_code,
                            ["unit_name"] = mProduct.unit_name,
                            ["cost_price"] = mProduct.CostPrice,
                            ["pd_stock"] = curNum.Format3(),
                            ["pd_number"] = curNum.Format3(),
                            ["pd_amount"] = (curNum * mProduct.average_cost_price.Trim(2)).Format()
                        };
                        var orderJsonObjMap = new Map<string, object>();
                        // The count order covers range "all" with an empty range_list and a
                        // prolist holding only this product.
                        orderJsonObjMap.Put("range", "all");
                        orderJsonObjMap.Put("range_list", new Map<object, object>());
                        orderJsonObjMap.Put("prolist", new List<JsonObject>
                        {
                            proJson
                        });
                        parasMap.Put("order", JsonUtils.ToJson(orderJsonObjMap));
                        var httpResult = HttpRequester.PostSync<GetTransferGoodsOrderDetailResult>(ApiClient.ADD_INVENTORY_ORDER, parasMap);
                        if (httpResult.IsSucceed())
                        {
                            var parasMap1 = Map();
                            parasMap1.Put("status", "pass");
                            parasMap1.Put("no", httpResult.result.no);
                            parasMap1.Put("shop_id", ShopConfigUtils.Get().GetShopId());
                            var auditResult = HttpRequester.PostSync<BaseResult>(ApiClient.INVENTORY_ORDER_AUDIT, parasMap1);
                            if (auditResult.IsSucceed())
                            {
                                Toast.SuccessGlobal("盘点成功");
                                // Stock is replaced by the counted value; ChangeNum and IsOutbound
                                // are left as they were, unlike the other two branches.
                                mProduct.curr_stock = curNum.Format3();
                                var saveProList = new List<Product> { mProduct };
                                ProPool.Get().Put(mProduct);
                                TaskManager.Get().Add2Stack(new SimpleTask(() =>
                                {
                                    var list_all_local = new List<Product>();
                                    var local_dao = DaoManager.Get().ProductDao();
                                    var old_json_strs_local = local_dao.QueryAll();
                                    if (old_json_strs_local != null && old_json_strs_local.Count > 0)
                                    {
                                        foreach (var list_local_pro_part in old_json_strs_local.Select(json => JsonUtils.FromJson<List<Product>>(json, false)).Where(list_local_pro_part => list_local_pro_part != null))
                                        {
                                            list_all_local.AddRange(list_local_pro_part);
                                        }
                                    }
                                    if (old_json_strs_local != null)
                                    {
                                        old_json_strs_local.Add(JsonUtils.ToJson(saveProList));
                                        lock ("Save2db")
                                        {
                                            DaoManager.Get().ProductDao().DeleteAll();
                                            DaoManager.Get().ProductDao().Insert(old_json_strs_local);
                                        }
                                    }
                                }),"DEF_QUEUE_TAG");
                                // Same notify-then-close sequence as the other branches.
                                mAction?.Invoke(true);
                                Close();
                            }
                            else
                            {
                                Toast.WaringGlobal(auditResult.getErrMsg());
                            }
                        }
                        else
                        {
                            Toast.WaringGlobal(httpResult.getErrMsg());
                        }
                    }
                    break;
            }
        }
    }
}
