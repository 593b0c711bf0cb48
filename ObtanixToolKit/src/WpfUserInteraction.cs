/*
 * Shows messages and questions in WPF message boxes owned by a given window, using the caller's
 * title, or the default title when that one is null or empty. Wait and StopWaiting keep a count
 * and set the owner window's Cursor. The wait cursor therefore covers only that window and stays
 * until every Wait is matched.
 */
using Obtanix.ToolKit.WpfUtility;
using System.Windows;
using System.Windows.Input;

namespace Obtanix.ToolKit
{
    public class WpfUserInteraction : IUserInteraction
    {
        private readonly string _defaultTitle;
        private readonly Window _owner;
        /// <summary>
        /// Counts Wait calls not yet matched by StopWaiting; it never drops below zero.
        /// </summary>
        private int _waitingReferenceCount;

        public WpfUserInteraction(Window owner, string defaultWindowTitle)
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
            return _defaultTitle;
        }

        public void InformUser(string title, string message)
        {
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Asterisk);
        }

        public void WarnUser(string title, string message)
        {
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        public bool WarnUserYesNo(string title, string question)
        {
            return MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes;
        }

        public void DisplayError(string title, string message)
        {
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Error);
        }

        public void DisplayErrorWithStopSign(string title, string message)
        {
            // MessageBoxImage.Stop is the stop-sign icon.
            MessageBox.Show(_owner, message, GetCaption(title), MessageBoxButton.OK, MessageBoxImage.Stop);
        }

        public UserSelection AskUserYesNoCancel(string title, string question)
        {
            return CreateUserSelection(MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButton.YesNoCancel, MessageBoxImage.Question));
        }

        public bool AskUserYesNo(string title, string question)
        {
            return MessageBox.Show(_owner, question, GetCaption(title), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
        }

        public void Wait()
        {
            // The window's Cursor also applies over its child elements that set no cursor of their
            // own, but not over other windows.
            _owner.Cursor = Cursors.Wait;
            _waitingReferenceCount++;
        }

        public void StopWaiting()
        {
            if (_waitingReferenceCount > 0)
            {
                _waitingReferenceCount--;
            }
            if (_waitingReferenceCount <= 0)
            {
                // Arrow returns only when the count reaches zero; surplus calls at zero set Arrow
                // again. Example: two Wait calls need two StopWaiting calls before the arrow
                // returns.
                _owner.Cursor = Cursors.Arrow;
            }
        }

        public bool IsWaiting
        {
            // Compares the window's cursor rather than the count, so a cursor changed elsewhere on
            // the window changes the answer.
            get { return _owner.Cursor == Cursors.Wait; }
        }

        public void SetOwner(Window window)
        {
            // An owned window stays in front of its owner, and is minimized and closed along with
            // it.
            window.Owner = _owner;
        }
        #endregion

        #region Private Methods
        private UserSelection CreateUserSelection(MessageBoxResult result)
        {
            // Closing a Yes/No/Cancel box without choosing returns Cancel. Any result other than
            // Cancel or No counts as Yes.
            if (result == MessageBoxResult.Cancel)
                return UserSelection.Cancel;

            if (result == MessageBoxResult.No)
                return UserSelection.No;

            return UserSelection.Yes;
        }
        #endregion
    }
}
