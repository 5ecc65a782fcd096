/*
 * Owns the single DiJieOsd, and other code reaches the overlay through it. init queues the native
 * init with a 50 ms delay. setIP stores the IP in LocalData under a key prefixed with the current
 * shop id and passes it to the overlay. setContent and setLineNum pass their calls on only when
 * Enable finds an IP set. SetEmpty drops the instance, so the next Get builds a new manager and a
 * new overlay with no IP. Release calls the overlay's exit.
 */
using Ride.module.runnable;
using Ride.module.shop;
using Ride.util;
using Ride.module.setting;

namespace Ride.hardware.osd
{
    public class OsdManager
    {
        private static OsdManager mInstance;

        public static OsdManager Get()
        {
            if (mInstance == null)
            {
                mInstance = new OsdManager();
            }
            return mInstance;
        }

        DiJieOsd mOsd;

        private OsdManager()
        {
            mOsd = new DiJieOsd();
        }

        public void init(string ip)
        {
            TaskManager.PostDelay(() => 
            {
                // The result is discarded; a failure shows up only in DiJieOsd's log.
                bool isInit = mOsd.init(ip);
            }, 50, true);

        }

        public bool Enable()
        {
            return mOsd != null && mOsd.enable();
        }

        /// <summary>
        /// mIP starts as null, so getIp loads the stored value on first use.
        /// </summary>
        private string mIP = null;

        public void setIP(string ip)
        {
            // A null IP is stored as an empty string, so getIp later returns "" instead of reading
            // LocalData again.
            if (ip == null) ip = "";
            // The key is specific to each shop; for example, shop id "12" gives the key
            // "12OSD_IP".
            string suffix = ShopConfigUtils.Get().GetShop().id;
            LocalData.Put(suffix + "OSD_IP", mIP = ip, 0);
            mOsd?.setIP(ip);
        }

        /// <summary>
        /// getIp only reads the stored value. It does not pass it to the overlay, so Enable stays
        /// false until setIP is called or init's queued task runs.
        /// </summary>
        public string getIp()
        {
            if (mIP == null)
            {
                string suffix = ShopConfigUtils.Get().GetShop().id;
                mIP = LocalData.Get(suffix + "OSD_IP", "");
            }

            return mIP ;
        }

        public void SetEmpty()
        {
            mInstance = null;
        }

        public void setContent(string content)
        {
            setContent(content, false);
        }

        public void setContent(string content, bool clear)
        {
            if (!Enable()) return;
            // The result passed to the callback is ignored.
            mOsd.setContent(content, clear, (Result result) =>
            {
            });
        }

        public void setLineNum(int num)
        {
            if (!Enable())
            {
                return;
            }
            mOsd.setLineNum(num);
        }

        public Osd GetOsd()
        {
            return mOsd;
        }

        public void Release()
        {
            mOsd.exit();
        }
    }
}
