using System;
using System.Threading;
using System.Threading.Tasks;
using Ride.hardware.reader;
using Xunit;

namespace Ride.Tests
{
    /// <summary>
    /// The member card reader (ICReader over extend/mwrf32.dll, polled by LoopReadTask for
    /// ICReaderManager). The card number itself comes from the library; what runs here is the loop
    /// around a reader that is not there.
    /// </summary>
    public class CardReaderTests
    {
        [Fact]
        public void WithoutAReaderTheLoopKeepsTryingUntilTheLastWatcherLeavesAndReadsNoCard()
        {
            Assert.Equal("设备未连接", Assert.Throws<Exception>(() => new ICReader().ReadCardId()).Message);

            var loop = new LoopReadTask(new ICReader());
            var run = Task.Run(() => loop.Exec());
            Assert.True(SpinWait.SpinUntil(() => loop.Active, 5000));
            Thread.Sleep(300);
            Assert.False(run.IsCompleted);

            loop.Gone(); // what ICReaderManager.UnRegisterWatcher does for the last watcher

            Assert.True(run.Wait(5000));
            Assert.True(run.Result.IsSucceed);
            Assert.Null(run.Result.Data);
        }
    }
}
