/*
 * Reads and writes string settings in an INI file in the 32-bit system folder, using the Win32
 * private-profile functions; the default section is "app". The file path is built the same way in
 * both methods.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;


namespace Ride.util
{
	//配置文件操作类
    internal class Config
    {
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        public static extern long WritePrivateProfileString(string section, string key, string val, string filepath);
        [DllImport("kernel32", CharSet = CharSet.Auto)]
        private static extern long GetPrivateProfileString(string section, string key, string strDefault, StringBuilder retVal, int size, string filePath);

        public static string get(string name, string def = "", string sect = "app")
        {
            // The buffer holds 1536 characters; a longer value is cut off by
            // GetPrivateProfileString.
            StringBuilder temp = new StringBuilder(1536);
            string parentFileFile = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
            string inifile = parentFileFile + "\\lorsalia_pos_config.ini";

            // If the key or file is missing, the def argument is copied into the buffer and
            // returned.
            GetPrivateProfileString(sect, name, def, temp, temp.Capacity, inifile);
            return temp.ToString();
        }
        public static void set(string name, string val, string sect = "app")
        {
            string parentFileFile = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
            string inifile = parentFileFile + "\\lorsalia_pos_config.ini";

            WritePrivateProfileString(sect, name, val, inifile);
        }
    }
}
