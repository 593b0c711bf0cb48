/*
 * View model for editing a lookup table parameter. EditValue opens the settings lookup table
 * editor modally over the user interaction owner and formats numbers with the application's
 * decimal precision unless NumberFormat is changed first.
 */
using System;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Tool;
using Obtanix.Sid;
using Obtanix.Localize;

namespace Obtanix.ToolKit.Settings
{
    public class LookupTableViewModel : CompositeTypeViewModel, IFormatable
    {
        private readonly IUserInteraction _userInteraction;

        public LookupTableViewModel(IUserInteraction userInteraction, IParameterDescriptor paramDescriptor, LocalizedString identifier, IServiceProvider serviceProvider)
            : base(paramDescriptor, identifier, serviceProvider)
        {
            _userInteraction = userInteraction;
            NumberFormat = ApplicationProperties.Singleton.DecimalPrecision;
        }

        public NumberFormat NumberFormat { get; set; }

        public override void EditValue(object parameter)
        {
            // The descriptor must be a LookupTableDescriptor and the owner a WPF Window, since
            // these casts throw InvalidCastException for other types. ParameterDocument must
            // already be set, as CanEditValue reports.
            var viewModel = new SettingsLookupTableEditorViewModel(
                new SettingsLookupTableEditorView(),
                _userInteraction,
                (LookupTableDescriptor)ParameterDescriptor,
                NumberFormat,
                (System.Windows.Window)_userInteraction.Owner);
            viewModel.ParametersAvailable(ParameterDocument, NullParameterPollingGroup.Singleton);
            viewModel.ShowDialog();
        }
    }
}
