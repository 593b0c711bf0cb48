/*
 * Shows messages and questions in Windows Forms message boxes owned by a given window, and manages
 * a wait cursor. Each dialog uses the caller's title, or the default title when that one is null
 * or empty. Calls to Wait and StopWaiting are counted, so nested waits keep the wait cursor until
 * the outermost wait ends.
 */
using System.Windows.Forms;

namespace Obtanix.ToolKit
{
    public class WinFormsUserInteraction : IUserInteraction
    {
        private readonly string _defaultTitle;
        private readonly IWin32Window _owner;
        /// <summary>
        /// Counts Wait calls not yet matched by StopWaiting; it never drops below zero.
        /// </summary>
        private int _waitingReferenceCount;

        public WinFormsUserInteraction(IWin32Window owner, string defaultWindowTitle)
        {
            _owner = owner;
            _defaultTitle = defaultWindowTitle;
        }

        #region IUserInteraction Members

        public object Owner
        {
            get { return _owner; }
        }

        private string GetCaption(string title)
        {
            if (!string.IsNullOrEmpty(title))
            {
                return title;
            }
            // Example: a title of null or "" shows the default title given to the constructor.
            return _defaultTitle;
        }

        public void InformUser(string title, string message)
        {
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        public void WarnUser(string title, string message)
        {
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public bool WarnUserYesNo(string title, string question)
        {
            return MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes;
        }

        public void DisplayError(string title, string message)
        {
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public void DisplayErrorWithStopSign(string title, string message)
        {
            // Hand is the stop-sign icon.
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        public UserSelection AskUserYesNoCancel(string title, string question)
        {
            return CreateUserSelection(MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question));
        }

        public bool AskUserYesNo(string title, string question)
        {
            return MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public void Wait()
        {
            _waitingReferenceCount++;
            // Cursor.Current sets the application's cursor rather than one window's.
            Cursor.Current = Cursors.WaitCursor;
        }

        public bool IsWaiting
        {
            // Reads the cursor rather than the count, so it also reports a wait cursor set by
            // other code, and reports false if the cursor was reset during a wait.
            get { return Cursor.Current == Cursors.WaitCursor; }
        }

        public void StopWaiting()
        {
            if (_waitingReferenceCount > 0)
            {
                _waitingReferenceCount--;
            }
            // Example: Wait, Wait, StopWaiting leaves the count at 1 and the wait cursor on; a
            // second StopWaiting brings it to 0 and restores the default. Extra calls at 0 reset
            // the cursor again.
            if (_waitingReferenceCount <= 0)
            {
                Cursor.Current = Cursors.Default;
            }
        }

        public void SetOwner(System.Windows.Window window)
        {
            // A WPF window cannot take a Windows Forms owner directly, so the helper sets its
            // native owner to this owner's handle, which keeps the WPF window above it.
            var owner = new System.Windows.Interop.WindowInteropHelper(window);
            owner.Owner = _owner.Handle;
        }
        #endregion

        #region Private Methods
        private UserSelection CreateUserSelection(DialogResult result)
        {
            // Closing a Yes/No/Cancel box without choosing also returns Cancel. Any result other
            // than Cancel or No counts as Yes.
            if (result == DialogResult.Cancel)
                return UserSelection.Cancel;

            if (result == DialogResult.No)
                return UserSelection.No;

            return UserSelection.Yes;
        }
        #endregion
    }
}
