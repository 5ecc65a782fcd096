    /*
     * Static wrappers over five log4net loggers looked up by name: info, error, warning, operation
     * records and ticket data. Each method checks the logger's level. Each either catches and
     * discards every exception itself or hands straight to one that does, so logging does not
     * throw into callers. Extra arguments are turned into JSON keyed by position. OpRecord
     * prefixes the current staff's name and number. The params overload of Warn puts the cause,
     * shop id, app version and device serial into one JSON object.
     */
    using System;
    using log4net;
    using Ride.module.shop;

namespace Ride.util
{
    public class LogHelper
    {
        /// <summary>
        /// 程序运行过程中的调试信息的输出
        /// </summary>
        private static readonly ILog Loginfo = LogManager.GetLogger("loginfo");

        /// <summary>
        /// 程序运行过程中的错误信息的输出
        /// </summary>
        private static readonly ILog Logerror = LogManager.GetLogger("logerror");


        /// <summary>
        /// 异常状态信息
        /// </summary>
        private static readonly ILog LogWarn = LogManager.GetLogger("logwarn");

        /// <summary>
        /// 操作记录信息
        /// </summary>
        private static readonly ILog Recorder = LogManager.GetLogger("logOpRecord");

        /// <summary>
        /// 云打印信息
        /// </summary>
        private static readonly ILog LogTicket = LogManager.GetLogger("logTicket");

        public static void Info(string info)
        {
            // Passing null binds to the params array itself, so obj is null and no JSON line is
            // added.
            Info(info, null);
        }

        public static void Info(string info, params object[] obj)
        {
            try
            {
                if (Loginfo.IsInfoEnabled)
                {
                    // For example, Info("x", 5, null, "a") logs "x" followed by a JSON line with
                    // keys value1: and value3:. A null argument is left out but still uses up its
                    // position.
                    if (obj != null && obj.Length > 0) info += "\n" + Arr2Str(obj);

                    Loginfo.Info(info);
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void Error(Exception ex, string info = "异常信息")
        {
            try
            {
                if (Logerror.IsErrorEnabled)
                {
                    Logerror.Error(info, ex);
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void Error(string ex)
        {
            // A plain message is wrapped in a new Exception, so it goes through the same error
            // call as real exceptions.
            Error(new Exception(ex), "异常信息");
        }

        public static void Warn(string warn, Exception ex = null)
        {
            try
            {
                if (LogWarn.IsWarnEnabled)
                {
                    LogWarn.Warn(warn, ex);
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void Warn(Exception ex, string warn)
        {
            Warn(warn, ex);
        }

        /// <summary>
        /// Argument keys here count from value0:, whereas Arr2Str used by Info and OpRecord starts
        /// at value1:.
        /// </summary>
        public static void Warn(string cause, params object[] obj)
        {
            try
            {
                if (!LogWarn.IsWarnEnabled) return;
                Map<string, string> mapData = new Map<string, string>();
                mapData.Put("cause", cause, KeyAlreadyExistAction.REPLACE);
                mapData.Put("shop_id", LocalData.Get("SHOP_ID", ""), KeyAlreadyExistAction.REPLACE);
                mapData.Put("version", AppInfo.getVerNo(), KeyAlreadyExistAction.REPLACE);
                mapData.Put("sn", DeviceUtils.getSN(), KeyAlreadyExistAction.REPLACE);
                if (obj != null)
                {
                    for (var i = 0; i < obj.Length; i++)
                    {
                        var arg = obj[i];
                        if (arg != null)
                            mapData.Put($"value{i}:", JsonUtils.ToJson(arg), KeyAlreadyExistAction.REPLACE);
                    }
                }

                LogWarn.Warn(JsonUtils.ToJson(mapData));
            }
            catch
            {
                // ignored
            }
        }
        
        public static void OpRecord(string op)
        {
            OpRecord(op, null);
        }

        public static void OpRecord(string op, params object[] obj)
        {
            try
            {
                if (Recorder.IsInfoEnabled)
                {
                    var tmp = "";
                    var staff = ShopConfigUtils.Get().GetCurStaff();
                    // Without a current staff, the record is just the operation text with no staff
                    // prefix.
                    if (staff != null)
                    {
                        tmp = "员工：" + staff.name + "，工号：" + staff.no + " \n";
                    }
                    tmp += op;
                    if (obj != null && obj.Length > 0)
                    {
                        tmp += "\n" + Arr2Str(obj);
                    }

                    Recorder.Info(tmp);
                }
            }
            catch
            {
                // ignored
            }
        }

        public static void Ticket(string data)
        {
            try
            {
                if (LogTicket.IsErrorEnabled)
                {
                    LogTicket.Info(data);
                }
            }
            catch
            {
                // ignored
            }
        }

        private static string Arr2Str(object[] obj)
        {
            if (obj == null || obj.Length <= 0) return "";
            Map<string, string> mapData = new Map<string, string>();
            // Keys are one-based positions, and a null argument is skipped while keeping the
            // numbering of later ones.
            for (var i = 0; i < obj.Length; i++)
            {
                var arg = obj[i];
                if (arg != null)
                    mapData.Put($"value{i + 1}:", JsonUtils.ToJson(arg), KeyAlreadyExistAction.REPLACE);
            }

            return JsonUtils.ToJson(mapData);
        }
    }
}
