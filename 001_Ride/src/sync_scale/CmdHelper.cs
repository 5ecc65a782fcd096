using System.Diagnostics;

namespace Ride.sync_scale
{
    public class CmdHelper
    {
        /// <summary>
        ///     cmd.exe 路径
        /// </summary>
        private static string CmdPath = @"C:\Windows\System32\cmd.exe";

        /// <summary>
        ///     运行CMD命令
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="output"></param>
        public static void RunCmd(string cmd, out string output)
        {
            // Trailing '&' is stripped first so the appended "&exit" never forms "&&exit", and
            // cmd.exe ends after the command, letting ReadToEnd return.
            cmd = cmd.Trim().TrimEnd('&') + "&exit";
            using (var p = new Process
            {
                StartInfo =
                {
                    FileName = CmdPath,
                    UseShellExecute = false,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                }
            })
            {
                p.Start();
                p.StandardInput.WriteLine(cmd);
                // Setting AutoFlush after WriteLine still flushes nothing pending, but the input
                // stream stays open until the process ends.
                p.StandardInput.AutoFlush = true;
                // stderr is drained asynchronously while stdout is read, so a command writing a lot
                // to stderr cannot fill that pipe and stall before exit.
                p.BeginErrorReadLine();
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                p.Close();
            }
        }
    }
}
