/*
 * View model for a run button. It exposes the descriptor's command, arguments, text, colors, font
 * size and image for binding. When executed, it launches the command as an operating system
 * process. The image is offered both as is and as a greyscale version, and a change to the
 * descriptor's Image property also raises a change notification for the greyscale one. Launch
 * failures are written to the trace log and reported to the user through the injected
 * IUserInteraction rather than thrown.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Input;
    using Localize;
    using ColorRepresentations;
    using Fonts;
    using ImageRepresentations;

    public class RunButtonViewModel : ComponentViewModelBase
    {
        private readonly RunButtonDescriptor _descriptor;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// Native error code compared against a Win32Exception from Process.Start to add one extra
        /// trace line about browser registration.
        /// </summary>
        private const int NoBrowserErrorCode = unchecked((int)0x800401F5);

        public RunButtonViewModel(RunButtonDescriptor descriptor, IServiceProvider serviceProvider, IUserInteraction userInteraction)
            :base(descriptor, serviceProvider, false)
        {
            _descriptor = descriptor;
            _userInteraction = userInteraction;
        }

        public string Command { get { return _descriptor.Command; }  }
        public string CommandArguments { get { return _descriptor.CommandArguments; } }
        public LocalizedString ButtonText { get { return _descriptor.ButtonText; } }
        public SerializableColor TextColor { get { return _descriptor.TextColor; } }
        public SerializableColor ButtonColor { get { return _descriptor.ButtonColor; } }
        public SerializableFontSize FontSize { get { return _descriptor.FontSize; } }

        public SerializableImage Image
        {
            get
            {
                // Builds a new wrapper on each read; null when the descriptor has no image.
                return (_descriptor.Image != null) ? new SerializableImage(_descriptor.Image) : null;
            }
        }

        public SerializableImage GreyscaleImage
        {
            get
            {
                // Greyscale variant taken from a fresh wrapper of the same image; null when there
                // is no image, matching Image.
                return (_descriptor.Image != null) ? new SerializableImage(_descriptor.Image).AsGreyscale : null;
            }
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);
            // GreyscaleImage is computed rather than held on the descriptor, so an Image change
            // must also announce it here; other property names need nothing beyond the base
            // handler.
            if (e.PropertyName.Equals("Image"))
            {
                SignalPropertyChanged(() => GreyscaleImage);
            }
        }

        #region ICommand properties

        /// <summary>
        /// Ability to execute these commands is not tied to the object that is being commanded.
        /// </summary>
        public bool CanExecute()
        {
            return true;
        }

        /// <summary>
        /// Starts the configured command with its arguments.
        /// </summary>
        public void Execute(object parameter)
        {
            try
            {
                // An empty command is a silent no-op: no process is started and no message is
                // shown.
                if (string.IsNullOrEmpty(Command)) return;

                Process.Start(Command, CommandArguments);
            }
            catch (Exception ex)
            {
                // Every exception is caught here; a browser registration failure only adds one
                // trace line ahead of the general one.
                if (ex is Win32Exception && ((Win32Exception) ex).NativeErrorCode == NoBrowserErrorCode)
                {
                    Trace.WriteLine("Browser isn't registered properly");
                }
                Trace.WriteLine(string.Format("Failed to execute command. Command: '{0}', CommandArguments: '{1}', Message: '{2}', \n{3}", Command, CommandArguments, ex.Message, ex.StackTrace));
                // The user sees only a generic message pointing to the diagnostic log, where the
                // full details were just traced.
                _userInteraction.InformUser("ToolKit", "Failed to execute command.\n\nSelect 'Help' and then 'Diagnostic Log...' from the menu for details.");
            }
        }

        #endregion
    }
}
