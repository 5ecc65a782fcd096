/*
 * Lets the cashier pick member vouchers for the current order, or enter or scan a coupon code, and
 * turns them into coupon payments or discount rates on the order. InitData wires the scan gun and
 * hotkeys, and InitView wires clicks and draws the first state. After that, SetVoucherList toggles
 * the selected voucher and RefreShUi redraws the totals. RefreShUi calls IsAbleUsed, which
 * re-derives every voucher's availability from the order's pay_list and unpaid amount and reorders
 * mVoucherList by price. OnClickEnter applies a chosen discount coupon, looks up a typed or
 * scanned code through UsedVoucher, and closes; OnClose removes the listed vouchers' payments
 * before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ride.hardware.scangun;
using Ride.module.coupon;
using Ride.module.hotkey;
using Ride.module.member.model;
using Ride.module.order;
using Ride.module.order.model;
using Ride.net;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;
using Ride.view.dialog;
using Keyboard = System.Windows.Input.Keyboard;

namespace Ride.view.window;

public partial class MemberSelectCouponDialog : BaseDialog
{
    /// <summary>
    /// Shared with the caller and reordered in place by IsAbleUsed; each voucher's isAbleUsed holds
    /// one of the three constants below.
    /// </summary>
    public List<Voucher> mVoucherList;
    /// <summary>
    /// Voucher returned by the last code lookup in OnClickEnter; UsedVoucher reads it.
    /// </summary>
    public Voucher voucher;

    public Member mVip;

    public Order mOrder;
    private ScanGunHelper mScanGunHelper;
    /// <summary>
    /// These three values are compared against Voucher.isAbleUsed, so the switch in SetVoucherList
    /// depends on them matching exactly.
    /// </summary>
    public const string ableUse = "可用";
    public const string unAbleUse = "不可用";
    public const string used = "√";

    public MemberSelectCouponDialog(Window window, Order order, List<Voucher> voucherList) : base(window)
    {
        mOrder = order;
        mVip = order.member;
        mVoucherList = voucherList;
        InitializeComponent();
    }

    protected override void InitData()
    {
        // Hotkeys are mapped with REPLACE, so these bindings take over any existing ones for the
        // same keys while the dialog is registered.
        enableHotKeyFuse = false;
        mScanGunHelper = new ScanGunHelper();
        mScanGunHelper.SetListener((code, scanGun) =>
        {
            if (!IsActive)
            {
                return;
            }

            // The scanned code is passed as no; when present, the request sends it instead of the
            // search box text.
            OnClickEnter(code);
        });
        Map<Key, Action> map = new();
        map.Put(Key.Escape, OnClose, KeyAlreadyExistAction.REPLACE);
        map.Put(Key.Back, BackSpace, KeyAlreadyExistAction.REPLACE);
        // The member-login shortcut toggles the highlighted voucher, the same action as clicking
        // it.
        map.Put(MainShotCut.Get().LoginMember, SetVoucherList, KeyAlreadyExistAction.REPLACE);
        map.Put(Key.Return, () => OnClickEnter(), KeyAlreadyExistAction.REPLACE);
        HotKeyManager.Get().Register(this, map);
    }

    public override void InitView()
    {
        ViewOnClick.OnClickDown(crlBack, (sender, e) =>
        {
            OnClose();
            e.Handled = true;
        });
        btClickESC.Click += (sender, args) =>
        {
            OnClose();
            args.Handled = true;
        };
        btClickOK.Click += (sender, args) =>
        {
            OnClickEnter();
            args.Handled = true;
        };
        lvVoucherList.PreviewKeyDown += (sender, e) =>
        {
            if (Keyboard.IsKeyDown(Key.Up))
            {
                Up();
                e.Handled = true;
            }

            if (Keyboard.IsKeyDown(Key.Down))
            {
                Down();
                e.Handled = true;
            }
        };
        // Clicking a row both selects it and toggles its use, so a single click applies or
        // releases a voucher.
        lvVoucherList.PreviewMouseLeftButtonUp += (sender, e) =>
        {
            if (ItemsControl.ContainerFromElement(lvVoucherList, e.OriginalSource as DependencyObject) is ListBoxItem item)
            {
                item.IsSelected = true;
                SetVoucherList();
                e.Handled = true;
            }
        };
        // Tells the user which shortcut applies or releases a used voucher.
        tbHintMessage.Text = $"注：快捷键({MainShotCut.Get().LoginMember})使用或取消使用过的优惠券";
        RefreShUi();
        // Focus and the first row are selected only when there are vouchers, so arrow keys and the
        // shortcut work at once.
        if (lvVoucherList.HasItems)
        {
            lvVoucherList.Focus();
            lvVoucherList.SelectedIndex = 0;
        }
    }

    /// <summary>
    /// Any failure to verify a discount coupon throws out of this method before Close, so the
    /// dialog stays open in that case.
    /// </summary>
    public void OnClickEnter(string no = "")
    {
        // 自动核销折扣优惠券
        List<Voucher> discountVoucherVec = mVoucherList.Where(voucher1 => voucher1.isAbleUsed.Equals(used) && voucher1.type.Equals("折扣券")).ToList();
        if (discountVoucherVec is { Count: > 0 })
        {
            List<OrderPro> prosVec = OrderManager.Get().GetPros();
            Voucher temp = discountVoucherVec[0];
            Map<string, string> extMap = new();
            extMap.Put("order_no", OrderManager.Get().GetOrder().getNo());
            VerifyCouponResult result = null;
            extMap.Put("no", temp.no);
            result = HttpRequester
                .PostSync<VerifyCouponResult>(
                    ApiClient
                        .VERIFY_COUPON_BY_NO_CPT,
                    extMap);

            if (result?.result == null)
            {
                throw new TaskException(
                    $"优惠券核销失败：{temp.name}", "1");
            }

            if (!result.IsSucceed())
            {
                throw new TaskException(
                    result.getErrMsg(), "1");
            }

            {
                // The same rate is set on every product line, so the discount covers the whole
                // order; a coupon price of 85 gives 85 / 100 = 0.85.
                foreach (OrderPro item in prosVec)
                {
                    // 这里的优惠券类的item.price变成百分比的需要转为小数
                    item.SetDiscountRate(DecimalUtils.Trim(temp.price, 2) / 100f, "优惠券折扣");
                }
            }

            // Totals are recounted only after every line has its new rate.
            OrderManager.Get().GetOrder().recountDiscountPrice();
        }

        // A scanned code takes priority over the search box text; with neither, no lookup is made
        // and the dialog just closes.
        if (((TextBox)crlSearch).Text.NotEmpty() || no.NotEmpty())
        {
            ParamsMap extMap = new ParamsMap().Put("no", no.NotEmpty() ? no : ((TextBox)crlSearch).Text).Put("order_no", mOrder.getNo()).Put("appid", "YOUR_APP_ID");

            // The lookup is asynchronous and Close runs right after it is started, so the callback
            // runs when the dialog has already been asked to close and reports through global
            // toasts.
            HttpRequester.Post<QueryCouponResult>(ApiClient.QUERY_COUPON_BY_NO_CPT, extMap, (data) =>
            {
                try
                {
                    if (!data.IsSucceed() || data.result == null)
                    {
                        throw new Exception("该券码不可用：" + data.getErrMsg());
                    }

                    voucher = data.result;

                    // Any exception thrown here skips UsedVoucher and its message is shown as a
                    // warning.
                    CouponUtils.isEnable(voucher, mOrder);
                }
                catch (Exception e)
                {
                    Toast.WaringGlobal(e.Message);
                    return;
                }

                UsedVoucher();
            }, (err) => { ToastWaring(err); });
        }

        Close();
    }

    protected override void OnClosed(EventArgs e)
    {
        mScanGunHelper?.Cancel();
        base.OnClosed(e);
    }

    /// <summary>
    /// Builds a coupon payment from the looked-up voucher and adds it to the order; every error
    /// becomes a warning toast rather than an exception.
    /// </summary>
    public void UsedVoucher()
    {
        try
        {
            if (voucher == null)
            {
                throw new Exception("错误的券");
            }

            PayMethod method = PayMethod.newVoucherPaymethod(voucher, mOrder.getNo(), true);

            string type = voucher.type;
            string packageId = voucher.package_proid;

            // For a package coupon the payment is worth one unit of the matching package product
            // at its original price, after any existing discount on that line has been cleared.
            if (!string.IsNullOrEmpty(type) && type.Equals("套餐券"))
            {
                OrderPro pro = mOrder.pro_list.FirstOrDefault(pro => pro.ProId.Equals(packageId) && pro.Type.Equals("套餐"));
                if (pro == null)
                {
                    throw new Exception("未找到套餐商品:" + voucher.name);
                }

                // Clearing the gift flag, discount and promotion difference first keeps the
                // package from being discounted twice, and the order totals are recounted before
                // the price is read.
                if (pro.HasDiscounts())
                {
                    pro.SetGift(false, "普通赠送");
                    pro.CancelDiscount();
                    pro.PromotionDiffPrice = 0;
                    mOrder.recountDiscountPrice();
                }

                method.price = pro.GetSingleOriginalPrice();
            }

            CouponUtils.CheckPriceAllow(voucher, mOrder);

            float unpaidPrice = mOrder.getUnpaidPrice();
            // 券面额大于未付金额时是否操作
            if (method.price.Gt(unpaidPrice) && unpaidPrice.Gt(0))
            {
                method.price = unpaidPrice;
            }

            // A coupon payment with the same card_no already on the order stops the add, so the
            // same code cannot be applied twice.
            if (mOrder.pay_list.Any(payMethod => payMethod.is_coupon && payMethod.card_no.Equals(method.card_no)))
            {
                return;
            }

            OrderManager.Get().AddPay(method);
        }
        catch (Exception e)
        {
            Toast.WaringGlobal(e.Message);
        }
    }

    /// <summary>
    /// Drops every coupon payment whose card_no matches a listed voucher, then closes; coupons
    /// entered by code are kept.
    /// </summary>
    public void OnClose()
    {
        // The loop walks a copy of pay_list, so payments can be removed while iterating.
        List<PayMethod> list = new List<PayMethod>(mOrder.pay_list);
        foreach (var pay in from pay in list
                 where pay.is_coupon
                 select pay)
        {
            foreach (Voucher voucher in mVoucherList.Where(voucher => pay.card_no.Equals(voucher.no)))
            {
                // Removal goes by payment name, not card number.
                OrderManager.Get().RemovePayByName(pay.name);
            }
        }

        Close();
    }

    protected override bool OnEscKeyDown()
    {
        OnClose();
        return true;
    }

    /// <summary>
    /// Empty text is left as is, a single character clears the box, and longer text loses its last
    /// character.
    /// </summary>
    public void BackSpace()
    {
        string text = ((TextBox)crlSearch).Text;
        int length = text.Length;
        var current = length;
        switch (current)
        {
            case <= 1:
            {
                if (current != 1)
                {
                    return;
                }

                ((TextBox)crlSearch).Clear();
                break;
            }
            default:
                ((TextBox)crlSearch).Text = text.Substring(0, length - 1);
                break;
        }
    }

    /// <summary>
    /// Letters, digits and '.' are typed into the search box from anywhere in the window and the
    /// event is consumed, so no other control receives them.
    /// </summary>
    protected override void OnPreviewTextInput(TextCompositionEventArgs e)
    {
        base.OnPreviewTextInput(e);
        string input = e.Text;
        if (Append(input))
        {
            e.Handled = true;
        }
    }

    private bool Append(string input, bool force = false)
    {
        if (force || InputUtils.isLetterOrDigit(input) || input.Equals("."))
        {
            ((TextBox)crlSearch).AppendText(input);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Toggles the highlighted voucher between available and used; unavailable or unknown states do
    /// nothing and skip the redraw.
    /// </summary>
    public void SetVoucherList()
    {
        object selectedItem = lvVoucherList.SelectedItem;
        if (!(selectedItem is Voucher voucher))
        {
            return;
        }
        // 检查符合折扣券使用的条件

        switch (voucher.isAbleUsed)
        {
            case unAbleUse:
                return;
            case ableUse:
            {
                // Only one discount coupon may be in use at a time.
                if (voucher.type.Equals("折扣券"))
                {
                    List<Voucher> discountVoucherVec = mVoucherList.Where(voucher1 => voucher1.isAbleUsed.Equals(used) && voucher1.type.Equals("折扣券")).ToList();
                    if (discountVoucherVec is { Count: > 0 })
                    {
                        Toast.WaringGlobal("不能同时使用多张折扣券");
                        return;
                    }
                }

                // A non-stacking voucher is refused if any voucher is already used; it does not
                // stop other vouchers from being added after it.
                if (voucher.overlay.Equals("不叠加"))
                {
                    List<Voucher> temp = mVoucherList.Where(voucher1 => voucher1.isAbleUsed.Equals(used)).ToList();
                    if (temp is { Count: > 0 })
                    {
                        Toast.WaringGlobal("当前优惠券不与其他优惠券同享");
                        return;
                    }
                }

                try
                {
                    // A false result or an exception from CouponUtils.isEnable stops the toggle;
                    // the exception's message is shown.
                    if (!CouponUtils.isEnable(voucher, mOrder, mVoucherList))
                    {
                        return;
                    }
                }
                catch (Exception e)
                {
                    Toast.WaringGlobal(e.Message);
                    return;
                }

                voucher.isAbleUsed = used;
                voucher.status = "已使用";
                // Discount coupons get no payment record here; their rate is applied later by
                // OnClickEnter.
                if (voucher.type.Equals("折扣券"))
                {
                    // 不需要添加支付记录
                }
                else
                {
                    OrderManager.Get().AddPay(PayMethod.newVoucherPaymethod(voucher, mOrder.getNo(), false));
                }

                break;
            }
            // Releasing a voucher removes its payment by name.
            case used:
                voucher.isAbleUsed = ableUse;
                voucher.status = "未使用";
                OrderManager.Get().RemovePayByName(voucher.name);
                break;
            default:
                return;
        }

        RefreShUi();
    }

    /// <summary>
    /// At index 0 or with no selection the highlight stays where it is; otherwise it moves up one
    /// row and scrolls to it.
    /// </summary>
    public void Up()
    {
        lvVoucherList.Focus();
        int start = lvVoucherList.SelectedIndex;
        switch (start)
        {
            case <= 0:
            {
                if (start != 0)
                {
                }

                break;
            }
            default:
            {
                start--;
                lvVoucherList.SelectedIndex = start;
                OnAutoScrollToCurrentItem(lvVoucherList, start);
                break;
            }
        }
    }

    /// <summary>
    /// Stops at the last row, so the highlight never wraps; with no selection (-1) it moves to row
    /// 0.
    /// </summary>
    private void Down()
    {
        if (!lvVoucherList.HasItems)
        {
            return;
        }

        lvVoucherList.Focus();
        int start = lvVoucherList.SelectedIndex;
        int count = lvVoucherList.Items.Count;
        if (start >= count - 1)
        {
            return;
        }

        if (start < count)
        {
            start++;
        }

        lvVoucherList.SelectedIndex = start;
        OnAutoScrollToCurrentItem(lvVoucherList, start);
    }

    /// <summary>
    /// Out-of-range or negative indices and a null list box are ignored, so callers may pass any
    /// index.
    /// </summary>
    public static void OnAutoScrollToCurrentItem(ListBox listBox, int index)
    {
        if (listBox?.Items == null)
        {
            return;
        }

        if (listBox.Items.Count <= index)
        {
            return;
        }

        if (index < 0)
        {
            return;
        }

        listBox.ScrollIntoView(listBox.Items[index]);
    }

    /// <summary>
    /// Returns the highest-priced voucher; with equal prices the earliest one wins, because only a
    /// strictly greater price replaces it. The list must not be empty.
    /// </summary>
    private static Voucher GetMaxPrice(IList<Voucher> list)
    {
        Voucher ab = list[0];
        foreach (var temp in list)
        {
            {
                if (ab.price.Trim(2) < temp.price.Trim(2))
                {
                    ab = temp;
                }
            }
        }

        return ab;
    }

    /// <summary>
    /// With no order or no member, zero and placeholder values are shown; the availability pass
    /// always runs afterwards.
    /// </summary>
    public void RefreShUi()
    {
        Order order = mOrder;
        if (order == null)
        {
            tbOrderPrice.Text = "总计金额: 0.00";
            tbUnpaidPrice.Text = "未付金额: 0.00";
            tbAllDiscountPrice.Text = "总计优惠: 0.00";
            tbCouponDiscountPrice.Text = "优惠券优惠: 0.00";
        }
        else
        {
            tbOrderPrice.Text = "总计金额: " + mOrder.getTotalPrice().Format();
            tbUnpaidPrice.Text = "未付金额: " + mOrder.getUnpaidPrice().Format();
            tbAllDiscountPrice.Text = "总计优惠: " + mOrder.getDiscountsPrice().Format();
            tbCouponDiscountPrice.Text = "优惠券优惠: " + mOrder.getCouponDiscountPrice().Format();
        }

        Member vip = mVip;
        if (vip == null)
        {
            tbMemberName.Text = "会员姓名: " + "无";
            tbMemberCardNo.Text = "会员卡号: " + "无";
            tbMemberCashBalance.Text = "会员余额: 0.00";
            tbMemberBonus.Text = "会员积分: 0.00";
            tbCouponCOunt.Text = "优惠券个数: 0";
        }
        else
        {
            int size = mVoucherList.Count;
            tbMemberName.Text = "会员姓名: " + vip.name;
            tbMemberCardNo.Text = "会员卡号: " + vip.getCardNo();
            tbMemberCashBalance.Text = "会员余额: " + vip.cash_balance;
            tbMemberBonus.Text = "会员积分: " + ((float)vip.bonus).Format();
            tbCouponCOunt.Text = "优惠券个数: " + ((float)size).Format();
        }

        IsAbleUsed();
    }

    /// <summary>
    /// Rebuilds each voucher's state from the order's payments, then sorts the list by price,
    /// highest first, and rebinds it.
    /// </summary>
    public void IsAbleUsed()
    {
        var voucherList = mVoucherList;

        // A voucher counts as used when a coupon payment matches both its name and its number.
        foreach (Voucher item5 in from pay in mOrder.pay_list
                                  where pay.is_coupon
                                  from voucher in voucherList.Where(voucher => pay.name.Equals(voucher.name) && pay.card_no.Equals(voucher.no))
                                  select voucher)
        {
            item5.isAbleUsed = used;
            item5.status = "已使用";
        }

        // Vouchers whose minimum spend is above the unpaid amount become unavailable, unless they
        // are already used. The others are set back to available.
        foreach (Voucher item3 in from voucher in voucherList
                                  where !voucher.isAbleUsed.Equals(used)
                                  select voucher)
        {
            if (item3.isAbleUsed.Equals(used))
            {
                continue;
            }

            if (item3.limit.Trim(2) > mOrder.getUnpaidPrice())
            {
                item3.isAbleUsed = unAbleUse;
                item3.status = "未使用";
            }
            else
            {
                item3.isAbleUsed = ableUse;
                item3.status = "未使用";
            }
        }

        var l = from pay in mOrder.pay_list
                where pay.is_coupon
                from voucher in voucherList
                select new
                {
                    pay,
                    voucher
                };

        // A voucher appears here once for each coupon payment with its name, and each pass gives
        // the same result.
        var q = (from entry in l
                 where entry.voucher.isAbleUsed.Equals(ableUse) && entry.pay.name.Equals(entry.voucher.name)
                 select entry.voucher).AsEnumerable();
        foreach (Voucher ab in q)
        {
            // Once as many same-named coupons as stack_num allows are applied, the voucher turns
            // unavailable.
            if (mOrder.getCouponDiscountCountByName(ab.name) < ab.stack_num)
            {
                ab.isAbleUsed = ableUse;
                ab.status = "未使用";
            }
            else
            {
                ab.isAbleUsed = unAbleUse;
                ab.status = "未使用";
            }
        }

        // 将集合重新排列
        List<Voucher> temp1 = new List<Voucher>();

        bool flag = true;
        // voucherList is the same list as mVoucherList, so this selection sort empties it while
        // filling temp1, e.g. prices 5, 10, 10 become 10, 10, 5.
        if (voucherList != null && voucherList.Count > 0)
        {
            while (flag)
            {
                Voucher temp2 = GetMaxPrice(voucherList);
                temp1.Add(temp2);
                voucherList.Remove(temp2);

                if (voucherList.Count <= 0)
                {
                    flag = false;
                }
            }
        }

        // The emptied list is refilled in sorted order, so the caller's list reference sees the
        // new order too.
        mVoucherList.Clear();
        mVoucherList.AddRange(temp1);
        lvVoucherList.ItemsSource = mVoucherList;
        lvVoucherList.Items.Refresh();
    }
}
