using System.Threading;
using ObdaFen.Core.Timers;
using Xunit;

namespace ObdaFen.Core.Tests
{
    public class TimerTests
    {
        [Fact]
        public void WatchdogExpiresOnlyWhenNotFed()
        {
            int expired = 0;
            using (var watchdog = new WatchdogTimer(1000, false, true, "link", w => Interlocked.Increment(ref expired)))
            {
                for (int i = 0; i < 20; i++)
                {
                    watchdog.Reset();
                    Thread.Sleep(20);
                }
                Assert.Equal(0, expired);
                Assert.NotEqual(WatchdogState.EXPIRED, watchdog.State);

                Thread.Sleep(3000);
                Assert.Equal(1, expired);
                Assert.Equal(WatchdogState.EXPIRED, watchdog.State);

                watchdog.Disable();
                Assert.Equal(WatchdogState.DISABLED, watchdog.State);
            }
        }

        [Fact]
        public void LowResolutionTimerTicksAtItsInterval()
        {
            int ticks = 0;
            using (var timer = new LowResolutionTimer(t => Interlocked.Increment(ref ticks), 20))
            {
                timer.Start();
                Thread.Sleep(300);
                timer.Stop();
            }
            Assert.InRange(ticks, 5, 16);
        }
    }
}
