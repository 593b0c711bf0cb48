/*
 * Orders control descriptors by X and then by Y, so (3, 50) comes before (5, 0), (5, 10) before
 * (5, 20), and equal locations compare as zero.
 */
using System;
using System.Collections.Generic;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Compares the location of two control descriptors.
    /// </summary>
    public class ControlDescriptorLocationComparer : IComparer<IControlDescriptor>
    {
        #region IComparer<IControlDescriptor> Members

        public int Compare(IControlDescriptor xControl, IControlDescriptor yControl)
        {
            if (xControl.Location.X == yControl.Location.X)
                return xControl.Location.Y.CompareTo(yControl.Location.Y);

            return xControl.Location.X.CompareTo(yControl.Location.X);
        }

        #endregion
    }
}
