/*
 * Opens the cash drawer by one of three routes. For two scale brands it uses the scale driver.
 * When PrintType is 1 it uses the USB printer. Otherwise it writes a fixed byte command to a
 * parallel port. Failures are logged, not thrown, and every return is 0.
 */
using Ride.hardware.printer.util;
using Ride.hardware.scale;
using Ride.module.setting;
using Ride.util;
using System;

namespace Ride.module.runnable.task
{
    public class OpenCashBoxTask : BaseTask<int>
    {
        private string mPort;

        /// <summary>
        /// A port passed in overrides the configured USB printer name or cash box port.
        /// </summary>
        public OpenCashBoxTask(string port = null)
        {
            mPort = port;
        }

        protected override int Go()
        {
            //添加海石小电子秤驱动开启钱箱
            var scaleBrand = GlobalSetting.Get().DeviceSetting.ScaleBrand ?? "无";
            switch (scaleBrand)
            {
                // For the first brand, the switch breaks after the scale call, so the printer or
                // port route below also runs. The second brand returns right after its scale call.
                case "海石":
                    try
                    {
                        ScaleManager.Get().OpenCashBox();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex, "海石开钱箱异常");
                    }
                    break;
                case "中科英泰":
                    try
                    {
                        ScaleManager.Get().OpenCashBox();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex, "中科英泰开钱箱异常");
                    }
                    return 0;
            }


            var deviceSetting = GlobalSetting.Get().DeviceSetting;
            if (deviceSetting.PrintType == 1)
            {
                // ?? falls back only on null, so an empty port passed in is kept and opening is
                // skipped.
                string port = mPort ?? GlobalSetting.Get().DeviceSetting.UsbPrinterName;

                if (!IsEmpty(port))
                {
                    RawPrinterHelper.OpenCashBox(port);
                }
            }
            else
            {
                string port = mPort ?? deviceSetting.CashBoxDevicePort;

                if (string.IsNullOrEmpty(port))
                {
                    LogHelper.Warn("未配置钱箱口");
                    return 0;
                }

                // Fixed command bytes written to the parallel port.
                byte[] value = new byte[5];
                value[0] = 0x1B;
                value[1] = 0x70;
                value[2] = 0x00;
                value[3] = 0x80;
                value[4] = 0x80;
                var lpt = new hardware.LPTControls(port);
                try
                {
                    lpt.Open();
                    var sucess = false;
                    var timeout = 0;
                    // Makes up to four write attempts, because timeout passes the check at 0, 1, 2
                    // and 3. A 100 ms pause follows each failed write.
                    while (!sucess && timeout <= 3)
                    {
                        timeout++;
                        sucess = lpt.WriteBt(value);
                        if (!sucess)
                        {
                            Sleep(100);
                        }
                    }
                    if (!sucess)
                    {
                        LogHelper.Warn("打开钱箱失败");
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex, "打开钱箱失败");
                }
                finally
                {
                    // Errors from Close are ignored, so they cannot replace the result or the
                    // error already logged.
                    try
                    {
                        lpt.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return 0;
        }
    }
}
