/*
 * Downloads a URL into a local file and returns its absolute path. Go chooses the directory
 * (download by default, created if missing) and the file name (taken from the URL path, or a
 * random 10-character string). It avoids overwriting by appending (1), (2) and so on, then copies
 * the response in 1 KB chunks. Release sets a flag that the copy loop checks between chunks. When
 * the flag is set, the finally block deletes the file.
 */
using Ride.util;
using System.IO;
using System.Net;
using Ride.net.util;

namespace Ride.module.runnable.task
{
    public class DownLoadTask : BaseTask<string>
    {
        public System.Action<long, long> Progress;
        private readonly FileMode _fileMode;
        private readonly string _url;
        private readonly string _parentPath;
        private readonly string _fileName;
        private string abs_path;
        private readonly string PARENT_DIRECTORY = "download";

        /// <summary>
        /// Set to DOWNLOADING at the start of Go and to COMPLETED in the finally block, whatever
        /// the outcome.
        /// </summary>
        private Status status = Status.PRE;

        /// <summary>
        /// Set by Release and read by the copy loop and the finally block.
        /// </summary>
        private bool released = false;

        public DownLoadTask(string url, string fileName = null, string parentPath = null,
            FileMode fileMode = FileMode.Create)
        {
            _url = url;
            _parentPath = parentPath;
            _fileMode = fileMode;
            _fileName = fileName;
        }

        protected override string Go()
        {
            var parentPath = _parentPath;
            var fileName = _fileName;
            if (string.IsNullOrEmpty(parentPath))
            {
                parentPath = PARENT_DIRECTORY;
            }
            if (!Directory.Exists(parentPath))
            {
                Directory.CreateDirectory(parentPath);
            }
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = GetFileName(_url);
            }
            // This path is relative. abs_path resolves it against the process's current working
            // directory at the time of the call.
            var filePath = parentPath + "/" + fileName;
            abs_path = Path.Combine(Directory.GetCurrentDirectory(), filePath);
            status = Status.DOWNLOADING;

            Stream dataStream = null;
            Stream fileStream = null;




            try
            {
                WebRequest request = WebRequest.Create(_url);
                WebResponse response = request.GetResponse();
                var totalLength = response.ContentLength;
                // Splits at the last dot of the relative path. For download/a.zip, the prefix is
                // download/a and the suffix is zip.
                int pointIndex = filePath.LastIndexOf(".");
                var fileSufStr = "";
                string fileInitialPathStr = fileName;
                if (pointIndex > 0)
                {
                    fileSufStr = filePath.Substring(pointIndex + 1, filePath.Length - pointIndex - 1);
                    fileInitialPathStr = filePath.Substring(0, pointIndex);
                }

                var flagNum = 0;
                // Tries numbered names until one is free. With a.zip and a(1).zip present,
                // download/a.zip becomes download/a(2).zip.
                while (File.Exists(filePath))
                {
                    flagNum++;
                    var ss = fileInitialPathStr + "(" + flagNum + ")." + fileSufStr;
                    if (!File.Exists(ss))
                    {
                        filePath = ss;
                    }

                }
                abs_path = Path.Combine(Directory.GetCurrentDirectory(), filePath);



                fileStream = new FileStream(filePath, _fileMode);
                dataStream = response.GetResponseStream();



                var srcBytes = new byte[1024];
                var hadRead = 0;
                var size = dataStream.Read(srcBytes, 0, srcBytes.Length);
                while (size > 0)
                {
                    // The flag is checked once per 1 KB chunk, so cancellation takes effect at the
                    // next read.
                    if (released)
                    {
                        Error("下载已取消");
                    }
                    fileStream.Write(srcBytes, 0, size);
                    hadRead += size;
                    size = dataStream.Read(srcBytes, 0, srcBytes.Length);
                }
            }
            catch (System.Exception)
            {
                throw;
            }
            finally
            {
                dataStream?.Close();
                fileStream?.Close();
                if (released)
                {
                    if (status == Status.DOWNLOADING)
                    {
                        if (!string.IsNullOrEmpty(abs_path))
                        {
                            FileUtils.DeleteFile(abs_path);
                        }
                    }
                }
                status = Status.COMPLETED;
            }
            return abs_path;
        }


        /// <summary>
        /// Strips the query string and takes the text after the last slash, so a URL ending in
        /// /files/app.zip?v=2 gives app.zip. A URL ending in a slash, or with no slash after
        /// position 0, gets a random 10-character name.
        /// </summary>
        private string GetFileName(string url)
        {
            int queryIndex = url.IndexOf("?");
            if (queryIndex >= 0)
            {
                url = url.Substring(0, queryIndex);
            }
            int dotIndex = url.LastIndexOf("/");
            var intactFileName = "";
            if (dotIndex > 0)
            {
                intactFileName = url.Substring(dotIndex + 1, url.Length - dotIndex - 1);
            }
            if (string.IsNullOrEmpty(intactFileName))
            {
                intactFileName = PubParamUtils.getRandomStr(10);
            }

            return intactFileName;
        }


        /// <summary>
        /// Only sets the flag. A running Go stops at its next chunk and the finally block deletes
        /// the file.
        /// </summary>
        public void Release()
        {
            released = true;
        }
    }
}
