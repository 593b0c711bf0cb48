/*
 * Shows one XCP measurement's latest value as text, taking the measurement from DataContext.
 * Reset, Suspend and both Update overloads print "N/A" whenever no XCPMessage is bound or the
 * bound message is not accessible.
 */
using System.Timers;
using System.Windows;
using System.Windows.Controls;

using ObdaFen.Core.Interfaces;
using ObdaFen.Core.Messages;

namespace ObdaFen.Core.XCP
{
    public class XCPIdleMessageViewModel : System.Windows.Controls.TextBlock
    {
        #region Fields

        /// <summary>
        /// Last value shown; NaN until an Update call stores a number.
        /// </summary>
        private double mScalarValue;
        #endregion

        #region Properties

        public bool HasReference { get { return DataContext is XCPMessage; } }

        private XCPMessage Reference { get { return DataContext as XCPMessage; } }
        #endregion

        #region Constructors

        public XCPIdleMessageViewModel()
        {
            mScalarValue = double.NaN;
        }

        #endregion

        #region Methods

        public void Reset()
        {
            // With a reference present, NaN is formatted next, so after Reset the text reads as
            // the culture's NaN symbol rather than a number.
            mScalarValue = double.NaN;
            if (!HasReference || !Reference.IsAccessible)
            {
                Text = string.IsInterned("N/A");
            }

            else
            {
                // "0.#####" keeps at most five decimals and drops trailing zeros, e.g. 3.1415926
                // shows as "3.14159" and 2.5 as "2.5".
                Text = string.Format("{0:0.#####}", mScalarValue);
            }
        }

        public void Suspend()
        {
            if (!HasReference || !Reference.IsAccessible)
            {
                Text = string.IsInterned("N/A");
            }

            else
            {
                Text = string.IsInterned("Suspended");
            }
        }

        public void Update(double value)
        {
            mScalarValue = value;
            if (!HasReference || !Reference.IsAccessible)
            {
                Text = string.IsInterned("N/A");
            }

            else
            {
                Text = string.Format("{0:0.#####}", mScalarValue);
            }
        }

        public void Update(int key, string value)
        {
            mScalarValue = key;
            if (!HasReference || !Reference.IsAccessible)
            {
                Text = string.IsInterned("N/A");
            }

            else
            {
                // Shows the enumeration text with its numeric key, e.g. key 2 and "Open" give
                // "Open (2)".
                Text = string.Format("{0} ({1})", value, mScalarValue);
            }
        }
        #endregion
    }
}
