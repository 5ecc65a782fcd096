/*
 * Shop record with identity, company, contact and industry fields; ShopConfigUtils persists it
 * under SHOP_DATA and reads its id and sn_no.
 */
using Ride.module.order.model;

namespace Ride.module.shop.model
{
    public class Shop
    {

        public string id { get; set; }

        public string company_id { get; set; }

        public string sn_no { get; set; }

        public string name { get; set; }

        public string user_id { get; set; }

        public string tel { get; set; }

        public string shop_tel { get; set; }

        public string industry { get; set; }
    }
}
