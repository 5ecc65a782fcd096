/*
 * Holds an integer id and a string content; constructing from a string fills content and leaves id
 * 0.
 */
using System.Data.Common;

namespace Ride.module.database.tablemodel
{
    public class PromotionPlanTableModel
    {
        public int id { get; set; }

        public string content { get; set; }

        public PromotionPlanTableModel(string data)
        {
            this.content = data;
        }
        public PromotionPlanTableModel()
        {

        }
    }
}
