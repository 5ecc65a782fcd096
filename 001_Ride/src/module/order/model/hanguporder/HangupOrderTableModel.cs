/*
 * Maps one hangup_order row. The two-argument constructor fills staff_no and content_json and
 * leaves id at zero.
 */
namespace Ride.module.order.model.hanguporder
{
    /// <summary>
    /// hangup_order 表的一行：店员号和该店员全部挂单的 JSON
    /// </summary>
    public class HangupOrderTableModel
    {
        public int id { get; set; }
        public string staff_no { get; set; }
        public string content_json { get; set; }

        public HangupOrderTableModel()
        {
        }

        public HangupOrderTableModel(string staffNo, string contentJson)
        {
            staff_no = staffNo;
            content_json = contentJson;
        }
    }
}
