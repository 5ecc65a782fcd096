/*
 * Ticket print settings; every field, including flags and counts, is a string.
 */
namespace Ride.net.result
{
    public class TicketConfigModel
    {
        public string auto { get; set; }
        public string append { get; set; }
        public string loose_goods_show_num { get; set; }
        public string bottom_text { get; set; }
        public string extra_linefeed { get; set; }
    }
}
