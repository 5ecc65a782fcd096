using System.Collections.Generic;
using Ride.hardware.scale;
using Ride.hardware.scale.dj;
using Ride.module.setting;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// Weighing scales. The drivers read the port through vendor libraries or SerialPort events
    /// (DataReceived) that Mono neither loads nor raises, so what runs here is the weight callback
    /// the 顶尖 library calls (IS1INFO: status, sign, kilograms) and the manager's handling of a scale
    /// that could not be opened.
    /// </summary>
    public class ScaleTests
    {
        /// <summary>Stands where ScaleManager stands: the driver's only listener.</summary>
        private class Heard : ScaleWeighListener
        {
            public readonly List<string> Events = new List<string>();
            public void OnGet(float gWeight) => Events.Add("get " + gWeight);
            public void OnKeep(float weight) => Events.Add("keep " + weight);
            public void OnFloating() => Events.Add("floating");
        }

        [Fact]
        public void DjReadingBecomesSignedGramsOncePerTimerTickAndOnlyUFloats()
        {
            var scale = new DjScale();
            var heard = new Heard();
            scale.setListener(heard);

            scale.DisplayIS1Info("S", "-", "1.250", "kg", 0);
            Assert.True(scale.isWeighKeep());
            scale.DisplayIS1Info("S", "", "2.000", "kg", 0);
            scale.canInvoke = false; // the 200 ms tick
            scale.DisplayIS1Info("U", "", "0.500", "kg", 0);
            scale.canInvoke = false;
            scale.DisplayIS1Info("F", "", "0.750", "kg", 0);

            Assert.Equal(new[] { "get -1250", "keep -1250", "get 500", "floating", "get 750" }, heard.Events);
            Assert.False(scale.isWeighKeep());
        }

        [Fact]
        public void DjActiveProtocolKeepsTheStableFlagThroughAFault()
        {
            var scale = new DjNewScale();
            var heard = new Heard();
            scale.setListener(heard);

            scale.DisplayIS1Info("S", "", "0.400", "kg", 0);
            scale.DisplayIS1Info("F", "", "0.400", "kg", 0);
            Assert.True(scale.isWeighKeep());
            scale.DisplayIS1Info("U", "-", "0.050", "kg", 0);

            Assert.Equal(new[] { "get 400", "keep 400", "get 400", "get -50", "floating" }, heard.Events);
            Assert.False(scale.isWeighKeep());
        }

        [Fact]
        public void AScaleThatCannotOpenIsNotRunningAndPassesNothingOn()
        {
            SaleShop.LogIn();
            foreach (var brand in new[] { "顶尖", "七华" })
            {
                GlobalSetting.SetEmpty();
                GlobalSetting.Get().DeviceSetting.ScaleBrand = brand;
                GlobalSetting.Get().DeviceSetting.ScalePort = "COM7";
                ScaleManager.Get().UnregisterWatcher(null); // drops any manager built before
                var heard = new Heard();
                try
                {
                    var manager = ScaleManager.Get();
                    manager.RegisterWatcher(heard); // opens the scale, as the cashier window does
                    manager.Open();

                    Assert.False(manager.IsRunning());
                    manager.OnGet(500);
                    manager.OnKeep(500);
                    Assert.Empty(heard.Events);
                }
                finally
                {
                    ScaleManager.Get().UnregisterWatcher(heard);
                    GlobalSetting.SetEmpty();
                }
            }
        }
    }
}
