/*
 * Adds auto-reset behaviour to ManualResetEventSlim. Each wait overload calls Reset after the base
 * wait returns, whether it was signalled or timed out. A later waiter then blocks until the next
 * Set. These overloads hide the base methods rather than overriding them, so calls made through a
 * ManualResetEventSlim reference skip the reset.
 */
using System.Threading;
using System;

namespace ObdaFen.Core.Performance
{
    public class AutoResetEventSlim : ManualResetEventSlim
    {
        public AutoResetEventSlim() :
            base()
        {

        }

        public AutoResetEventSlim(bool initialState) :
            base(initialState)
        {

        }

        public AutoResetEventSlim(bool initialState, int spinCount) :
            base(initialState, spinCount)
        {

        }

        public bool WaitOne(int millisecondsTimeout)
        {
            // Resets after the wait, so the next waiter blocks until Set is called again.
            var result = base.Wait(millisecondsTimeout);
            Reset();
            return result;
        }

        public bool WaitOne()
        {
            // Waits without a timeout, so it can only return true.
            base.Wait();
            Reset();
            return true;
        }

        public bool Wait()
        {
            base.Wait();
            Reset();
            return true;
        }

        public bool Wait(int timeout)
        {
            var result = base.Wait(timeout);
            Reset();
            return result;
        }

        /// <summary>
        /// The base wait used here returns nothing, so the result comes from the token's state
        /// after the reset.
        /// </summary>
        public bool Wait(CancellationToken cancellationToken)
        {
            base.Wait(cancellationToken);
            Reset();
            return !cancellationToken.IsCancellationRequested;
        }

        public bool Wait(TimeSpan timespan)
        {
            var result = base.Wait(timespan);
            Reset();
            return result;
        }

        public bool Wait(int millisecondsTimeout, CancellationToken cancellationToken)
        {
            var result = base.Wait(millisecondsTimeout, cancellationToken);
            Reset();
            return result;
        }

        public bool Wait(TimeSpan timespan, CancellationToken cancellationToken)
        {
            var result = base.Wait(timespan, cancellationToken);
            Reset();
            return result;
        }
    }
}
