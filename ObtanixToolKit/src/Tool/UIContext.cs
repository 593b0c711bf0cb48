using System;
using System.Windows.Threading;
using System.Windows;
using System.ComponentModel;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// The UIContext provides utilities that have to do with executing UI-related
    /// actions on the UI thread.
    /// </summary>
    public class UIContext
    {
        private static Dispatcher _dispatcher;

        /// <summary>
        /// The XAML dispatcher.
        /// </summary>
        public static Dispatcher Dispatcher
        {
            get
            {
                // With no dispatcher assigned, this falls back to the dispatcher of the calling
                // thread, so the first thread that asks is treated as the UI thread unless the
                // setter is used at startup.
                return (_dispatcher == null) ? Dispatcher.CurrentDispatcher : _dispatcher;
            }
            set
            {
                _dispatcher = value;
            }
        }

        /// <summary>
        /// Determines if we're at design time.
        /// </summary>
        public static bool IsDesignTime
        {
            get
            {
                // This is unknown if MainWindow is null--at dialog creation time, for instance
                if (Application.Current.MainWindow == null)
                    return false;

                return DesignerProperties.GetIsInDesignMode(Application.Current.MainWindow);
            }
        }

        /// <summary>
        /// Runs an action on the UI Dispatcher thread.
        /// </summary>
        /// <param name="action">The action to run.</param>
        public static void Run(Action action)
        {
            // Only the dispatcher's own thread runs the action inline; any other thread queues it
            // asynchronously, so callers must not rely on it having finished.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
