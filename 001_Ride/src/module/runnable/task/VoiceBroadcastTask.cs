/*
 * Reads text aloud at full volume with the first installed voice for the culture of the current
 * input language. When no such voice exists, the text is replaced by a fixed phrase and spoken
 * with the synthesizer's default voice. Speech errors are logged, and the task returns 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Forms;
using Ride.net.RestCsharp;
using Ride.net.Result;
using Ride.util;
using Ride.view;

namespace Ride.module.runnable.task
{
    public class VoiceBroadcastTask : BaseTask<int>
    {
        private string text;

        public VoiceBroadcastTask(string value = null)
        {
            text = value;
        }

        protected override int Go()
        {
            SpeechSynthesizer synth = new SpeechSynthesizer();
            // 设置音量
            synth.Volume = 100;
            CultureInfo myCICurrentInputLanguage = InputLanguage.CurrentInputLanguage.Culture;
            InstalledVoice voice = synth.GetInstalledVoices(myCICurrentInputLanguage).FirstOrDefault();
            if (voice == null)
            {
                text = "未知的操作";
            }
            else
            {
                synth.SelectVoice(voice.VoiceInfo.Name);
            }

            try
            {
                // Speak blocks until speaking ends, so the task finishes only after the broadcast.
                synth.Speak(text);
            }
            catch (Exception e)
            {
                LogHelper.Error(e, "播报异常");
            }

            return 0;
        }
    }
}
