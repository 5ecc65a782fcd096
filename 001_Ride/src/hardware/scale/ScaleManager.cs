/*
 * Presents one scale to the rest of the program as a lazily created singleton. The constructor
 * picks a concrete Scale from the brand in the device settings and registers the manager as that
 * scale's only listener. RegisterWatcher adds a watcher and can open the scale. The scale's OnGet,
 * OnKeep and OnFloating callbacks come back here and are relayed to every non-null watcher.
 * UnregisterWatcher can close the scale and discard the singleton, so the next Get builds a new
 * manager from the current settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ride.hardware.scale
{
    public class ScaleManager : ScaleWeighListener
    {
        /// <summary>
        /// Chosen once in the constructor. It stays null when the brand matches no case, and then
        /// Open, Close, Zero, RemoveThePeel and OpenCashBox do nothing.
        /// </summary>
        private Scale mScale;

        private static ScaleManager mInstance;

        /// <summary>
        /// Watchers that receive relayed readings; RegisterWatcher rejects duplicates.
        /// </summary>
        private List<ScaleWeighListener> mListWatcher;

        public static ScaleManager Get()
        {
            return mInstance ?? (mInstance = new ScaleManager());
        }

        private ScaleManager()
        {
            // The brand is read only here, so a changed setting takes effect only after
            // UnregisterWatcher clears the singleton and Get constructs a new manager.
            mScale = module.setting.GlobalSetting.Get().DeviceSetting.ScaleBrand switch
            {
                "托利多" => new tld.TldScale(),
                "顶尖" => new dj.DjScale(),
                "龙飞" => new lf.LFScale(),
                "顶尖(主动协议)" => new DjNewScale(),
                "海石" => new hs.HsScale(),
                "七华" => new qh.QhScale(),
                "大华通讯称" => new dh.DHScale(),
                "大华通讯协议(净重：5位,单价：5位,总价：6位)" => new dh.DHFourScale(),
                "大华通讯协议(净重：5位)" => new dh.DHTwoScale(),
                "大华通讯协议(计价通讯)" => new dh.DHThreeScale(),
                "大华应答式协议" => new dh.DHFiveScale(),
                "中崎" => new zq.ZqScale(),
                "佰伦斯" => new bls.BLSScale(),
                "中科英泰" => new zkyt.ZkytScale(),
                "辉宏" => new hh.HhScale(),
                "Ariva称" => new ariva.ArivaScale(),
                _ => mScale,
            };

            // With no matching brand there is no scale to call back, so watchers never receive
            // readings.
            mScale?.setListener(this);
            mListWatcher = new List<ScaleWeighListener>();
        }

        public void Open()
        {
            if (mScale != null && !mScale.isRunning())
                mScale.open();
        }

        public void OpenCashBox()
        {
            mScale?.openCashBox();
        }

        public void Close()
        {
            if (mScale != null && mScale.isRunning())
                mScale.close();
        }

        public void RegisterWatcher(ScaleWeighListener watcher, bool isOpenScale = true)
        {
            // A repeated registration returns before the open step, so it never opens the scale
            // even when isOpenScale is true.
            if (mListWatcher.Contains(watcher))
                return;
            mListWatcher.Add(watcher);

            if (isOpenScale && mListWatcher.Count > 0)
            {
                if (mScale != null && !mScale.isRunning())
                    mScale.open();
            }
        }

        public void UnregisterWatcher(ScaleWeighListener watcher, bool isCloseScale = true)
        {
            if (mListWatcher.Contains(watcher))
                mListWatcher.Remove(watcher);

            // With isCloseScale true the scale is closed and both the singleton and the scale
            // reference are cleared, even if other watchers remain; the next Get starts with an
            // empty watcher list.
            if (!isCloseScale)
                return;
            Close();
            mInstance = null;
            mScale = null;
        }

        public void OnGet(float gWeight)
        {
            if (mListWatcher?.Count > 0)
            {
                // Readings are dropped unless at least one watcher exists and the scale reports
                // running. Relaying happens on whatever thread the scale raises the callback from,
                // such as a timer thread for the timer-driven scales.
                if (!mScale.isRunning()) return;

                mListWatcher?.ForEach((ScaleWeighListener listener) =>
                {
                    if (listener == null)
                        return;
                    listener.OnGet(gWeight);
                });
            }
        }

        public void OnKeep(float gWeight)
        {
            if (mListWatcher?.Count > 0)
            {
                if (!mScale.isRunning()) return;
                mListWatcher.ForEach((ScaleWeighListener listener) =>
                 {
                     if (listener == null)
                         return;
                     listener.OnKeep(gWeight);
                 });
            }
        }

        public void OnFloating()
        {
            if (mListWatcher?.Count > 0)
            {
                if (!mScale.isRunning()) return;

                mListWatcher?.ForEach((ScaleWeighListener listener) =>
                {
                    if (listener == null)
                        return;
                    listener.OnFloating();
                });
            }
        }

        public void Zero()
        {
            mScale?.zero();
        }

        public void RemoveThePeel()
        {
            mScale?.tare();
        }

        public bool IsRunning()
        {
            return mScale != null && mScale.isRunning();
        }
    }
}
