/*
 * Holds three read-only message strings for the save-values disabled view, all fixed at
 * construction, and derives two flags that tell whether the disabled and confirmation messages
 * have visible text.
 */
using System;
using System.Windows;

namespace Obtanix.ToolKit.SaveValues
{
    /// <summary>
    /// View model for the SaveValuesDisabledView.xaml
    /// </summary>
    class SaveValuesDisabledViewModel
    {
        #region Constructor
        public SaveValuesDisabledViewModel(string disabledMessage, string confirmationMessage,
            string proceedMessage)
        {
            this.DisabledMessage = disabledMessage;
            this.ConfirmationMessage = confirmationMessage;
            this.ProceedMessage = proceedMessage;
        }
        #endregion


        #region Public Properties
        public string DisabledMessage { get; }

        /// <summary>
        /// Null, empty and whitespace-only text all count as unavailable, so "  " gives false.
        /// </summary>
        public bool DisabledMessageAvailable
        {
            get
            {
                return !String.IsNullOrWhiteSpace(this.DisabledMessage);
            }
        }

        public string ConfirmationMessage { get; }

        public bool ConfirmationMessageAvailable
        {
            get
            {
                return !String.IsNullOrWhiteSpace(this.ConfirmationMessage);
            }
        }

        public string ProceedMessage { get; }
        #endregion
    }
}
