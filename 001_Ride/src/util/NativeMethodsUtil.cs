    /*
     * Exposes the Win32 PlaySound function from winmm.dll to managed code; CharSet.Auto lets the
     * marshaler choose the Unicode entry point on current Windows.
     */
    using System;
    using System.Runtime.InteropServices; // For DllImport
    namespace Ride.util
    {
        public class NativeMethodsUtil
        {
            [DllImport("winmm.dll", CharSet = CharSet.Auto)]
            public static extern bool PlaySound(string pszSound, IntPtr hMod, uint fdwSound);
        }
    }
