/*
 * A WPF dialog for one member card that shows the member's deposited products and already-fetched
 * products in two lists, switched by radio buttons, and lets staff pick deposited items and
 * quantities to fetch. Both list loaders post the card number to the server and put the response
 * into the shared mSaveProducts, so the list loaded last is the one that select-all and the fetch
 * request work on. Fetching checks that the deposit tab is active and collects the selected items
 * with positive quantities into a JSON array. It posts that array and reloads the current tab on
 * success. The quantity handlers change the bound CheckPro items directly and then refresh the
 * deposit list.
 */
using HandyControl.Controls;
using Window = System.Windows.Window;
using HandyControl.Data;
using Newtonsoft.Json.Linq;
using Ride.module.product.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.net.result;
using Ride.util;
using Ride.view.dialog.InputDialog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Ride.view.dialog
{
    /// <summary>
    /// MemberGetProDialog.xaml 的交互逻辑 -- 会员寄存&取物
    /// </summary>
    public partial class MemberGetProDialog : BaseDialog
    {
        /// <summary>
        /// Card number sent as vip_no in every request and handed to the child dialogs.
        /// </summary>
        private string mCardNo;
        /// <summary>
        /// Holds whichever list (deposited or fetched) was loaded last; GetPro and OnClickAllCheck
        /// both read it.
        /// </summary>
        private List<CheckPro> mSaveProducts;
        public MemberGetProDialog(string cardNo, Window window) : base(window)
        {
            mCardNo = cardNo;
            InitializeComponent();
        }

        protected override void InitData()
        {
            // Starts empty so that GetPro and OnClickAllCheck have a list to read before the first
            // server response arrives.
            mSaveProducts = new List<CheckPro>();
            GetMemberSavePro();
        }

        public override void InitView()
        {
            // Each handler sets Handled so the click does not keep bubbling up to parent elements.
            ViewOnClick.OnClickDown(bdSavePro, (sender, args) =>
            {
                MemberSavePro();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(crlBack, (sender, args) =>
            {
                Close();
                args.Handled = true;
            });

            ViewOnClick.OnClickDown(bdGetPro, (sender, args) =>
            {
                GetPro();
                args.Handled = true;
            });

            rbSavePros.Click += (sender, args) =>
            {
                GetMemberSavePro();
                args.Handled = true;
            };

            rbGetPros.Click += (sender, args) =>
            {
                GetMemberGetPro();
                args.Handled = true;
            };
        }

        /// <summary>
        /// 获取会员 已寄存商品
        /// </summary>
        public void GetMemberSavePro()
        {
            // The view switches to the deposit list before the request is sent, so it changes even
            // when the request fails.
            lvGetPro.Visibility = gGetInfo.Visibility = Visibility.Hidden;
            lvSavePro.Visibility = gSaveInfo.Visibility = Visibility.Visible;
            var paramsMap = Map("vip_no", mCardNo);
            HttpRequester.Post<GetCheckProListResult>(ApiClient.GET_DEPOSIT_PRO_LIST, paramsMap, success: data =>
            {
                if (data.IsSucceed())
                {
                    // The server's items become the objects that the quantity buttons and
                    // checkboxes later change in place.
                    mSaveProducts = data.result;
                    lvSavePro.ItemsSource = mSaveProducts;
                    lvSavePro.Items.Refresh();
                }
                else
                {
                    ToastWaring($"获取寄存商品失败：{data.getErrMsg()}");
                }
            });
        }

        /// <summary>
        /// 获取会员 已取商品
        /// </summary>
        public void GetMemberGetPro()
        {
            lvSavePro.Visibility = gSaveInfo.Visibility = Visibility.Hidden;
            lvGetPro.Visibility = gGetInfo.Visibility = Visibility.Visible;
            var paramsMap = Map("vip_no", mCardNo);
            HttpRequester.Post<GetCheckProListResult>(ApiClient.GET_FETCHED_PRO_LIST, paramsMap, success: data =>
            {
                if (data.IsSucceed())
                {
                    // Overwrites the shared list with fetched records, so select-all acts on these
                    // until the deposit tab is reloaded.
                    mSaveProducts = data.result;
                    lvGetPro.ItemsSource = mSaveProducts;
                    lvGetPro.Items.Refresh();
                }
                else
                {
                    ToastWaring($"获取已取商品失败：{data.getErrMsg()}");
                }
            });
        }

        /// <summary>
        /// 寄存商品
        /// </summary>
        public void MemberSavePro()
        {
            MemberSaveProDialog dialog = new MemberSaveProDialog(mCardNo, null);
            // When the deposit dialog closes, reload whichever tab is checked so new deposits show
            // up.
            dialog.Closed += (sender, args) =>
            {
                if (rbSavePros.IsChecked == true)
                {
                    GetMemberSavePro();
                }
                else
                {
                    GetMemberGetPro();
                }
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// 取物请求
        /// </summary>
        void GetPro()
        {
            // While the fetched tab is showing, mSaveProducts holds fetched records, so this guard
            // stops them from being sent back as items to fetch.
            if (rbSavePros.IsChecked != true)
            {
                ToastWaring("请先在寄存商品列表选择商品后操作");
                return;
            }
            // Items count as selected when ticked by checkbox or select-all, or when a quantity
            // was typed in.
            var selectedPros = mSaveProducts.Where(product => product.IsSelected).ToList();
            if (selectedPros == null || selectedPros.Count <= 0)
            {
                ToastWaring("请先选择要取货的商品");
                return;
            }
            // Returns on the first item with a non-positive quantity. For example, if two selected
            // items both have get_count 0, only the first one is named in the warning.
            foreach (CheckPro checkPro in selectedPros.Where(product => product.get_count <= 0))
            {
                ToastWaring($"商品{checkPro.name}的取货数量有误，请重新填写取货数量");
                return;
            }
            var arrJosn = new JsonArray();
            // Each selected item becomes one JSON object with its identifiers and num set to the
            // chosen quantity. Three selected items give a three-element array.
            arrJosn.AddRange(selectedPros.Select(checkPro =>
            {
                var jsonObject = new JsonObject();
                jsonObject.Add("unit", checkPro?.unit);
                jsonObject.Add("proid", checkPro?.proid);
                jsonObject.Add("sku_no", checkPro?.sku_no);
                jsonObject.Add("name", checkPro?.name);
                jsonObject.Add("bar_code", checkPro?.bar_code);
                jsonObject.Add("num", checkPro.get_count);
                return jsonObject;
            }).Cast<Object>());

            // The array is sent as a single serialized string under prolist, next to the card
            // number.
            Map<string, string> paramsMap = new Map<string, string>()
            {
                {"prolist", arrJosn.ToString()},
            };
            paramsMap.Put("vip_no",  mCardNo,  KeyAlreadyExistAction.REPLACE);
            HttpRequester.Post<BaseResult>(ApiClient.FETCH_DEPOSIT_PRO, paramsMap, success: data =>
            {
                if (data.IsSucceed())
                {
                    // Reload the current tab so that remaining deposit quantities match the server
                    // after the fetch.
                    if (rbSavePros.IsChecked == true)
                    {
                        GetMemberSavePro();
                    }
                    else
                    {
                        GetMemberGetPro();
                    }
                    ToastSuccess("取货成功");
                }
                else
                {
                    ToastWaring($"取货失败：{data.getErrMsg()}");
                }
            });
        }

        /// <summary>
        /// 增加取货数量
        /// </summary>
        void ClickOnAddCount(object sender, MouseButtonEventArgs e)
        {
            // Maps the clicked element to its row in the deposit list; clicks outside any row are
            // ignored and the event is left unhandled.
            if (!(ItemsControl.ContainerFromElement(lvSavePro, e.OriginalSource as DependencyObject) is ListBoxItem item))
            {
                return;
            }
            var product = item.DataContext as CheckPro;
            if (product == null)
            {
                return;
            }

            // The deposited amount, after DecimalUtils.Trim to 2 places, caps the count. For
            // example, with num 3 and get_count 3, the check 3 < 4 shows the warning and leaves
            // the count at 3.
            if (DecimalUtils.Trim(product.num, 2) < product.get_count + 1)
            {
                ToastWaring("取货数量不能大于寄存数量");
                e.Handled = true;
                return;
            }
            product.get_count = DecimalUtils.Trim(product.get_count + 1, 2);
            lvSavePro.Items.Refresh();
            e.Handled = true;
        }

        /// <summary>
        /// 改变商品数量
        /// </summary>
        void OnClickProChangeNum(object sender, MouseButtonEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvSavePro, e.OriginalSource as DependencyObject) is ListBoxItem item))
            {
                return;
            }
            var product = item.DataContext as CheckPro;
            if (product == null)
            {
                return;
            }
            // The deposited quantity is passed as the input limit; an empty string comes back if
            // the dialog's action never ran.
            string showText = SetCountValue(DecimalUtils.Trim(product.num, 3));
            // A value that trims to zero leaves get_count as it was, but the item is still marked
            // selected below.
            if (DecimalUtils.Trim(showText, 2) != 0) product.get_count = DecimalUtils.Trim(showText, 3);
            product.IsSelected = true;
            lvSavePro.Items.Refresh();
            e.Handled = true;
        }

        /// <summary>
        /// 设置商品数量弹窗
        /// </summary>
        private string SetCountValue(float limit = 10000)
        {
            // Stays empty unless the dialog's action callback runs before ShowDialog returns.
            var count = "";
            var dialog = new SetMenuItemSortDialog("", null)
            {
                tvTitle = { Text = "请输入取货数量" },
                tvHint = { Text = "请输入取货数量" }
            };
            dialog.SetLimit(limit);
            dialog.SetAction(i =>
            {
                // Invariant culture keeps '.' as the decimal separator whatever the machine's
                // locale is.
                count = i.ToString(CultureInfo.InvariantCulture);
            });
            dialog.ShowDialog();
            return count;
        }

        /// <summary>
        /// 减少数量
        /// </summary>
        void ClickOnRedueCount(object sender, MouseButtonEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvSavePro, e.OriginalSource as DependencyObject) is ListBoxItem item))
            {
                return;
            }
            var product = item.DataContext as CheckPro;
            if (product == null)
            {
                return;
            }
            // Decrements only from 1 or more, so the count never drops below zero. For example,
            // 0.5 stays 0.5 and 2.5 becomes 1.5.
            if(product.get_count >= 1 )
            {
                product.get_count = DecimalUtils.Trim(product.get_count - 1, 2);
                lvSavePro.Items.Refresh();
            }
            e.Handled = true;
        }

        /// <summary>
        /// 展示取货记录
        /// </summary>
        void ClickOnShowRecord(object sender, MouseButtonEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvSavePro, e.OriginalSource as DependencyObject) is ListBoxItem item))
            {
                return;
            }
            var product = item.DataContext as CheckPro;
            if (product == null)
            {
                return;
            }
            ShowCheckProHistory(product);
            e.Handled = true;
        }

        /// <summary>
        /// Same as ClickOnShowRecord, but resolves the clicked row in the fetched list.
        /// </summary>
        void ClickOnShowRecordV2(object sender, MouseButtonEventArgs e)
        {
            if (!(ItemsControl.ContainerFromElement(lvGetPro, e.OriginalSource as DependencyObject) is ListBoxItem item))
            {
                return;
            }
            var product = item.DataContext as CheckPro;
            if (product == null)
            {
                return;
            }
            ShowCheckProHistory(product);
            e.Handled = true;
        }

        /// <summary>
        /// 查看商品记录
        /// </summary>
        /// <param name="pro"></param>
        private void ShowCheckProHistory(CheckPro pro)
        {
            if (pro == null) return;
            new ShowCheckProHistoryDialog(mCardNo, pro, this).ShowDialog();
        }

        /// <summary>
        /// 点击全部选中/不选中
        /// </summary>
        void OnClickAllCheck(object sender, RoutedEventArgs e)
        {
            CheckBox ckbAll = (CheckBox)sender;
            // A null (indeterminate) checkbox state counts as unchecked.
            var isChecked = ckbAll.IsChecked.HasValue && ckbAll.IsChecked.Value;
            // Applies to the list loaded last, so on the fetched tab it changes the fetched
            // records.
            foreach (var pro in mSaveProducts)
            {
                pro.IsSelected = isChecked;
            }
            lvSavePro.Items.Refresh();
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Growl toasts go to this dialog's panel while it is active and are released when it
            // deactivates.
            Growl.SetGrowlParent(GrowlPanel, true);
        }

        protected override void OnDeactivated(EventArgs e)
        {
            base.OnDeactivated(e);
            Growl.SetGrowlParent(GrowlPanel, false);
        }
    }
}
