/*
 * Two plain records for orders kept offline: each pairs an order number with a content string and
 * a date that starts empty; OffLineOrder adds a manual-confirm flag, OffLineOrderToLocal an
 * integer status.
 */
namespace Ride.module.order.model
{
    public class OffLineOrder
    {
        public int id { get; set; }
        public string no { get; set; }

        public bool isManuallyAffirm;
        public string date { get; set; } = "";
        public string content { get; set; }

        /// <summary>
        /// The data argument is stored as content; id stays 0 and date stays empty.
        /// </summary>
        public OffLineOrder(string data, string no, bool isManuallyAffirm = false)
        {
            this.content = data;
            this.no = no;
            this.isManuallyAffirm = isManuallyAffirm;
        }

        public OffLineOrder()
        {

        }
    }

    public class OffLineOrderToLocal
    {

        public int id { get; set; }
        public string content { get; set; }
        public string no { get; set; }
        public string date { get; set; } = "";
        public int status{ get; set; }

        /// <summary>
        /// Status is 0 unless a value is given.
        /// </summary>
        public OffLineOrderToLocal(string data, string no,int status = 0)
        {
            this.content = data;
            this.no = no;
            this.status = status;
        }

        public OffLineOrderToLocal()
        {

        }
    }
}
