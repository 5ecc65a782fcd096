/*
 * Plain container for receipt branding: a top logo, a bottom image and text, and an advertising
 * picture URL and text, all strings with no defaults.
 */
namespace Ride.module.shop.model
{
    public class TicketConfig
    {
        public string ticket_top_logo { get; set; }
        public string ticket_bottom_img { get; set; }
        public string ticket_bottom_text { get; set; }
        public string ticket_ad_pic_url { get; set; }
        public string ticket_ad_text { get; set; }
    }
}
