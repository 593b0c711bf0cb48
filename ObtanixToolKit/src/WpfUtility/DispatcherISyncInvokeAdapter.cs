/*
 * Exposes a WPF Dispatcher through the ISynchronizeInvoke interface used by Windows Forms style
 * code, so callers of that interface can marshal work onto the dispatcher's thread. Invoke runs
 * synchronously and returns the delegate's result. InvokeRequired is true on any thread without
 * access to the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;

namespace Obtanix.ToolKit.WpfUtility
{
    public class DispatcherISyncInvokeAdapter : ISynchronizeInvoke
    {
        private readonly Dispatcher _dispatcher;

        public DispatcherISyncInvokeAdapter(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public System.IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            _dispatcher.BeginInvoke(method, args);
            return null;
        }

        public object EndInvoke(System.IAsyncResult result)
        {
            return null;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return _dispatcher.Invoke(method, args);
        }

        public bool InvokeRequired
        {
            get { return !_dispatcher.CheckAccess(); }
        }
    }
}
