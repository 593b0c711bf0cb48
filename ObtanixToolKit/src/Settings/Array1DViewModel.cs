/*
 * View model for editing a one-dimensional array parameter. EditValue opens it modally in the
 * settings lookup table editor, using the application's decimal precision as the number format.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Settings
{
    public class Array1DViewModel : CompositeTypeViewModel, IFormatable
    {
        private readonly IUserInteraction _userInteraction;

        public Array1DViewModel(IUserInteraction userInteraction, IParameterDescriptor paramDescriptor, LocalizedString identifier, IServiceProvider serviceProvider)
            : base(paramDescriptor, identifier, serviceProvider)
        {
            _userInteraction = userInteraction;
            NumberFormat = ApplicationProperties.Singleton.DecimalPrecision;
        }

        public NumberFormat NumberFormat { get; set; }

        public override void EditValue(object parameter)
        {
            // ParameterDocument must already be set, which CanEditValue reports. The descriptor
            // must be a ParameterDescriptor and the owner a WPF Window, since these casts throw
            // InvalidCastException for other types.
            var viewModel = new SettingsLookupTableEditorViewModel(
                new SettingsLookupTableEditorView(),
                _userInteraction,
                (ParameterDescriptor)ParameterDescriptor,
                NumberFormat,
                (System.Windows.Window)_userInteraction.Owner);
            viewModel.ParametersAvailable(ParameterDocument, NullParameterPollingGroup.Singleton);
            viewModel.ShowDialog();
        }
    }
}
