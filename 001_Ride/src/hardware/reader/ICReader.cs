/*
 * Wraps a native contactless card reader library. ICReader opens the device once through Init,
 * then ReadCardId checks the device status, reads the card serial and returns it as text. Both
 * methods lock on the instance and share the device handle and the IsInit flag. A failed status
 * check closes the device and clears both, so Init must run again before reads can succeed.
 * ICReaderDll holds the raw StdCall imports; ICReader uses six of them: rf_init, rf_beep,
 * rf_get_status, rf_card, hex_a and rf_exit.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Ride.util;

namespace Ride.hardware.reader {
    public class ICReader {
        /// <summary>
        /// -1 means closed; Init counts only a positive value returned by rf_init as an open
        /// device.
        /// </summary>
        private int icdev = -1; /*通讯设备标识符*/

        /// <summary>
        /// Receives the card serial from rf_card; hex_a then reads its first 4 bytes.
        /// </summary>
        private byte[] snr = new byte[5];
        /// <summary>
        /// Last status code from the DLL; both checks in ReadCardId treat zero as success.
        /// </summary>
        private int st;

        /// <summary>
        /// Makes Init skip rf_init until ReadCardId resets it after a status failure.
        /// </summary>
        private bool IsInit { get; set; }

        /**
         * 初始化
         */
        public bool Init() {
            // Locking on the instance serializes this with ReadCardId, so a read cannot run while
            // the handle is being opened.
            lock (this) { 
                if (!IsInit) {
                    // Port 0 at 9600 baud. A non-positive return is kept in icdev, so ReadCardId
                    // later reports the device as not connected.
                    icdev = ICReaderDll.rf_init(0, 9600);
                    if (icdev > 0) {
                        Beep();
                        IsInit = true;   
                    } else
                    {
                        IsInit = false;
                    }
                }
                // Once opened, further calls skip rf_init and return the cached true.
                return IsInit;   
            }
        }

        /// <summary>
        /// Takes no lock and uses whatever icdev currently holds. Exceptions from the DLL call, for
        /// example a missing library, are logged and swallowed, so a beep cannot make Init fail.
        /// </summary>
        public void Beep() {
            try {
                ICReaderDll.rf_beep(icdev, 25);
            }
            catch (Exception e) {
                LogHelper.Error(e, "ReaderDllBeepError");
            }
        }

        /// <summary>
        /// Returns the serial as 8 ASCII characters, or throws: not connected when icdev is not
        /// positive, read failed when rf_card returns non-zero, and device status error when
        /// rf_get_status returns non-zero.
        /// </summary>
        public string ReadCardId() {
            lock (this) {
                string resUID = "";
                if (icdev > 0) {
                    // Only the return code of rf_get_status is checked; the contents of this
                    // buffer are discarded.
                    byte[] pRLen = new byte[30];
                    st = ICReaderDll.rf_get_status(icdev, pRLen);
                    if (st == 0) {
                        st = ICReaderDll.rf_card(icdev, 0, snr);
                        if (st == 0) {
                            /* Mifare card processing*/
                            byte[] buffer = new byte[8];
                            // Turns the first 4 serial bytes into 8 characters, two per byte; for
                            // example, bytes 0x12 0x34 0x56 0x78 give "12345678".
                            ICReaderDll.hex_a(snr, buffer, 4);
                            return Encoding.ASCII.GetString(buffer); 
                        }

                        throw new Exception("读取失败");
                    }

                    // A failed status check closes the handle and clears icdev and IsInit. The
                    // next Init then reopens the device instead of returning the cached true.
                    ICReaderDll.rf_exit(icdev);
                    icdev = -1;
                    IsInit = false;
                    throw new Exception("设备状态错误,请检查设备");
                }

                
                // Also reached when Init ran but rf_init returned zero or less.
                throw new Exception("设备未连接");
            }
        }
    }

    /// <summary>
    /// Static P/Invoke entry points. Every function except the converters a_hex and hex_a takes the
    /// icdev handle returned by rf_init.
    /// </summary>
    public class ICReaderDll {
        const string DLL_PATH = "extend/mwrf32.dll";

        public int icdev;

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern int rf_init(Int16 port, Int64 baud);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_exit(int icdev);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_beep(int icdev, int msec);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_get_status(int icdev,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 20)] byte[]
            state);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_load_key(int icdev,
            int mode,
            int secnr,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)]
            byte[] keybuff);


        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_load_key_hex(int icdev, int mode, int secnr,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)] byte[] keybuff);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 a_hex(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 12)] byte[]
            asc,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 12)] byte[]
            hex,
            int len);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 hex_a(
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[]
            hex,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 32)] byte[]
            asc,
            int len);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_reset(int icdev,
            int msec);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_request(int icdev,
            int mode,
            out UInt16 tagtype);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_anticoll(int icdev,
            int bcnt,
            out UInt32 snr);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_select(int icdev,
            UInt32 snr,
            out byte size);

        /// <summary>
        /// Writes the card serial into snr; ReadCardId passes mode 0 and converts 4 bytes of the
        /// result.
        /// </summary>
        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_card(int icdev,
            int mode,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 4)]
            byte[] snr);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_authentication(int icdev,
            int mode,
            int secnr);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_authentication_2(int icdev,
            int mode,
            int keynr,
            int blocknr);


        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_read(int icdev,
            int blocknr,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 18)]
            byte[] databuff);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_read_hex(int icdev,
            int blocknr,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 32)]
            byte[] databuff);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_write_hex(int icdev,
            int blocknr,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 32)]
            byte[] databuff);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_write(int icdev,
            int blocknr,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 16)]
            byte[] databuff);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_halt(int icdev);

        [DllImport(DLL_PATH, CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall,
            SetLastError = true)]
        public static extern Int16 rf_changeb3(int icdev,
            int sector,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)]
            byte[] keya,
            int B0,
            int B1,
            int B2,
            int B3,
            int Bk,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = 6)]
            byte[] keyb);
    }
}
