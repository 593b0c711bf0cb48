using System;
using System.Threading;
using Obtanix.Utility;
using Xunit;


namespace Obtanix.Utility.Tests
{
    public class QueueAndTimerTests
    {
        [Fact]
        public void LowerPriorityNumbersLeaveFirstAndEqualPrioritiesKeepTheirOrder()
        {
            var queue = new PriorityQueue<string>();
            queue.Enqueue("default-1", 250);
            queue.Enqueue("urgent", 10);
            queue.Enqueue("default-2", 250);
            queue.Enqueue("removed", 10);
            Assert.True(queue.Remove("removed"));
            Assert.False(queue.Remove("missing"));
            Assert.Equal(3, queue.Count);
            Assert.Equal("urgent", queue.Dequeue());
            Assert.Equal("default-1", queue.Dequeue());
            Assert.Equal("default-2", queue.Dequeue());
            Assert.Throws<InvalidOperationException>(() => queue.Dequeue());
        }

        [Fact]
        public void TimerFiresOncePerStartAndStopCancelsIt()
        {
            int fired = 0;
            var done = new ManualResetEventSlim();
            using (var timer = new Utility.Timer(() => { fired++; done.Set(); }, e => { }) { Interval = 20 })
            {
                timer.Start();
                Assert.True(done.Wait(2000));
                Thread.Sleep(100);
                Assert.Equal(1, fired);
                Assert.False(timer.Enabled);

                timer.Start();
                timer.Stop();
                Thread.Sleep(100);
                Assert.Equal(1, fired);
            }
        }

        [Fact]
        public void ExceptionFromTheCallbackGoesToTheHandlerAndDisposedTimerCannotStart()
        {
            Exception caught = null;
            var done = new ManualResetEventSlim();
            var timer = new Utility.Timer(() => { throw new InvalidOperationException("boom"); }, e => { caught = e; done.Set(); }) { Interval = 1 };
            timer.Start();
            Assert.True(done.Wait(2000));
            Assert.Equal("boom", caught.Message);
            timer.Dispose();
            Assert.True(timer.IsDisposed);
            Assert.Throws<ObjectDisposedException>(() => timer.Start());
        }

        [Fact]
        public void PreciseTimerWaitsItsIntervalAndStopCancelsIt()
        {
            var done = new ManualResetEventSlim();
            var started = DateTime.UtcNow;
            TimeSpan waited = TimeSpan.Zero;
            var timer = new PreciseTimer(TimeSpan.FromMilliseconds(5), t => { waited = DateTime.UtcNow - started; done.Set(); }, null);
            timer.Start();
            Assert.True(done.Wait(2000));
            Assert.True(waited >= TimeSpan.FromMilliseconds(4));

            done.Reset();
            var stopped = new PreciseTimer(TimeSpan.FromMilliseconds(30), t => done.Set(), null);
            stopped.Start();
            stopped.Stop();
            Assert.False(done.Wait(150));
        }
    }
}
