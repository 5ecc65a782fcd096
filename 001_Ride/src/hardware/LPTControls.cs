/*
 * Sends raw bytes to a printer through a Win32 file handle opened on a port name such as LPT1 or
 * COM1. Open stores the handle returned by CreateFile in iHandle. Write and WriteBt compare that
 * handle against -1 before calling WriteFile, and Close releases it. Text is converted to bytes
 * with the program's ticket encoding before it is written.
 */
using System;
using System.Runtime.InteropServices;
using Ride.global;

namespace Ride.hardware
{
    public class LPTControls
    {

        /// <summary>
        /// A zero-filled instance is passed to WriteFile; none of its fields are set or read.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct OVERLAPPED
        {
            private int Internal;
            private int InternalHigh;
            private int Offset;
            private int OffSetHigh;
            private int hEvent;
        }
        [DllImport("kernel32.dll", EntryPoint = "CreateFile")]
        static extern int CreateFile(string lpFileName,
            uint dwDesiredAccess,
            int dwShareMode,
            int lpSecurityAttributes,
            int dwCreationDisposition,
            int dwFlagsAndAttributes,
            int hTemplateFile
            );

        [DllImport("kernel32.dll", EntryPoint = "WriteFile")]
        static extern bool WriteFile(
            int hFile,
            Byte[] lpBuffer,
            int nNumberOfBytesToWrite,
            ref int lpNumberOfBytesWritten,
            ref OVERLAPPED lpOverlapped
            );
        [DllImport("kernel32.dll", EntryPoint = "CloseHandle")]
        static extern bool CloseHandle(int hObject);

        /// <summary>
        ///  句柄(需使用Win32的API CreateFile函数  handle=CreateFile("LPT1",0)得到该参数)
        /// </summary>
        private int iHandle;


        /// <summary>
        /// 端口
        /// </summary>
        private String port = "lpt1";

        public LPTControls(string port = "lpt1")
        {
            this.port = port;
        }

        /// <summary>
        /// 打开端口
        /// </summary>
        /// <returns></returns>
        public bool Open()
        {
            // 如果是使用并口则参数为LPT1 如果是用的COM则参数是COM1
            iHandle = CreateFile(port, 0x40000000, 0, 0, 3, 0, 0);
            // CreateFile returns -1 (INVALID_HANDLE_VALUE) on failure. The arguments ask for
            // GENERIC_WRITE access, no sharing and OPEN_EXISTING, so a port name that does not
            // exist fails instead of creating a file.
            if (iHandle != -1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// write data to LPT
        ///  返回的布尔值  True:数据成功发到打印机  False 发送错误
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public bool Write(String text)
        {
            // Characters outside Global.TICKET_ENCODING are lost in this conversion before the
            // bytes are sent.
            return Write(Global.TICKET_ENCODING.GetBytes(text));
        }

        /// <summary>
        /// write bytes to LPT
        ///  返回的布尔值  True:数据成功发到打印机  False 发送错误
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public bool Write(Byte[] bytes)
        {
            // When the handle is -1, this throws rather than returning false, so callers see an
            // open failure as an exception and a write failure as false.
            if (iHandle != -1)
            {
                return WriteBt(bytes);
            }
            else
            {
                throw new Exception("端口未打开!");
            }

        }

        public bool WriteBt(Byte[] mybyte)
        {
            if (iHandle != -1)
            {
                Int32 lnByteCount = 0;
                OVERLAPPED overA = new OVERLAPPED();
                // Only WriteFile's success flag is returned; the byte count in lnByteCount is not
                // compared with mybyte.Length.
                return WriteFile(iHandle, mybyte, mybyte.Length, ref lnByteCount, ref overA);
            }
            else
            {
                throw new Exception("端口未打开!");
            }
        }


        /// <summary>
        /// 关闭端口
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            // iHandle keeps its old value after closing, so call Open again before any further
            // write.
            return CloseHandle(iHandle);
        }
    }
}
