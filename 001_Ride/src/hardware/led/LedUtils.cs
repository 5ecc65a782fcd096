/*
 * Connects order events to the LED display through a lazily created single instance.
 * RegisterEventWatcher must be called before any events arrive. Most order changes go through
 * ShowTotal, which defers the work through TaskManager.CoverTask. Show works out the port and baud
 * rate and queues a task on TaskManager's "led" stack. That task rebuilds the Led when the
 * settings changed, then calls Display. A new payment shows its own amount. A finished order shows
 * change or the paid amount after 500 ms. A cleared order shows "0.00".
 */
using System.IO.Ports;
using Ride.module.order;
using Ride.module.order.@event;
using Ride.module.setting;
using Ride.module.runnable;

using Ride.util;

namespace Ride.hardware.led
{
    public class LedUtils : OrderEventWatcher
    {
        private static LedUtils mInstance;

        /// <summary>
        /// Creates the instance on the first call and returns the same one afterwards.
        /// </summary>
        public static LedUtils Get() => mInstance ?? (mInstance = new LedUtils());

        Led led = null;
        string ledPort = null;
        string ledBaudRate = null;

        /// <summary>
        /// If either setting is empty, no Led is built here; Show creates one later once both
        /// settings are present.
        /// </summary>
        private LedUtils()
        {
            string port = GlobalSetting.Get().DeviceSetting.LedPort;
            string baudRate = GlobalSetting.Get().DeviceSetting.LedBaudRate;
            if (port.IsEmpty() || baudRate.IsEmpty()) return;
            // Stop bits and data bits are fixed at One and 8; the baud rate text is converted with
            // ParseInt.
            this.led = new Led(port, baudRate.ParseInt(), StopBits.One.ToString(), 8);
            this.ledPort = port;
            this.ledBaudRate = baudRate;
        }

        public void RegisterEventWatcher()
        {
            OrderEventBus.Get().Register(this);
        }

        /// <summary>
        /// Incremented on every Show call, including calls that then return early because settings
        /// are missing.
        /// </summary>
        private int index = 0;

        public void Show(string content, ShowType type, string port = null, string baudRate = null)
        {
            index++;

            // A port or baud rate passed by the caller, as Test does, takes precedence; an empty
            // value falls back to the device settings.
            if (port.IsEmpty())
                port = GlobalSetting.Get().DeviceSetting.LedPort;

            if (baudRate.IsEmpty())
                baudRate = GlobalSetting.Get().DeviceSetting.LedBaudRate;


            // With no display configured, nothing is queued.
            if (port.IsEmpty() || baudRate.IsEmpty()) 
                return;


            // port, baudRate, content and type are captured by the lambda, so the task uses the
            // values resolved at call time even if the settings change before it runs.
            TaskManager.Get().Add2Stack(new module.runnable.task.result.SimpleTask(() =>
            {
                // led is created again when the port or baudRate differs from the one it was
                // created with, including those from Test.
                if (this.led == null || port != this.ledPort || baudRate != this.ledBaudRate)
                {
                    this.led = new Led(port, baudRate.ParseInt(), StopBits.One.ToString(), 8);
                    this.ledPort = port;
                    this.ledBaudRate = baudRate;
                }

                this.led.Display(content, type);
            }), "led", 50);
        }

        public void OnMemberLogin(module.member.model.Member member)
        {
            ShowTotal();
        }

        public void OnMemberLogout(module.member.model.Member member)
        {
            ShowTotal();
        }

        public void OnAddedPro(module.order.model.OrderPro pro)
        {
            ShowTotal();
        }

        public void OnDelPro(module.order.model.OrderPro pro)
        {
            ShowTotal();
        }

        public void OnEditPro(module.order.model.OrderPro pro)
        {
            ShowTotal();
        }

        /// <summary>
        /// Shows the price of the payment just added in Recive mode, not the order total.
        /// </summary>
        public void OnAddPayMethod(module.order.model.PayMethod payMethod)
        {
            Show(DecimalUtils.Format(payMethod.price),
                ShowType.Recive);
        }

        public void OnOrderDataChanged()
        {
            ShowTotal();
        }

        /// <summary>
        /// The total is read inside the callback, so the display shows the order's real price when
        /// the task runs, not when the event fired.
        /// </summary>
        private void ShowTotal()
        {
            TaskManager.CoverTask(() =>
            {
                Show(DecimalUtils.Format(OrderManager.Get().GetOrder().getRealPrice()),
                    ShowType.Total);
            }, 200, "led");
        }

        public void OnPreFinish(module.order.model.Order order)
        {
        }

        /// <summary>
        /// After a 500 ms delay, an order with change_price above zero shows its change in Change
        /// mode; for example 5.5 shows as change. Otherwise it shows getPayTypePrice in Recive
        /// mode.
        /// </summary>
        public void OnFinish(module.order.model.Order order)
        {
            int localIndex = index;
            TaskManager.PostDelay(() =>
            {
                if (order.change_price > 0)
                {
                    Show(order.change_price.Format(),
                        ShowType.Change);
                }
                else
                {
                    Show(order.getPayTypePrice().Format(),
                        ShowType.Recive);
                }
            }, 500, true);
        }

        /// <summary>
        /// A cleared order shows the fixed text "0.00" in Clear mode.
        /// </summary>
        public void OnClear(module.order.model.Order order)
        {
            Show("0.00", ShowType.Clear);
        }

        public void OnManualClear(module.order.model.Order order)
        {
            
        }

        public void OnPayError(module.order.model.PayMethod payMethod, string msg)
        {
            
        }

        public void OnUnregister(OrderEventWatcher watcher)
        {
        }

        /// <summary>
        /// Because Test passes its own port and baud rate, the queued task rebuilds the Led
        /// whenever they differ from the cached ones, then shows "111111" as a total.
        /// </summary>
        public void Test(string port, string baudRate)
        {
            Show("111111", ShowType.Total, port, baudRate);
        }


    }
}
