/*
 * Drives a button that opens the offline settings editor, with appearance properties read straight
 * from the descriptor. The command is enabled only while a parameter document is available and the
 * descriptor has at least one page. ParametersAvailable and ParametersUnavailable store or clear
 * that document and make WPF re-query command state. Execute hands the descriptor and document to
 * the SettingsManagerService.
 */
using System.Windows.Input;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.ColorRepresentations;
using Obtanix.ToolKit.Fonts;
using Obtanix.ToolKit.ImageRepresentations;
using Obtanix.ToolKit.Settings;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.OfflineEditorForm
{
    public class OfflineEditorButtonViewModel : ParameterDocumentUserViewModel
    {
        private OfflineEditorButtonDescriptor _descriptor;
        /// <summary>
        /// Set only by ParametersAvailable and cleared by ParametersUnavailable; null means no
        /// document is available.
        /// </summary>
        private IParameterDocument _parameterDocument;

        public OfflineEditorButtonViewModel(OfflineEditorButtonDescriptor descriptor, ParameterDocumentUserRegistry registry,
            ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, System.IServiceProvider serviceProvider) :
            base(descriptor, registry, pollingGroupProvider, serviceProvider)
        {
            _descriptor = descriptor;
            Initialize();
        }
        
        public OfflineEditorButtonViewModel(OfflineEditorButtonDescriptor descriptor, System.IServiceProvider serviceProvider, bool propagateChanges) :
            base(descriptor, serviceProvider, propagateChanges)
        {
            _descriptor = descriptor;
        }

        public LocalizedString ButtonText
        {
            get { return _descriptor.ButtonText; }
        }

        public SerializableColor TextColor
        {
            get { return _descriptor.TextColor; }
        }

        public SerializableColor ButtonColor
        {
            get { return _descriptor.ButtonColor; }
        }

        public SerializableFontSize FontSize
        {
            get { return _descriptor.FontSize; }
        }

        public SerializableImage Image
        {
            // Each read wraps the descriptor's image in a new SerializableImage, or returns null
            // when there is none.
            get { return _descriptor.Image == null ? null : new SerializableImage(_descriptor.Image); }
        }

        public SerializableImage GreyscaleImage
        {
            get { return _descriptor.Image == null ? null : new SerializableImage(_descriptor.Image).AsGreyscale; }
        }

        protected override void DescriptorPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            // GreyscaleImage is derived from the descriptor's Image rather than stored, so an
            // Image change must also announce it.
            base.DescriptorPropertyChanged(e);

            if(e.PropertyName.Equals("Image"))
            {
                SignalPropertyChanged(() => GreyscaleImage);
            }
        }

        public bool CanExecute()
        {
            // For example, with a document present but zero pages in the descriptor, the button
            // stays disabled.
            return _parameterDocument != null && _descriptor.Pages.PageCount > 0;
        }

        public void Execute(object parameter)
        {
            ((SettingsManagerService)GetService(typeof(SettingsManagerService))).ActivateOfflineSettingsEditor(_descriptor,
                _parameterDocument);
        }

        public override void ParametersAvailable(IParameterDocument paramDocument, IParameterPollingGroup pollingGroup)
        {
            _parameterDocument = paramDocument;
            // InvalidateRequerySuggested makes WPF command sources call CanExecute again, since
            // its result depends on this field and nothing else signals the change.
            CommandManager.InvalidateRequerySuggested();
        }

        public override void ParametersUnavailable(IParameterPollingGroup pollingGroup)
        {
            _parameterDocument = null;
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Security level changes do not affect this button.
        /// </summary>
        public override void SecurityLevelChanged(IParameterPollingGroup pollingGroup) { }
    }
}
