/*
 * Hosts the SharedSerial service on one named-pipe endpoint and shuts itself down with Abort when
 * it is not needed. A one-minute timer starts when the host opens and aborts the host if it
 * elapses before any instance context count change. The count callback stops that timer and aborts
 * once the count drops to zero or below. Both paths run the abort through the synchronization
 * context captured at construction when there is one.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Timers;
using Obtanix.Servlink.Serial;

#region Using Directives

#endregion

namespace Obtanix.Servlink.Serial
{
    public class SharedSerialHost : ServiceHost
    {
        private readonly SynchronizationContext _synchContext;
        private readonly System.Timers.Timer _firstUseTimer;
        private readonly TimeSpan FirstUseTimeout = TimeSpan.FromMinutes(1);

        public SharedSerialHost()
            : base(typeof(SharedSerial))
        {
            _synchContext = SynchronizationContext.Current;
            AddServiceEndpoint(typeof (ISharedSerial), EndpointConfiguration.CreateBinding(),
                               "net.pipe://localhost/ServlinkSerial").Behaviors.Add(
                                   new InstanceContextTrackingBehavior(InstanceContextCountChanged));

            _firstUseTimer = new System.Timers.Timer(FirstUseTimeout.TotalMilliseconds);
            _firstUseTimer.Elapsed += _firstUseTimer_Elapsed;
        }

        protected override void OnClosed()
        {
            _firstUseTimer.Dispose();
            base.OnClosed();
        }

        protected override void OnOpened()
        {
            base.OnOpened();
            _firstUseTimer.Start();
        }

        /// <summary>
        /// Any count change stops the first-use timer, and only OnOpened starts it. A count of 1
        /// keeps the host open, while 0 after the last client leaves aborts it.
        /// </summary>
        private void InstanceContextCountChanged(int InstanceContextCount)
        {
            _firstUseTimer.Stop();
            if (InstanceContextCount <= 0)
            {
                if (_synchContext != null)
                {
                    _synchContext.Send(s => CloseAbruptly(), null);
                }
                else
                {
                    CloseAbruptly();
                }
            }
        }

        public void CloseAbruptly()
        {
            if (State == CommunicationState.Closed)
            {
                return;
            }
            Abort();
        }

        //remove this host if a client never used it
        private void _firstUseTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Returns without aborting when a count change has already stopped the timer.
            if (!_firstUseTimer.Enabled)
            {
                return;
            }
            _firstUseTimer.Stop();
            if (_synchContext != null)
            {
                _synchContext.Send(s => CloseAbruptly(), null);
            }
            else
            {
                CloseAbruptly();
            }
        }
    }
}
