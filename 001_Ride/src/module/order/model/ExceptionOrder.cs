/*
 * Stores one record with an integer id, order number, pay number, content and date. The
 * four-argument constructor fills every field but id; the empty one leaves them at their defaults,
 * with date an empty string.
 */
using Ride.module.database.dbhelper;

// ReSharper disable InconsistentNaming

namespace Ride.module.order.model
{
    public class ExceptionOrder
    {
        public int id { get; set; }
        public string no { set; get; }
        public string payNo { set; get; }
        public string content { set; get; }
        public string date { set; get; } = "";

        public ExceptionOrder(string data, string no, string payno, string date)
        {
            this.content = data;
            this.payNo = payno;
            this.date = date;
            this.no = no;
        }

        public ExceptionOrder()
        {
        }
    }
}
