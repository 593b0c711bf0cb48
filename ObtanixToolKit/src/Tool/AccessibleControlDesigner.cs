using System;
using Accessibility;
using System.Runtime.InteropServices;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Collections;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Swaps in a window target on each child control at design time so that accessibility requests
    /// for a child are answered with that child's own AccessibleObject.
    /// </summary>
    class AccessibleControlDesigner : System.Windows.Forms.Design.ControlDesigner
    {
        private const int OBJID_CLIENT = -4;
        private const int WM_GETOBJECT = 0x3D;
                
        //Get an address to an object's IAccessible interface
        [DllImport("OLEACC.DLL", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr LresultFromObject(ref Guid refiid, IntPtr wParam, IntPtr pAcc);

        /// <summary>
        /// Overridden. 
        /// </summary>
        public override AccessibleObject AccessibilityObject
        {
            get
            {
                // Targets are attached lazily, the first time the accessibility object is asked
                // for, and any control added later is picked up on the next request.
                AttachWindowTargets();

                return base.AccessibilityObject;
            }
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <param name="x">Not used.</param>
        /// <param name="y">Not used.</param>
        protected override void OnMouseDragBegin(int x, int y)
        {
            // The original targets are restored before a drag so the designer's own message
            // handling for the drag is not intercepted.
            DetachWindowTargets();
            base.OnMouseDragBegin(x, y);
        }

        /// <summary>
        /// Overridden.
        /// </summary>
        /// <param name="disposing">Specifies whether or not to remove the custom window target.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each child's original target must be restored on dispose; otherwise the controls
                // would keep routing messages through this designer after it is gone.
                DetachWindowTargets();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Attaches window targets to all added controls.
        /// </summary>
        private void AttachWindowTargets()
        {
            if (this.Control != null)
            {
                RecursivelyAddWindowTargets(this.Control);
            }
        }

        /// <summary>
        /// Detaches any attached window targets.
        /// </summary>
        private void DetachWindowTargets()
        {
            foreach (WindowTarget target in _mControlTargets.Values)
            {
                target.ThisControl.WindowTarget = target.OldTarget;
            }

            _mControlTargets.Clear();
        }

        /// <summary>
        /// Helper function that adds a window target for a control.
        /// </summary>
        /// <param name="parent"></param>
        private void RecursivelyAddWindowTargets(Control parent)
        {
            if (parent == null)
            {
                return;
            }

            foreach (Control child in parent.Controls)
            {
                // The Hashtable is keyed by control, so each control is wrapped only once. A
                // control whose role is already Client is left alone, though its children are
                // still visited.
                if (!_mControlTargets.Contains(child) &&
                    child.AccessibilityObject.Role != AccessibleRole.Client)
                {
                    WindowTarget target = new WindowTarget();
                    target.ThisControl = child;
                    // The previous target is kept so that every message not handled here is
                    // forwarded to it and it can be restored when the designer detaches.
                    target.OldTarget = child.WindowTarget;
                    child.WindowTarget = target;

                    _mControlTargets.Add(child, target);
                }

                RecursivelyAddWindowTargets(child);
            }
        }

        /// <summary>
        /// Family window target for the actual controls from the Control class.
        /// </summary>
        private class WindowTarget : IWindowTarget
        {
            private Control _ctl;
            private IWindowTarget _oldTarget;

            #region IWindowTarget Members

            /// <summary>
            /// Not used.
            /// </summary>
            /// <param name="handle"></param>
            public void OnHandleChange(IntPtr handle)
            {
            }

            /// <summary>
            /// The control object.
            /// </summary>
            public Control ThisControl
            {
                get { return _ctl; }
                set { _ctl = value; }
            }

            /// <summary>
            /// The old window target.
            /// </summary>
            public IWindowTarget OldTarget
            {
                get { return _oldTarget; }
                set { _oldTarget = value; }
            }

            /// <summary>
            /// This method overrides the needed native windows events and handles them appropriately.
            /// </summary>
            /// <param name="m">The message received.</param>
            public void OnMessage(ref Message m)
            {
                if (m.Msg == WM_GETOBJECT)
                {
                    // Only a request for the client object is answered here. Other object IDs for
                    // WM_GETOBJECT fall through with the default result of the message, and they
                    // are not passed to the old target either.
                    if (OBJID_CLIENT == (int)m.LParam)
                    {
                        Guid guid = new Guid("{618736E0-3C3D-11CF-810C-00AA00389B71}");
                        try
                        {
                            IAccessible acc;

                            acc = (IAccessible)_ctl.AccessibilityObject;

                            if (acc == null)
                            {
                                m.Result = IntPtr.Zero;
                                return;
                            }

                            // LresultFromObject takes its own reference, so the one added by
                            // GetIUnknownForObject is released in the finally block whatever the
                            // outcome.
                            IntPtr pUnknown = Marshal.GetIUnknownForObject(acc);

                            try
                            {
                                m.Result = LresultFromObject(ref guid, m.WParam, pUnknown);
                            }
                            finally
                            {
                                Marshal.Release(pUnknown);
                            }

                        }
                        catch (Exception ex)
                        {
                            throw ex;
                        }
                    }
                }
                else
                {
                    // Every message other than WM_GETOBJECT goes to the saved target, which keeps
                    // the control's normal behaviour unchanged.
                    _oldTarget.OnMessage(ref m);
                }
            }

            #endregion
        }

        private WindowTarget _mWndTarget = new WindowTarget();
        private Hashtable _mControlTargets = new Hashtable();
    }
}
