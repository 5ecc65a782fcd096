/*
 * Drives a camera text overlay through the native DjOsdDll functions, for one stored IP on the
 * fixed port 6605. init stores the IP and calls initWfSDK, and a return of 1 counts as success.
 * setContent can queue a clear first, then queues a set call with the content's GB2312 byte
 * length. Clearing and setting the line count also run as tasks on TaskManager's "OSD" stack. When
 * Debug.Is_64bit is set, most methods return at once, so no native call is made. enable is true
 * once a non-empty IP is stored.
 */
using Ride.module.runnable;
using Ride.util;
using System;


namespace Ride.hardware.osd
{
    public class DiJieOsd : Osd
    {
        private string mIp;

        /// <summary>
        /// x and y stay at 10 and are passed as the position to every WFOSD_set call.
        /// </summary>
        private int x = 10;
        private int y = 10;

        public bool init(string ip)
        {
            // In a 64-bit process init reports success without calling into the native library.
            if (Debug.Is_64bit) return true;
            if (ip == null) return false;
            // The IP is stored before the native init, so enable becomes true even if the init
            // then fails.
            setIP(ip);
            int lResult = 0;
            // If the native call throws, lResult stays 0: the log shows 0 and init returns false.
            try
            {
                lResult = DjOsdDll.initWfSDK(ip, port());
            }
            catch (Exception e)
            {
                LogHelper.Warn("摄像头叠加初始化失败" + e.Message);
            }
            LogHelper.Info("osd 初始化结果：" + lResult);
            return lResult == 1;
        }

        public bool setIP(string ip)
        {
            if (Debug.Is_64bit) return true;
            mIp = ip;
            return true;
        }

        public void exit()
        {
            if (Debug.Is_64bit) return;
            DjOsdDll.exitWfSDK(mIp, port());
        }

        public bool setLineNum(int num)
        {
            if (Debug.Is_64bit) return true;
            Add2Task(() =>
            {
                DjOsdDll.WFOSD_setOsdDisplayLineNum(num);
            });
            return true;
        }

        public void setContent(string content, bool clear, Action<Result> callback)
        {
            if (Debug.Is_64bit) return;

            // With no IP the content is dropped and the callback is never invoked.
            if (!enable()) return;

            // The clear task is queued before the set task.
            if (clear)
            {
                clearContent(null);
            }

            Add2Task(() =>
            {
                // The length is counted in GB2312 bytes, not characters: "ab" gives 2, while two
                // Chinese characters give 4.
                int iLen = System.Text.Encoding.GetEncoding("GB2312").GetBytes(content).Length;
                short lResult = DjOsdDll.WFOSD_set(mIp, port(), content, iLen, x, y);
                callback?.Invoke(ParseCode(lResult));
            });
        }

        private static Result ParseCode(int ret)
        {
            if (Debug.Is_64bit) return Result.OK;
            // Only a native result of 1 is success; 0 or any other code maps to ERROR.
            if (ret == 1)
            {
                return Result.OK;
            }
            return Result.ERROR;
        }

        /// <summary>
        /// The callback is not used; the native clear receives the device serial from
        /// DeviceUtils.getSN as its third argument.
        /// </summary>
        public void clearContent(Action<Result> callback)
        {
            if (Debug.Is_64bit) return;

            Add2Task(() =>
            {
                DjOsdDll.WFOSD_clear(mIp, port(), DeviceUtils.getSN());
            });
        }

        public bool enable()
        {
            return !TextUtils.isEmpty(mIp);
        }

        public int port()
        {
            return 6605;
        }

        public void Add2Task(Action action)
        {
            if (Debug.Is_64bit) return;
            TaskManager.Get().Add2Stack(new module.runnable.task.result.SimpleTask(action), "OSD", 50);
        }
    }
}
