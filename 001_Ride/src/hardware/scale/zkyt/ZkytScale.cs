/*
 * Drives a scale through the native bindings, polled by a 200 ms timer. open writes the configured
 * port and baud into an XML file beside the native library, opens the device, and starts the
 * timer. Each tick reads into a shared buffer, guarded by a monitor on that buffer, and parses
 * only replies coded 240. It reports OnGet and then OnKeep or OnFloating, depending on whether the
 * weight matches the previous tick. close stops the timer, closes the device and drops the
 * listener.
 */
using HandyControl.Controls;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.util;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Xml.Linq;

namespace Ride.hardware.scale.zkyt
{
    public class ZkytScale : Scale
    {
        private bool mIsOpen = false;
        private StringBuilder receivedDataBuffer = new StringBuilder();

        private System.Timers.Timer staTimer;

        private bool mIsKeep;

        /// <summary>
        /// Last weight seen, shared by every instance because it is static. It starts at 0, so the
        /// first non-zero reading always reports floating.
        /// </summary>
        private static float FirstResult = 0;

        public void open()
        {
            // The port defaults to COM1 and the baud to 9600 when unset. Both are saved into the
            // XML file before the open call, which itself receives only the fixed arguments 1 and
            // 1.
            string port = module.setting.GlobalSetting.Get().DeviceSetting.ScalePort;
            if (port.IsEmpty())
            {
                port = "COM1";
            }
            XDocument xdoc = XDocument.Load(getCurrPath());
            var portXe = xdoc.Descendants("PortName").FirstOrDefault();
            if (portXe != null && portXe.Value != port)
            {
                portXe.Value = port;
            }
            var rateXe = xdoc.Descendants("BaudRate").FirstOrDefault();
            if (rateXe != null && rateXe.Value != GetBaudRate())
            {
                rateXe.Value = GetBaudRate();
            }
            //改变端口
            xdoc.Save(getCurrPath());
            mIsOpen = ZKYTDll.OpenADCom_stdcall(1, 1);

            LogHelper.Info(string.Format("中科英泰称打开:{0}", mIsOpen));

            // On failure no timer starts and isRunning stays false, so ScaleManager may call open
            // again.
            if (!mIsOpen)
                return;
            // Stops any timer left from an earlier open so it no longer polls alongside the new
            // one.
            staTimer?.Stop();

            staTimer = new System.Timers.Timer(200);

            staTimer.Elapsed += (o, e) =>
            {
                if (!Monitor.TryEnter(receivedDataBuffer))
                    return;
                try
                {
                    GetWeight();
                }
                finally
                {
                    Monitor.Exit(receivedDataBuffer);
                }
            };
            staTimer.Start();
        }

        private void GetWeight()
        {
            // Runs on the timer thread; a tick is skipped while a previous read still holds the
            // shared buffer.
            int flag = ZKYTDll.read_standard_stdcall(receivedDataBuffer);
            switch (flag)
            {
                // Return codes -1 and -2 are ignored; only 240, the same 0xF0 success code
                // TldScale checks, is parsed.
                case -1:
                case -2:
                    break;
                default:
                    if (receivedDataBuffer.Length > 0)
                    {
                        if (flag == 240)
                        {
                            var str = receivedDataBuffer.ToString();
                            receivedDataBuffer.Clear();
                            // Keeps the text before the first 'P' and drops its first character; a
                            // buffer of "+1.234P" would give "1.234".
                            string result = str.Split('P')[0].Substring(1);
                            // The buffer was already cleared, so a tick while paused discards its
                            // reading.
                            if (mPause || result.IsEmpty())
                                return;

                            //千克
                            float gelResult = result.Trim(4) * 1000f;
                            mListener?.OnGet(gelResult);
                            // A reading is stable only when it is within 0.001 of the previous
                            // tick's value. Readings of 500, 500, 500 give floating first, because
                            // they differ from the stored 0, then stable twice.
                            if (Math.Abs(FirstResult - gelResult) > 0.001)
                            {
                                FirstResult = gelResult;
                                mIsKeep = false;
                                mListener?.OnFloating();
                            }
                            else
                            {
                                mListener?.OnKeep(gelResult);
                                // mIsKeep is reset to false when the weight floats.
                                mIsKeep = true;
                            }
                        }
                    }
                    break;
            }
        }

        public string GetBaudRate()
        {
            // Returned as a string because it is written straight into the XML file; an empty
            // setting gives "9600".
            string scaleRate = module.setting.GlobalSetting.Get().DeviceSetting.EleScaleRate;

            return scaleRate.IsEmpty() ? "9600" : scaleRate;
        }

        public void openCashBox()
        {
            ZKYTDll.OpenCashDrawerEx_stdcall();
        }

        public void close()
        {
            mIsOpen = false;
            staTimer?.Stop();
            ZKYTDll.CloseADCom_stdcall();
            // Dropping the listener means readings after a reopen reach nobody until setListener
            // is called again.
            mListener = null;
        }

        public void reset()
        {
        }

        public void destroy()
        {
            close();
        }

        private bool mPause;
        private ScaleWeighListener mListener;

        public void pause()
        {
            mPause = true;
        }

        public void @continue()
        {
            mPause = false;
        }

        public void setListener(ScaleWeighListener listener)
        {
            this.mListener = listener;
        }

        public void tare()
        {
            //去皮
            ZKYTDll.send_tare_stdcall(new StringBuilder());
        }

        public void zero()
        {
            //置0
            ZKYTDll.send_zero_stdcall();
        }

        public bool isWeighKeep()
        {
            return mIsKeep;
        }

        public void resetWeighKeep()
        {
        }

        public bool isRunning()
        {
            return mIsOpen;
        }

        /// <summary>
        /// Resolved against the process's current directory, so the file is found only when that
        /// directory contains the extend folder.
        /// </summary>
        private static string getCurrPath()
        {
            return Directory.GetCurrentDirectory() + "\\extend\\zkyt\\WintecScalePOS.xml";
        }
    }
}
