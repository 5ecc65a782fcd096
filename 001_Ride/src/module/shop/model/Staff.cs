/*
 * Staff record with an id, a number, a name, a phone and the list of process permissions attached
 * to that staff member.
 */
using System.Collections.Generic;

namespace Ride.module.shop.model
{
    public class Staff
    {
        public string id { get; set; }
        public string no { get; set; }
        public string name { get; set; }
        public string tel { get; set; }
        public List<Auth> process_auth_list { get; set; }
    }
}
