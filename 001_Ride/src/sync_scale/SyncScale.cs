/*
 * Holds one scale's settings and sync state as plain settable properties, plus the list of type
 * strings offered for selection. The ip-only constructor marks a newly found scale with the first
 * entry of that list.
 */
using System.Collections.Generic;

namespace Ride.sync_scale
{
    public class SyncScale
    {
        public string syncStatus { set; get; }
        public string create_time { set; get; }
        public string id { set; get; }
        public string ip { set; get; }
        public string last_version_id { set; get; }
        public string model { set; get; }
        public string name { set; get; }
        public string shop_id { set; get; }
        public string remark { set; get; }
        public string status { set; get; }
        public int sync_original_price { set; get; }
        public string sync_time { set; get; }
        public string type { set; get; }
        public int version { set; get; }
        public string newest_version_id { set; get; }
        public int succCount { set; get; }
        /// <summary>
        /// New instances start with this offline status string and with loding at 0.
        /// </summary>
        public string online_status { set;  get; } = "离线";
        public int loding { set; get; } = 0;

        /// <summary>
        /// Every entry after the first is a type string that SycnScaleApi.Imort dispatches on. The
        /// first entry is the one the ip constructor assigns, and Imort treats it as unsupported.
        /// </summary>
        private List<string> _typeList = new List<string>()
        {
            "未知设备",
            "佰伦斯原价传称",
            "佰伦斯实价传称",
            "托利多bPlus",
            "托利多RL00",
            "托利多bCOM",
            "顶尖",
            "大华",
            "容大",
            "壹佳一",
            "寺冈sm80-sm110",
            "寺冈sm110n",
        };

        public List<string> TypeList
        {
            get => _typeList;
            set => _typeList = value;
        }

        public SyncScale()
        {
            
        }

        public SyncScale(string ip)
        {
            this.ip = ip;
            this.type = "未知设备";
        }
    }
}
