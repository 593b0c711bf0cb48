/*
 * Implements the designer's IUIService. Errors and messages go to a swappable IUserInteraction,
 * dialogs open over a fixed owner window, and two styles are published: a dialog font and a
 * highlight colour. Component editors and tool windows are reported as unavailable.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Obtanix.ToolKit;

namespace Obtanix.ToolKit
{
    public class UIService : IUIService
    {
        #region Fields
        private Hashtable _styles;
        private IUserInteraction _defaultUserInteraction;
        #endregion

        #region Constructors
        public UIService(IWin32Window ownerWindow, IUserInteraction userInteraction)
        {
            OwnerWindow = ownerWindow;
            _defaultUserInteraction = userInteraction;
            // The constructor's interaction is also kept as the default that
            // SetUserInteractionToDefault restores after a substitution.
            UserInteraction = userInteraction;
            _styles = new Hashtable();
            // Styles returns this Hashtable itself, so callers can change or add entries.
            _styles.Add("DialogFont", new Font("Tahoma", 8.25F, FontStyle.Regular));
            _styles.Add("HighlightColor", Color.FromArgb(255, 251, 233));
        }
        #endregion

        #region Properties
        public IUserInteraction UserInteraction { get; set; }

        public IWin32Window OwnerWindow { get; set; }
        #endregion

        #region IUIService Members
        public bool CanShowComponentEditor(object component)
        {
            return false;
        }

        public IWin32Window GetDialogOwnerWindow()
        {
            return OwnerWindow;
        }

        public void SetUserInteractionToDefault()
        {
            UserInteraction = _defaultUserInteraction;
        }

        public void SetUIDirty()
        {

        }

        public bool ShowComponentEditor(object component, IWin32Window parent)
        {
            return false;
        }

        public DialogResult ShowDialog(Form form)
        {
            return form.ShowDialog(this.OwnerWindow);
        }

        public void ShowError(Exception ex, string message)
        {
            // The message is followed by a blank line and the exception's full ToString text,
            // stack trace included.
            UserInteraction.DisplayError(null, message + Environment.NewLine + Environment.NewLine + ex.ToString());
        }

        public void ShowError(Exception ex)
        {
            UserInteraction.DisplayError(null, ex.ToString());
        }

        public void ShowError(string message)
        {
            UserInteraction.DisplayError(null, message);
        }

        /// <summary>
        /// Unlike the other message methods, this one bypasses UserInteraction and opens a
        /// MessageBox with no owner and the Asterisk icon, returning the button pressed.
        /// </summary>
        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show(null, message, caption, buttons, MessageBoxIcon.Asterisk);
        }

        public void ShowMessage(string message, string caption)
        {
            // InformUser takes the caption first and the message second.
            UserInteraction.InformUser(caption, message);
        }

        public void ShowMessage(string message)
        {
            UserInteraction.InformUser(null, message);
        }

        public bool ShowToolWindow(Guid toolWindow)
        {
            return false;
        }

        public IDictionary Styles
        {
            get { return _styles; }
        }
        #endregion
    }
}
