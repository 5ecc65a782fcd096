/*
 * Builds an operation-log record. The typed constructor stamps it with a flag id, the staff's id
 * and number, the current time and date, and the device serial, and the three-argument form adds a
 * detail text.
 */
using System;
using Ride.util;

namespace Ride.module.shop.model
{
    public class OpLogModel
    {
        public string flag_id { get; set; }
        public string staff_id { get; set; }
        public string staff_no { get; set; }
        public string operate_type { get; set; }
        public string operate_detail { get; set; }
        public string operate_time { get; set; }
        public string date { get; set; }
        public string device_sn { get; set; }
        public int sync_flag { get; set; }

        public OpLogModel()
        {
        }

        public OpLogModel(string type,Staff staff) {
            // Seeding from a new Guid's hash keeps objects created at the same moment from sharing
            // a seed. Next excludes its upper bound, so rNum falls in 10000 to 99998. staff must
            // be non-null.
            Random r = new Random(Guid.NewGuid().GetHashCode());
            int rNum = r.Next(10000, 99999);
            flag_id= (DateUtils.getTimeStamp() + rNum).ToString()??"";

            operate_type = type;

            staff_id = staff.id;
            staff_no = staff.no;

            operate_time = DateUtils.GetCurFormatDate();

            date = DateUtils.FormatDate(DateTime.Now, "yyyy-MM-dd");

            device_sn = DeviceUtils.getSN();

        }

        public OpLogModel(string type, Staff staff,string detail) : this(type, staff)
        {
            operate_detail = detail;
        }

        public void setDetail(string detail)
        {
            operate_detail = detail;
        }

    }
}
