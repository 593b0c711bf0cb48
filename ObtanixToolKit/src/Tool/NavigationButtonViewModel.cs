/*
 * Exposes a navigation button's appearance from its descriptor to WPF binding and acts as the
 * button's command. Executing the command switches the shared PagesViewModel to the descriptor's
 * target page. Availability changes in the pages model trigger a WPF command requery, so
 * CanExecute is evaluated again.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using System.Windows.Input;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;

namespace Obtanix.ToolKit.Tool
{
    public class NavigationButtonViewModel : ComponentViewModelBase
    {
        public NavigationButtonViewModel(NavigationButtonDescriptor descriptor, IServiceProvider serviceProvider) : base(descriptor, serviceProvider, false)
        {
            _descriptor = descriptor;
            // The service provider must supply a PagesViewModel; the cast throws for any other
            // type, and the subscription on the next line needs a non-null result.
            _pagesViewModel = (PagesViewModel)serviceProvider.GetService(typeof(PagesViewModel));
            _pagesViewModel.PageAvailabilityChanged += PageAvailabilityChanged;
        }

        public LocalizedString ButtonText
        {
            get
            {
                return _descriptor.ButtonText;
            }
        }

        public SerializableColor TextColor
        {
            get
            {
                return _descriptor.TextColor;
            }
        }

        public SerializableColor ButtonColor
        {
            get
            {
                return _descriptor.ButtonColor;
            }
        }

        public SerializableFontSize FontSize
        {
            get
            {
                return _descriptor.FontSize;
            }
        }

        public SerializableImage Image
        {
            get
            {
                if (_descriptor.Image == null)
                {
                    return null;
                }

                return new SerializableImage(_descriptor.Image);
            }
        }

        /// <summary>
        /// A new greyscale copy is built from the descriptor image on each read.
        /// </summary>
        public SerializableImage GreyscaleImage
        {
            get
            {
                if (_descriptor.Image == null)
                {
                    return null;
                }

                return new SerializableImage(_descriptor.Image).AsGreyscale;
            }
        }

        protected override void DescriptorPropertyChanged(PropertyChangedEventArgs e)
        {
            base.DescriptorPropertyChanged(e);

            // GreyscaleImage derives from the same descriptor image, so an Image change is also
            // signalled for it.
            if (e.PropertyName.Equals("Image"))
            {
                SignalPropertyChanged(() => GreyscaleImage);
            }
        }

        #region Commands
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Required function signature for WPF Command.")]
        public bool CanExecute()
        {
            // An empty GUID means no target page, so the command is disabled; otherwise the result
            // follows the pages model's availability for that page.
            return (_descriptor.PageGuid != Guid.Empty) && (_pagesViewModel.IsPageAvailable(_descriptor.PageGuid));
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Required function signature for WPF Command.")]
        public void Execute(object parameter)
        {
            // Execute repeats only the empty-GUID check and leaves availability to CanExecute.
            if (_descriptor.PageGuid == Guid.Empty)
            {
                return;
            }

            _pagesViewModel.CurrentPage = _pagesViewModel.GetPage(_descriptor.PageGuid);
        }

        private void PageAvailabilityChanged()
        {
            // Required for updating WPF command requeries.
            CommandManager.InvalidateRequerySuggested();
        }
        #endregion Commands

        private readonly NavigationButtonDescriptor _descriptor;
        private readonly PagesViewModel _pagesViewModel;
    }
}
