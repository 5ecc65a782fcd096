/*
 * Process-wide static switches that select device and payment channel behaviour and testing
 * shortcuts. IsAutoUpdata reports whether any of four channel flags is set; with the initial
 * values shown, it returns true.
 */
using Ride.net.result;

namespace Ride.util
{
    public class Debug
    {
        public static bool debug = false;
        public static bool isBelveRio = false;
        public static bool isTianQue = false;
        public static bool isShouQianBa = false;
        public static bool isMeiKe = false;
        public static bool isSolteVo = false;
        public static bool isSyviRio = false;
        public static bool isLorvaNor = true;
        public static bool isTouchModel = false;
        public static bool isAiScaleTouch = true;
        public static MKResult MkResult;
        /// <summary>
        /// 展示vip支付 , 小票
        /// </summary>
        public static bool show_full_screen = !debug;
        /// <summary>
        /// Like show_full_screen above and psw_ignore below, this copies debug once, at type
        /// initialization, after debug is set. Changing debug later leaves these values unchanged.
        /// </summary>
        public static bool show_vice_screen = !debug;
        public static bool auto_login = false;
        public static bool psw_ignore = debug;
        public static bool mock_scale = false;
        public static bool Is_64bit = false;
        public static bool Is_Test = false;

        public static bool IsAutoUpdata()
        {
            return isBelveRio || isTianQue || isShouQianBa || isLorvaNor;
        }

    }
}
