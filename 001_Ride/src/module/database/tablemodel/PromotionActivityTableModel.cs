/*
 * Row shape with an integer id and a string content; the one-argument constructor sets only
 * content, leaving id 0.
 */
using System.Data.Common;

namespace Ride.module.database.tablemodel
{
    public class PromotionActivityTableModel
    {
        public int id { get; set; }

        public string content { get; set; }

        public PromotionActivityTableModel( string data)
        {
            this.content = data;
        }
        public PromotionActivityTableModel()
        {

        }
    }
}
