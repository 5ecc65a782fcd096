/*
 * One string property zd, marked as the entity key, defaulting to "1".
 */
using System.ComponentModel.DataAnnotations;
using System.Data.Common;

namespace Ride.module.database.tablemodel
{
    public class TestTable
    {
        [System.ComponentModel.DataAnnotations.Key]
        public string zd { get; set; } = "1";


    }
}
