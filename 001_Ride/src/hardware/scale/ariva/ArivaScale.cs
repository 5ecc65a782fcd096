/*
 * Reads weight from a scale through ArivaDll. open takes the port number from the COM setting
 * (default COM1) and a baud rate (default 9600), then starts the serial link. On success it queues
 * a loop that polls roughly every 200 ms. Each good reading goes to the listener's OnGet, then to
 * OnKeep when the stable flag is 0, or to OnFloating otherwise. pause makes each pass sleep 2 s
 * instead, and close clears _mIsOpen so the loop ends before DLL cleanup.
 */
using System.Threading;
using Ride.module.runnable.task.result;
using Ride.module.runnable;
using Ride.module.setting;
using Ride.util;

namespace Ride.hardware.scale.ariva;

public class ArivaScale : Scale
{
    public void open()
    {
        var scalePort = GlobalSetting.Get().DeviceSetting.ScalePort;
        if (scalePort.IsEmpty())
        {
            scalePort = "COM1";
        }

        // "COM3" becomes "3", giving port 3.
        var port = int.Parse(scalePort.Replace("COM", "").Trim());

        // Only a return value of 1 counts as open. Otherwise no polling loop is started.
        var i = ArivaDll.MtArivaComm_Init(port, GetBaudRate(), 8, 1, 0);
        _mIsOpen = i == 1;
        LogHelper.Info($"Ariva称初始化结果：{_mIsOpen}");
        if (!_mIsOpen)
            return;

        _loopTask = new SimpleTask(() =>
        {
            // The flag is checked on every pass, so after close the loop ends within one sleep.
            while (_mIsOpen)
            {
                if (_mPause)
                {
                    Thread.Sleep(2000);
                    continue;
                }
                {
                    Thread.Sleep(200);
                    var nStableFlag = 20;
                    var nWeightVal = 0;
                    var nDecimalPlace = 0;
                    var rv = ArivaDll.MtProtocol_GetWgtInfoData(ref nStableFlag, ref nWeightVal, ref nDecimalPlace);
                    // A failed read skips the listener this pass and leaves _mIsKeep at its last
                    // value.
                    if (rv != 1)
                    {
                        continue;
                    }

                    // Listeners receive the raw integer nWeightVal; nDecimalPlace is read but not
                    // passed on.
                    _mListener?.OnGet(nWeightVal);

                    // A flag of 0 means stable. Any other value is reported as floating and clears
                    // _mIsKeep.
                    if (nStableFlag == 0)
                    {
                        _mIsKeep = true;
                        _mListener?.OnKeep(nWeightVal);
                    }
                    else
                    {
                        _mIsKeep = false;
                        _mListener?.OnFloating();
                    }
                }
            }
        });
        TaskManager.Get().Enqueue(_loopTask);
    }

    public void openCashBox()
    {
    }

    public void close()
    {
        _mIsOpen = false;
        var old = _loopTask;
        if (old != null)
            _loopTask = null;
        // Cleanup runs right after the flag is cleared, without waiting for the loop to finish its
        // current pass.
        ArivaDll.MtArivaComm_Cleanup();
    }

    public int GetBaudRate()
    {
        var eleScaleRate = GlobalSetting.Get().DeviceSetting.EleScaleRate;
        // An empty setting falls back to 9600; otherwise the text is parsed with
        // DecimalUtils.ParseInt.
        return eleScaleRate.IsEmpty() ? 9600 : DecimalUtils.ParseInt(eleScaleRate);
    }


    public void reset()
    {
    }

    public void destroy()
    {
        close();
        // The listener is dropped only after close has stopped the polling flag.
        _mListener = null;
    }

    public void pause()
    {
        _mPause = true;
    }

    public void @continue()
    {
        _mPause = false;
    }

    public void setListener(ScaleWeighListener listener)
    {
        this._mListener = listener;
    }

    public void tare()
    {
        ArivaDll.MtProtocol_DoScalePushbuttonTare();
    }

    public void zero()
    {
        ArivaDll.MtProtocol_DoScaleZero();
    }

    public bool isWeighKeep()
    {
        return this._mIsKeep;
    }

    public void resetWeighKeep()
    {
    }

    public bool isRunning()
    {
        return this._mIsOpen;
    }

    private bool _mPause = false;
    private bool _mIsOpen = false;
    private ScaleWeighListener _mListener;
    private bool _mIsKeep = false;
    private SimpleTask _loopTask;
}
