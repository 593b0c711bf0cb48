using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading;
using System.Windows.Threading;
using Obtanix.Servlink.Serial;

#region Using Directives

#endregion

namespace Obtanix.Servlink.Serial
{
    // This code is completely different from the existing keepalive mode and the "normal" mode.
    // To do the event pumping we need an STA thread. So in here, the host code and the WPF
    // message loop both run on the main thread.
    // It's completely different because we're using the WPF message loop, so no need for the 
    // Serlink USB event thread.
    internal class Program
    {
        private Dispatcher _dispatcher; // WPF Dispatcher

        [STAThread]
        public static void Main()
        {
            new Program().Run();
        }

        private void Run()
        {
            // Run the WPF messageloop and the WCF self hosting on the same thread
            _dispatcher = Dispatcher.CurrentDispatcher;
            // Installing this context before the host is built lets SharedSerialHost capture it
            // and marshal its close calls onto this thread.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(_dispatcher));

            // Something there are multiple Programs that run (v 1.5.36.2)
            // so this runs several times with each instance is being disposed.
            using (var sharedSerialHost = new SharedSerialHost())
            {
                try
                {
                    sharedSerialHost.Opened += HostOpened;
                    sharedSerialHost.Closed += HostClosed;
                    sharedSerialHost.Faulted += HostFaulted;
                    sharedSerialHost.UnknownMessageReceived += HostUnknownMessageReceived;

                    // Open happens before the message loop starts. If it throws, the catch aborts
                    // the host and the process ends without ever pumping messages.
                    sharedSerialHost.Open();
                    // This is attached after Open, so exceptions thrown during Open reach the
                    // catch block instead of this handler.
                    _dispatcher.UnhandledException += UnhandledException;

                    // Start the WPF messageloop on this thread (blocks)
                    Dispatcher.Run();

                    // The WPF messageloop has ended - time to close the host cleanly
                    // This gets called repeatedly - ok since Close() can be called multiple times.
                    sharedSerialHost.Close();
                }
                catch (Exception exception)
                {
                    Trace.WriteLine(exception);
                    // Close the host abruptly so the process dies
                    sharedSerialHost.Abort();
                }
            }
        }

        /// <summary>
        /// Handled is left false, so the dispatcher rethrows and the process terminates after
        /// logging.
        /// </summary>
        private void UnhandledException(object sender, DispatcherUnhandledExceptionEventArgs args)
        {
            // Log the exception and let the app die
            Trace.WriteLine("Unhandled exception: " + args.Exception);
        }

        /// <summary>
        /// This can run several times, for example when a fault is followed by a close. Every call
        /// queues another shutdown request.
        /// </summary>
        public void Close()
        {
            //for dispatcher with a lower priority, there is a race condition where sometimes the
            //serial port is not closed, so we must use send.
            _dispatcher.BeginInvokeShutdown(DispatcherPriority.Send);
        }


        #region Event Handlers

        private void HostOpened(object sender, EventArgs ea)
        {
            Trace.WriteLine("Host opened");
        }

        private void HostClosed(object sender, EventArgs ea)
        {
            // Any close of the host, including an abort from CloseAbruptly, ends the message loop
            // and lets Run return.
            Close();
        }

        // Shut down the host under these conditions.
        private void HostFaulted(object sender, EventArgs ea)
        {
            Trace.WriteLine("Host faulted");
            Close();
        }

        private void HostUnknownMessageReceived(object sender, EventArgs ea)
        {
            Trace.WriteLine("Unknown Message Received");
        }

        #endregion
    }
}
