using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace Obtanix.Servlink.Serial
{
    /// <summary>
    /// Provides shared serial COM port access functionality.
    /// </summary>
    public class SharedSerialHostActivation : IDisposable
    {
        /// <summary>
        /// Relative to the Program Files folder. StartHost joins the two with plain string
        /// concatenation, so this path must begin with a backslash.
        /// </summary>
        private const String HostProgramRelativePath = @"\Obtanix\Servlink Serial Service\SharedSerialHost.exe";

        /// <summary>
        /// Total time allowed for starting the host and connecting to it. A quarter of this value
        /// also caps each open timeout.
        /// </summary>
        private static readonly TimeSpan MaxWaitTime = TimeSpan.FromSeconds(30.0D);

        private readonly Action<SharedSerialClient> _hostActivated;
        private readonly Action _hostActivationFailed;
        private readonly ISynchronizeInvoke _synchronizingObject;
        private Boolean _hostStarted;

        /// <summary>
        /// The result is delivered to hostActivated or hostActivationFailed, on
        /// synchronizingObject's thread when one is supplied. Whichever delegate runs must not be
        /// null.
        /// </summary>
        public static void ActivateHostAsync(ISynchronizeInvoke synchronizingObject, Action<SharedSerialClient> hostActivated, Action hostActivationFailed)
        {
            // Note: hostActivated and hostActivationFailed are null when the client does not provide them...
            SharedSerialHostActivation activation = new SharedSerialHostActivation(synchronizingObject, hostActivated, hostActivationFailed);
            activation.ActivateHostAsync();
        }

        /// <summary>
        /// Blocks for up to about MaxWaitTime. It returns null if the host could not be reached.
        /// </summary>
        public static SharedSerialClient ActivateHostSync(ISynchronizeInvoke synchronizingObject)
        {
            SharedSerialHostActivation activation = new SharedSerialHostActivation(synchronizingObject);
            return activation.ActivateHost(); // Shared Serial Host is ensured to be running...
        }

        private SharedSerialHostActivation(ISynchronizeInvoke synchronizingObject)
        {
            // Note: _hostActivated and _hostActivationFailed are null when an instance of this class is used to iternalize host activation logic.
            _synchronizingObject = synchronizingObject;
        }

        private SharedSerialHostActivation(ISynchronizeInvoke synchronizingObject, Action<SharedSerialClient> hostActivated, Action hostActivationFailed)
            : this(synchronizingObject)
        {
            _hostActivated = hostActivated;
            _hostActivationFailed = hostActivationFailed;
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// The whole activation, including its sleeps, runs off the caller's thread.
        /// </summary>
        private void ActivateHostAsync()
        {
            Task.Run(() => ActivationCallback(ActivateHost(), _synchronizingObject));
        }

        // Handles host activation callback on proper thread...
        private void ActivationCallback(SharedSerialClient client, ISynchronizeInvoke synchronizingObject)
        {
            // On the first pass the call re-queues itself through synchronizingObject with a null
            // object. The second pass then sees null and runs the delegates on that thread.
            if (synchronizingObject != null)
            {
                synchronizingObject.BeginInvoke(new Action<SharedSerialClient, ISynchronizeInvoke>(ActivationCallback), new Object[] { client, null });
            }
            else
            {
                if (client != null)
                {
                    _hostActivated(client);
                }
                else
                {
                    _hostActivationFailed();
                }
            }
        }

        /// <summary>
        /// Retries until a proxy opens or MaxWaitTime has passed. Each failed attempt sleeps for
        /// the current timeout and then grows it.
        /// </summary>
        private SharedSerialClient ActivateHost()
        {
            try
            {
                SharedSerialClient proxy = null;
                TimeSpan openTimeout = TimeSpan.FromMilliseconds(200.0D);
                DateTime stopAt = DateTime.Now + MaxWaitTime;

                do
                {
                    // Called on every attempt. It only starts the process once per activation,
                    // because _hostStarted stays set.
                    EnsureHostIsRunning(); // If already running, it will typically return pretty quickly...

                    proxy = SharedSerialClient.Create(_synchronizingObject, openTimeout);

                    try
                    {
                        proxy.Open(); // This is where the proxy switch to an 'Opened' state gets triggered...
                    }
                    catch (Exception ex)
                    {
                        // A proxy whose open failed cannot be reused, so a new one is created on
                        // the next pass.
                        proxy.Abort(); // Release resources associated with the communication channel immediately...

                        // The deadline is checked only after a failure. A successful open always
                        // ends the loop, even past the deadline.
                        if (DateTime.Now > stopAt)
                            throw new Exception("Failed to open serial service proxy: " + ex.Message);

                        Thread.Sleep(openTimeout);
                        openTimeout = NextOpenTimeout(openTimeout);
                    }
                }
                while (proxy.State != CommunicationState.Opened);

                return proxy;
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex);
                // All failures, including a missing host executable, end up as null.
                return null; // This is caught by ActivationCallback...
            }
        }

        private void EnsureHostIsRunning()
        {
            if (!_hostStarted && !HostIsRunning())
            {
                StartHost();
                // The flag is set even though Process.Start runs later on a pool thread. The host
                // is not started twice while it is still coming up.
                _hostStarted = true;
            }
        }

        private static Boolean HostIsRunning()
        {
            Process[] processes = Process.GetProcessesByName("SharedSerialHost");

            // Only the first matching process is checked for exit.
            if (processes.Length == 0 || processes[0].HasExited)
                processes = Process.GetProcessesByName("SharedSerialHost.vshost"); // For test purposes...

            return (processes.Length > 0 && !processes[0].HasExited);
        }

        private static void StartHost()
        {
            String hostPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + HostProgramRelativePath;

            // Thrown exceptions are turned into a null result by ActivateHost, so a missing
            // install fails the activation without retrying.
            if (!File.Exists(hostPath))
                throw new Exception(hostPath + " doesn't exist.");

            Trace.WriteLine("Starting " + hostPath, "Servlink Serial Host Activation");
            Task.Run(() => Process.Start(hostPath)); // Useful to scope in background thread to prevent blocking UI...

            // Setting of Process.StartInfo.UseShellExecute to false is recommended by MSDN as it prevents launching
            // from other user's session, but Servlink 16.1.0 release failed with a 'File not found' exception when
            // this setting was changed from the default values.  The service user has a path environment variable
            // configured to point to the installation folder, so it appears that 'File not found' exception was
            // actually Window's misleading exception (see http://blogs.msdn.com/b/csharpfaq/archive/2010/07/02/msbuild-visual-studio-versions-and-the-specification-uservisualstudiobinpath-environment-variable.aspx).
        }

        private static TimeSpan NextOpenTimeout(TimeSpan openTimeout)
        {
            // Grows by 1.5x up to MaxWaitTime/4. For example, 200 → 300 → 450 → 675 ms …, capped
            // at 7500 ms for a 30 s MaxWaitTime.
            return TimeSpan.FromMilliseconds(Math.Min(openTimeout.TotalMilliseconds * 1.5D, MaxWaitTime.TotalMilliseconds / 4.0D));
        }
    }
}
