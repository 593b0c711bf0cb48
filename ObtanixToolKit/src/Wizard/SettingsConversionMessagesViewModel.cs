/*
 * Collects conversion errors, warnings and information as IUserMessages and exposes them for
 * binding, along with counts and summary text. Messages is an ObservableCollection, so a bound
 * view sees each add and clear. The counts and strings are recalculated from the collection each
 * time they are read, so they always reflect its current contents.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Obtanix.SettingsConversion;

namespace Obtanix.ToolKit.Wizard
{
    public class SettingsConversionMessagesViewModel : IUserMessages
    {
        public SettingsConversionMessagesViewModel()
        {
            Messages = new ObservableCollection<MessageViewModel>();
        }

        public ObservableCollection<MessageViewModel> Messages { get; private set; }

        public int ErrorCount
        {
            get { return Messages.Where(item => item.MessageType == MessageType.Error).Count(); }
        }

        public string ErrorMessagesStatus
        {
            // Singular only for exactly one: 1 gives "1 Error", while 0 gives "0 Errors".
            get { return (ErrorCount == 1 ? ErrorCount + " Error" : ErrorCount + " Errors"); }
        }

        private int WarningCount
        {
            get { return Messages.Where(item => item.MessageType == MessageType.Warning).Count(); }
        }

        public string WarningMessagesStatus
        {
            get { return (WarningCount == 1 ? WarningCount + " Warning" : WarningCount + " Warnings"); }
        }

        public string ConversionMessage
        {
            get
            {
                // The heading is chosen by whether any error exists, so warnings and information
                // alone still read as success.
                return ErrorCount > 0
                    ? string.Format("Settings reassociation failed due to the following errors:")
                    : string.Format("Settings reassociated successfully.\n\nPlease review the following warnings and/or information:");
            }
        }

        public string ErrorsAsString
        {
            // Join calls ToString on each message, which returns its Description. For example,
            // errors "A" and "B" produce "A; B", and no errors produce an empty string.
            get { return string.Join("; ", Messages.Where(item => item.MessageType == MessageType.Error)); }
        }

        public void ClearMessages()
        {
            Messages.Clear();
        }

        public void AddError(string error)
        {
            Messages.Add(new MessageViewModel(error, MessageType.Error));
        }

        public void AddWarning(string warning)
        {
            Messages.Add(new MessageViewModel(warning, MessageType.Warning));
        }

        public void AddInformation(string information)
        {
            Messages.Add(new MessageViewModel(information, MessageType.Information));
        }

        public enum MessageType
        {
            Error,
            Warning,
            Information,
        }

        public class MessageViewModel
        {
            public MessageViewModel(string description, MessageType messageType)
            {
                Description = description;
                MessageType = messageType;
            }

            public string Description { get; private set; }

            public MessageType MessageType { get; private set; }

            /// <summary>
            /// Returning Description is what makes ErrorsAsString and any plain text display show
            /// the message text.
            /// </summary>
            public override string ToString()
            {
                return Description;
            }
        }
    }
}
