/*
 * Keeps the settings and data files for one kind of scale under the program's
 * sync_scale\extend\bls folder. Get and Set read and write keys of BLSConfig.ini through the
 * Windows profile-string functions. SetInfoToScale and SetInfoToHK each overwrite one text file in
 * the BLSPLUFile subfolder (PLUData.txt or hk.txt) with the text they are given. Every path is
 * rebuilt from AppDomain.CurrentDomain.BaseDirectory on each call, so the files follow the
 * program's folder rather than the working directory. The methods share no other state and need no
 * call order.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Ride.sync_scale
{
    /// <summary>
    ///告诉低压称商品价格的时候，可能会出现以下几种情况：

    ///1商品delete操作，生成PLUData.txt(仅仅删除商品的指令)复制到文件夹内 

    ///2商品add操作，生成PLUData.txt(仅仅包含add一条商品的指令)复制到文件夹内 

    ///3商品的编辑操作, 生成PLUData.txt(仅仅包含update商品的指令)复制到文件夹内 

    ///4咖啡功能，新生成hk.txt文件(仅仅包含咖啡机的信息)
    /// </summary>
    static class BLSScaleInfoUtile
    {
        /// <summary>
        /// Writes val under key in the given section, creating the section or key when absent; the
        /// returned status is not checked by Set.
        /// </summary>
        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString", CharSet = CharSet.Auto)]
        public static extern long WritePrivateProfileString(string section,
                                                            string key,
                                                            string val,
                                                            string filepath);

        [DllImport("kernel32", EntryPoint = "GetPrivateProfileString", CharSet = CharSet.Auto)]
        public static extern long GetPrivateProfileString(string section,
                                                           string key,
                                                           string strDefault,
                                                           StringBuilder retVal,
                                                           int size,
                                                           string filePath);

        //从ini文件中，将指定的Section名称中的Key的值读出，如果Key不存在则返回默认值def。
        //参数：name 欲获取的项名 def 默认值 sect 欲在其中查找关键字的节名
        //ini文件为程序目录下的 sync_scale\extend\bls\BLSConfig.ini。
        public static string Get(string name, string def = "", string sect = "RESULT")
        {
            // The buffer holds 1536 characters, and its Capacity is passed as the size below, so a
            // longer stored value comes back cut to fit.
            StringBuilder temp = new StringBuilder(256 * 6);


            var appBasic = AppDomain.CurrentDomain.BaseDirectory;
            var currPath = appBasic + @"sync_scale\extend\bls\BLSConfig.ini";


            // The returned character count is ignored, and a missing file or a missing key both
            // yield def, so Get cannot tell the two apart.
            GetPrivateProfileString(sect, name, def, temp, temp.Capacity, currPath);
            return temp.ToString();
        }
        //写入指定的Section的Key的值，如果之前不存在则在指定的Section中新增一行Key=val
        //参数：name 项名 val 要写入的值 sect 在其中写入关键字的节
        //ini文件为程序目录下的 sync_scale\extend\bls\BLSConfig.ini。
        public static void Set(string name, string val, string sect = "SETTING")
        {
            var appBasic = AppDomain.CurrentDomain.BaseDirectory;
            var currPath = appBasic + @"sync_scale\extend\bls\BLSConfig.ini";
            WritePrivateProfileString(sect, name, val, currPath);

        }



        public static bool SetInfoToScale(string info)
        {
            var appBasic = AppDomain.CurrentDomain.BaseDirectory;
            var dataFile = appBasic + @"sync_scale\extend\bls\BLSPLUFile\PLUData.txt";

            try
            {
                // Replaces the whole file each time, and Encoding.UTF8 makes WriteAllText put a
                // byte-order mark at the start.
                File.WriteAllText(dataFile, info, Encoding.UTF8);
            }
            catch (Exception)
            {
                // Any failure, such as a missing BLSPLUFile folder or a locked file, is reported
                // only as false.
                return false;
            }
            return true;

        }
        public static bool SetInfoToHK(string info)
        {
            var appBasic = AppDomain.CurrentDomain.BaseDirectory;
            var dataFile = appBasic + @"sync_scale\extend\bls\BLSPLUFile\hk.txt";
            try
            {
                File.WriteAllText(dataFile, info, Encoding.UTF8);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

    }
}
