/*
 * File helpers built on System.IO and Process: opening a file through Process.Start, deleting a
 * single file, and copying a directory tree recursively. OpenFile and DeleteFile catch failures
 * and write them to the console, while CopyDir lets them reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Ride.util
{
    public class FileUtils
    {
        /// <summary>
        /// 打开文件
        /// </summary>
        /// <param name="filePath"></param>
        public static void OpenFile(string filePath, Action<string> errAction = null)
        {
            try
            {
                // Failures are reported to errAction, if one is given, and to the console, rather
                // than thrown.
                Process.Start(new ProcessStartInfo(filePath));
            }
            catch (Exception e)
            {
                errAction?.Invoke(e.Message);
                Console.WriteLine(e);
            }
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="absPath"></param>
        public static void DeleteFile(string absPath)
        {
            try
            {
                var info = new FileInfo(absPath);
                // A missing path returns without doing anything. This includes a path that names a
                // directory, for which FileInfo.Exists is false.
                if (!info.Exists || info.Attributes == FileAttributes.Directory)
                {
                    return;
                }
                info.Delete();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }


        /// <summary>
        /// 复制文件夹同时拷贝文件夹中的文件
        /// </summary>
        /// <param name="srcPath">原始路径</param>
        /// <param name="aimPath">目标文件夹</param>
        public static void CopyDir(string srcPath, string aimPath)
        {
            // An empty aimPath throws when its last character is read. The rethrow below passes
            // that error, and any copy error, to the caller; files already copied stay in place.
            try
            {
                // 检查目标目录是否以目录分割字符结束如果不是则添加之
                if (aimPath[aimPath.Length - 1] != Path.DirectorySeparatorChar)
                    aimPath += Path.DirectorySeparatorChar;
                // 判断目标目录是否存在如果不存在则新建之
                if (!Directory.Exists(aimPath))
                    Directory.CreateDirectory(aimPath);
                // 得到源目录的文件列表，该里面是包含文件以及目录路径的一个数组
                var fileList = Directory.GetFileSystemEntries(srcPath);
                //遍历所有的文件和目录
                foreach (var file in fileList)
                {
                    //先当作目录处理如果存在这个目录就递归Copy该目录下面的文件

                    if (Directory.Exists(file))
                    {
                        // Each subdirectory is copied by recursion into a target folder of the
                        // same name under aimPath.
                        CopyDir(file, aimPath + Path.GetFileName(file));
                    }
                    //否则直接Copy文件
                    else
                    {
                        // An existing file at the target path is overwritten.
                        File.Copy(file, aimPath + Path.GetFileName(file), true);
                    }
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
