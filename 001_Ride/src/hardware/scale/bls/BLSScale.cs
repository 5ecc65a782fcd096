/*
 * Reads weight from a scale through the native calls declared in BlsDll. open initializes the
 * terminal and starts a 200 ms timer only when that call returns 0. Each tick queues
 * CallBackWeight on a task queue rather than reading on the timer thread. CallBackWeight fetches a
 * JSON response, takes the net weight and a stability flag from it, and passes them to the
 * listener as a reading followed by either keep or floating. pause leaves the timer running but
 * makes queued reads return early; close stops the timer and closes the terminal, and destroy also
 * drops the listener.
 */
using Newtonsoft.Json.Linq;
using Ride.module.runnable;
using Ride.module.runnable.task.result;
using Ride.util;
using System;
using System.Text;
using System.Timers;

namespace Ride.hardware.scale.bls
{
    /// <summary>
    /// 佰伦斯电子称实现类
    /// </summary>
    public class BLSScale : Scale
    {
        private bool mIsOpen = false;
        private bool mPause = false;

        /// <summary>
        /// 定时发送状态
        /// </summary>
        private System.Timers.Timer staTimer;

        private ScaleWeighListener mListener;

        /// <summary>
        /// Last stability seen by CallBackWeight; it keeps its old value while paused or when a
        /// read fails or returns nothing.
        /// </summary>
        private bool mIsKeep;

        /// <summary>
        /// 启动电子称，进行电子秤的连接并根据返回判断是否启动成功
        /// </summary>
        public void open()
        {
            try
            {
                Char[] errMsg = CreatChar();
                int open = BlsDll.term_init(errMsg); ;
                mIsOpen = open == 0;
                if (mIsOpen)
                {
                    //创建一个定时器，定时读取重量
                    staTimer?.Stop();
                    // Stopping any earlier timer first keeps a repeated open from leaving two
                    // timers queueing reads.
                    staTimer = new System.Timers.Timer(200);
                    staTimer.Elapsed += delegate
                    {
                        TaskManager.Get().Add2Stack(new SimpleTask(() =>
                        {
                            CallBackWeight();
                        }), "DEF_QUEUE_TAG", 50);
                    };

                    staTimer.Start();
                }
                LogHelper.Info("佰伦斯称开启:" + mIsOpen);
            }
            catch (Exception e)
            {
                // If term_init throws, mIsOpen is never assigned and keeps its previous value.
                LogHelper.Info("佰伦斯称初始化异常", e.Message);
            }
        }

        /// <summary>
        /// 开启收款机
        /// </summary>
        public void openCashBox() { }
        /// <summary>
        /// 关闭重量读取
        /// </summary>
        public void close()
        {
            mIsOpen = false;
            staTimer?.Stop();
            Char[] errMsg = CreatChar();
            BlsDll.close_term_init(errMsg);
        }

        /// <summary>
        /// 重置
        /// </summary>
        public void reset() { }

        /// <summary>
        /// 销毁
        /// 关闭重量读取
        /// 移除监听
        /// </summary>
        public void destroy()
        {
            close();
            mListener = null;

        }

        /// <summary>
        /// 暂停重量监听
        /// </summary>
        public void pause()
        {
            mPause = true;
        }

        public void @continue()
        {
            mPause = false;
        }

        /// <summary>
        /// 设置重量监听
        /// </summary>
        public void setListener(ScaleWeighListener listener)
        {
            mListener = listener;
        }

        /// <summary>
        /// Tare sends the same zero command as zero.
        /// </summary>
        public void tare()
        {
            zero();
        }

        public void zero()
        {
            Char[] errMsg = CreatChar();
            Char[] charsResult = CreatChar(1024);
            BlsDll.zero_set_command(charsResult, errMsg);
        }



        public bool isWeighKeep()
        {
            return mIsKeep;
        }

        public void resetWeighKeep() { }

        public bool isRunning()
        {
            return mIsOpen;
        }
        public Char[] CreatChar(int size = 512)
        {
            return new Char[size];
        }

        public void CallBackWeight()
        {
            // Paused ticks still queue this method, but it returns before any native call, so the
            // listener hears nothing.
            if (mPause) return;
            Char[] errMsg = CreatChar();
            System.Text.StringBuilder builder = new System.Text.StringBuilder(500);
            BlsDll.get_term_weight_ad_call_back_data(builder, errMsg);
            if (builder.Length <= 0) return;

            try
            {
                // The builder is serialized, and the scale's own JSON text is expected in its
                // m_StringValue field, which is parsed a second time; e.g. inner text
                // {"symbolsSuttleWeight":1250,"meterageResult":{"stableState":1}} gives
                // OnGet(1250), OnKeep(1250) and mIsKeep true.
                string json = JsonUtils.ToJson(builder);
                JObject jb = JObject.Parse(json);
                string results = (string)jb["m_StringValue"];
                JObject jbResult = JObject.Parse(results);
                // Missing fields read as 0, so a response without stableState is reported as
                // floating.
                int symbolsSuttleWeight = jbResult["symbolsSuttleWeight"]?.Value<int>() ?? 0;
                int stableState = jbResult["meterageResult"]?["stableState"]?.Value<int>() ?? 0;
                // The sign is kept, so a negative net weight is reported as negative, as the
                // serial scales do.
                float result = symbolsSuttleWeight;
                mListener?.OnGet(result);
                if (stableState == 1)
                {
                    mListener?.OnKeep(result);
                    mIsKeep = true;
                }
                else
                {
                    mListener?.OnFloating();
                    mIsKeep = false;
                }
            }
            catch (Exception e)
            {
                // Malformed JSON is only logged, and the listener gets no call for that tick.
                LogHelper.Info("数据异常", e.Message);
            }

        }

    }
}
