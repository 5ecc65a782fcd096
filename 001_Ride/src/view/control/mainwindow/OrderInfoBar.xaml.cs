/*
 * Shows totals for the current order and a summary of the last finished order, and can reprint
 * that last order. Refresh takes the order to display, with null meaning an empty cart.
 * RefreshLastOrder reads the shared Global.sLastOrderModel, which PrintLastOrder also uses. The
 * constructor calls both refresh methods once, so the bar starts in a defined state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Ride.module.order;
using Ride.module.order.model;
using Ride.module.runnable;
using Ride.module.runnable.task;
using Ride.module.setting;
using Ride.util;

namespace Ride.view.control.mainwindow
{
    public partial class OrderInfoBar : UserControl
    {
        public OrderInfoBar()
        {
            // A failure during construction is only written to the console, and the control stays
            // in whatever state it had reached.
            try
            {
                InitializeComponent();
                Refresh();
                RefreshLastOrder();
                // The check below matches a primary screen 800 wide and 600 tall, within one unit;
                // on such a screen the last-order texts get font size 12.
                double height = System.Windows.SystemParameters.PrimaryScreenWidth;
                double width = System.Windows.SystemParameters.PrimaryScreenHeight;
                if (Math.Abs(height - 800d) < 1d && Math.Abs(width - 600d) < 1d)
                {
                    tvLastOrder.FontSize = 12;
                    tvLastOrderFinishTime.FontSize = 12;
                }
            }
            catch(Exception e){
                Console.WriteLine(e);
            }
        }
        public void Refresh(Order? order = null)
        {
            if (order == null)
            {
                SetEmptyOrderInfo();
                return;
            }
            tvTotalPrice.Text = DecimalUtils.Format(order.getRealPrice());
            var discountPrice = order.getDiscountsPrice();
            // The discount label is hidden when the discount is zero or negative, but its text is
            // still set.
            tvDiscountPrice.Visibility = discountPrice > 0 ? Visibility.Visible : Visibility.Collapsed;
            tvDiscountPrice.Text = "优惠￥" + DecimalUtils.Format(discountPrice);
            tvOrderProCount.Text = DecimalUtils.Format(order.getOrderCount());
            tvOrderProNum.Text = DecimalUtils.Format(order.getProSum());
        }

        /// 刷新上一单
        public void RefreshLastOrder()
        {
            // The last order arrives as pre-formatted strings. Only the finish time is parsed by
            // DateUtils.FormatDate and reformatted as year-month-day hours:minutes:seconds.
            var lastOrderModel = Ride.global.Global.sLastOrderModel;
            if (lastOrderModel == null)
            {
                SetEmptyLastOrderInfo();
                return;
            }
            tvLastOrderTotalPrice.Text = lastOrderModel.total_price;
            tvLastOrderProCount.Text = lastOrderModel.pro_count;
            tvLastOrderDiscountPrice.Text = lastOrderModel.discount_price;
            tvLastOrderChangePrice.Text = lastOrderModel.change_price;
            tvLastOrderFinishTime.Text = DateUtils.FormatDate(lastOrderModel.finish_time).ToString("yyyy-MM-dd HH:mm:ss");
        }


        private void SetEmptyLastOrderInfo()
        {
            this.tvLastOrderFinishTime.Text = "--";
            this.tvLastOrderTotalPrice.Text = "--";
            this.tvLastOrderDiscountPrice.Text = "--";
            this.tvLastOrderProCount.Text = "--";
            this.tvLastOrderChangePrice.Text = "--";
        }
        private  void SetEmptyOrderInfo()
        {
            this.tvTotalPrice.Text = "0.00";
            this.tvDiscountPrice.Text = "";
            this.tvOrderProCount.Text = "0件";
            this.tvOrderProNum.Text = "0.00";
        }

        /// <summary>
        /// 打印上一单
        /// </summary>
        public void PrintLastOrder()
        {
            var lastOrderModel = Ride.global.Global.sLastOrderModel;
            if (lastOrderModel == null) return; 
            // Nothing is printed without print_data, even on the direct DLL path, which prints
            // print_data_str.
            if (lastOrderModel.print_data.IsEmpty()) return;

            // For one specific scale brand with a non-empty print_data_str, printing goes straight
            // through the ZkytPrint call on this thread; otherwise a reprint task is queued.
            if (GlobalSetting.Get().DeviceSetting.ScaleBrand.Equals("中科英泰")
                && lastOrderModel.print_data_str.NotEmpty())
            {
                Ride.hardware.printer.util.ZkytPrintDll.ZkytPrint(lastOrderModel.print_data_str);
            }else
            {
                // The stack key is "PrintLastOrderlpt" when a print type above zero is configured,
                // and "lpt" otherwise.
                var printType = GlobalSetting.Get().DeviceSetting.PrintType > 0 ? "PrintLastOrderlpt" : "lpt";
                TaskManager.Get().Add2Stack(new PrintTicketByPrintDataTask(lastOrderModel.print_data)
                {
                    mIsReprint = true
                }, printType);
            }
        }
    }
}
