/*
 * Console entry point. It initializes the platform, waits for initialization to report finish,
 * registers seven tasks by name, preloads them, and then loops reading names from standard input.
 * A name that matches a key calls that task's Start, "AbcpStopTest" ends the loop and exits, and
 * any other input only reprints the menu.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using static Ride.abcp.api.AbcpInvoke;

namespace Ride.abcp.task
{
    internal static class CSharpDemo
    {
        private static string appId = "YOUR_APP_ID";
        private static string appVersion = "2.0.0.3";

        /// <summary>
        /// Keeps reading until a non-empty line arrives, so pressing Enter alone is ignored.
        /// </summary>
        private static string readLine()
        {
            string result;
            do
            {
                result = System.Console.ReadLine();
            } while (result.Length == 0);
            return result;
        }

        private static JObject JObjectParse(string jstr)
        {
            JObject result = new JObject();
            try
            {
                var jobj = JToken.Parse(jstr);
                if (jobj.Type == JTokenType.Object)
                {
                    result = (JObject)jobj;
                }
            }
            catch (Exception)
            {
            }
            return result;
        }
        /// <summary>
        /// Set only by the init finish callback; Main spins on it before touching any task.
        /// </summary>
        private static bool mIsinitFinished = false;
        /// <summary>
        /// Keys are the names typed at the console. The SKU key maps to ShowSkuAbcpTask, so that
        /// key and its class name differ.
        /// </summary>
        private static Dictionary<string, AbcpTask> msMapAbcpTaskg = new Dictionary<string, AbcpTask>();

        [STAThread]
        static void Main()
        {
            // 获取平台位数
            if (IntPtr.Size == 4)
            {
                System.Console.WriteLine("### process-32-bit lauch!");
            }
            else if (IntPtr.Size == 8)
            {
                System.Console.WriteLine("### process-64-bit lauch!");
            }
            else
            {
                System.Console.WriteLine("### process-??-bit lauch!");
                System.Console.WriteLine("### NOT invalid platform!");
                System.Environment.Exit(0);
            }
            // ANSI编码
            JObject initOption = new JObject();
            initOption.Add("encode_sys_ansi", 1);

            // 1. init
            System.Console.WriteLine("start ==> [init]");
            AbcpInit(appId, appVersion, initOption.ToString(),
                 (int code, string subCode, string subMsg, string result) =>
                 {
                     System.Console.Out.WriteLine("process: [{0}:{1}] ", code, subCode);
                 },
                 (int code, string subCode, string subMsg, string result) =>
                 {
                     System.Console.Out.WriteLine("finish: [{0}:{1} {2} {3}] ", code, subCode, subMsg, result);
                     mIsinitFinished = true;
                 });

            // Busy-waits and yields the thread on each pass, so no task is registered or preloaded
            // before init reports finish. If the finish callback never runs, Main never leaves
            // this loop.
            while (!mIsinitFinished)
            {
                System.Threading.Thread.Yield();
            }

            msMapAbcpTaskg["AbcpTaskShowBoothView"] = new AbcpTaskShowBoothView();
            msMapAbcpTaskg["AbcpTaskComonSmile"] = new AbcpTaskComonSmile();
            msMapAbcpTaskg["AbcpTaskMemberCard"] = new AbcpTaskMemberCard();
            msMapAbcpTaskg["AbcpTaskPosDragonflyFaceVerify"] = new AbcpTaskPosDragonflyFaceVerify();
            msMapAbcpTaskg["AbcpTaskPosDragonflyMemberCard"] = new AbcpTaskPosDragonflyMemberCard();
            msMapAbcpTaskg["AbcpTaskPosDragonflyPayResult"] = new AbcpTaskPosDragonflyPayResult();
            msMapAbcpTaskg["AbcpTaskPosDragonflySKU"] = new ShowSkuAbcpTask();
            foreach (var abcpTask in msMapAbcpTaskg)
            {
                // Each registered task's Preload runs once, in dictionary enumeration order,
                // before the menu first appears.
                abcpTask.Value.Preload();
            }
            while (true)
            {
                foreach (var name in msMapAbcpTaskg)
                {
                    System.Console.WriteLine("### {0}", name.Key);
                }
                System.Console.WriteLine("### AbcpStopTest");
                var strInput = readLine();
                // The comparison is exact and case-sensitive, so "abcpstoptest" is treated as an
                // unknown name and the menu is shown again.
                if ("AbcpStopTest" == strInput)
                {
                    break;
                }

                if (msMapAbcpTaskg.ContainsKey(strInput))
                {
                    // A matching name starts its task again on every entry; nothing here tracks
                    // whether it is already running.
                    msMapAbcpTaskg[strInput].Start();
                }
            }

            System.Console.WriteLine("### process exit!");
            System.Environment.Exit(0);
        }
    }
}
