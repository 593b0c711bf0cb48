/*
 * Orders controls left to right, and top to bottom within the same X. For example, (10,50) comes
 * before (20,0).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Tool
{
    public class ControlLocationComparer : IComparer<Control>
    {
        public int Compare(Control xControl, Control yControl)
        {
            if (xControl.Location.X == yControl.Location.X)
                return xControl.Location.Y.CompareTo(yControl.Location.Y);
            else
                return xControl.Location.X.CompareTo(yControl.Location.X);
        }
    }
}
