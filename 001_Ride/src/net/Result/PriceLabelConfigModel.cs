/*
 * Price label print settings held as strings: template id, font sizes for price and member price,
 * direction and barcode options.
 */
using Ride.net.Result;

namespace Ride.net.result
{
    public class PriceLabelConfigModel
    {
        public string template_id { get; set; }
        public string print_price_font_size { get; set; }
        public string print_vip_price_font_size { get; set; }
        public string print_direction { get; set; }
        public string print_product_bar_code { get; set; }
        public string print_product_ZZ_type { get; set; }
    }
}
