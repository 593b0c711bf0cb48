using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Obtanix.ToolKit.Wizard
{
    /// <summary>
    /// This interface is used by the IWizardController interface.
    /// </summary>
    public interface IWizardUI : IWin32Window, IDisposable, ISynchronizeInvoke
    {
        /// <summary>
        /// get or set the value indicating whether the next button is enabled for user clicking
        /// </summary>
        bool NextButtonEnabled
        {
            // The controller switches this off to stop the user from advancing until the current
            // panel's input is valid.
            get;
            set;
        }

        /// <summary>
        /// get or set the name of the next button
        /// </summary>
        string NextButtonText
        {
            // Lets a controller relabel the button, for example on the final step.
            get;
            set;
        }

        /// <summary>
        /// get or set the value indicating whether the cancel button is enabled for user clicking
        /// </summary>
        bool CancelButtonEnabled
        {
            // Separate from visibility, so cancel can stay shown but be greyed out during a step.
            get;
            set;
        }

        /// <summary>
        /// get or set the value indicating whether the cancel button is visible
        /// </summary>
        bool CancelButtonVisible
        {
            get;
            set;
        }

        /// <summary>
        /// show the panel with the specified title and description
        /// </summary>
        /// <param name="panel">the panel to show</param>
        /// <param name="title">the title to display with the panel</param>
        /// <param name="subtitle">the sub-title to display with the panel</param>
        void SwitchPanel(Control panel, string title, string subtitle);

        /// <summary>
        /// get the currently active control
        /// </summary>
        Control CurrentPanel { get; }

        /// <summary>
        /// notify that the next button is clicked
        /// </summary>
        event EventHandler NextButtonClicked;

        /// <summary>
        /// notify that the cancel button is clicked
        /// </summary>
        event EventHandler CancelButtonClicked;

        /// <summary>
        /// show busy state for the UI
        /// </summary>
        void ShowBusyState();

        /// <summary>
        /// show ready state for the UI
        /// </summary>
        void ShowReadyState();

        /// <summary>
        /// perform the next button click logic
        /// </summary>
        void NextButtonPerformClick();

        /// <summary>
        /// show the specified message with the provided buttons in the appropriate form
        /// </summary>
        /// <param name="text">the text to show</param>
        /// <param name="buttons">the buttons to show</param>
        /// <param name="icon">the icon type to show</param>
        void ShowMessageBox(string text, MessageBoxButtons buttons, MessageBoxIcon icon);

        /// <summary>
        /// Get/Set the mouse pointer;
        /// </summary>
        Cursor Cursor { get; set; }
    }
}
