using System.ComponentModel;
using Ride.util;

namespace Ride.module.order.model
{
    /// <summary>
    /// One payment of an order being refunded: price is what was paid with it, refund_price what
    /// goes back through it. RefundPrice is the refund as the list shows and edits it.
    /// </summary>
    public class RefundPay : INotifyPropertyChanged
    {
        public string order_no { get; set; }
        public string name { get; set; }
        public string type { get; set; }
        public string pay_no { get; set; }
        public string card_no { get; set; }
        public int direct_payment { get; set; }
        public float price { get; set; }
        public float refund_price { get; set; }

        public string RefundPrice
        {
            get => DecimalUtils.Format(refund_price);
            set
            {
                refund_price = DecimalUtils.Trim(value, 2);
                OnPropertyChanged("RefundPrice");
            }
        }

        public RefundPay()
        {
        }

        public RefundPay(PayMethod payMethod)
        {
            order_no = payMethod.order_no;
            name = payMethod.name;
            type = payMethod.type;
            pay_no = payMethod.pay_no;
            card_no = payMethod.card_no;
            direct_payment = payMethod.direct_payment;
            price = payMethod.price;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
