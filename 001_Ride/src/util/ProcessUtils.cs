/*
 * System helpers: checking whether a process with a given name exists, shutting down, starting the
 * scale key program from a path held in the 64-bit HKLM registry view, and testing whether a
 * registry key exists.
 */
using System.Diagnostics;
using System.Linq;
using System.Windows;
using Microsoft.Win32;

namespace Ride.util
{
    public static class ProcessUtils
    {
        //判断指定进程是否存在
        public static bool isRunning(string name)
        {
            // Any exception from the lookup is swallowed and reported as not running.
            try
            {
                Process[] pp = Process.GetProcessesByName(name);
                return pp.ToList().Count > 0;
            }
            catch
            {
            }

            return false;
        }

        public static void Shutdown()
        {
            // When Debug.debug is set only the application closes; otherwise shutdown -s -t 0
            // powers the machine off at once.
            if (Debug.debug)
            {
                Application.Current.Shutdown();
            }
            else
            {
                Process.Start("shutdown", "-s -t 0");
            }
        }

        public static void RestartScaleKey()
        {
            RegistryKey Key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey("SOFTWARE\\\\Mettler Toledo\\\\MTScaleKey");

            // If the key is missing, Key?.GetValue yields null and the path becomes just
            // "/MTScaleKey.exe".
            FileUtils.OpenFile(Key?.GetValue("Path") + "/MTScaleKey.exe");
        }

        public static bool CheckRegIsExist(string path)
        {
            RegistryKey Key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64)
                .OpenSubKey(path);
            return Key != null;
        }
    }
}
