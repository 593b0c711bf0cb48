/*
 * Array1DRow is a settings row for array-valued parameters. It holds a number format that starts
 * as the application's decimal precision and can be replaced through the IFormatable property. Its
 * launch button opens a lookup-table editor dialog, built from the row's descriptor, that format
 * and the owner window of the user-interaction object.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using DataAccess;
    using Sid.Descriptors;
    using Tool;

    [SuppressMessage("StyleCopPlus.StyleCopPlusRules", "SP2101:MethodMustNotContainMoreThanOneEmptyLine", Justification = "Read-only members are causing StyleCop.Plus to throw false errors.")]
    public class Array1DRow : CompositeTypeRow, IFormatable
    {
        private NumberFormat _numberFomat;
        private IUserInteraction _userInteraction;

        public Array1DRow(ToolParameterName toolParameterName, ParameterDescriptor descriptor, IUserInteraction userInteraction)
            : base(toolParameterName, descriptor)
        {
            // Seeded from the application-wide precision so the row has a format even if
            // SetNumberFormat is never called on the panel holding it.
            _numberFomat = ApplicationProperties.Singleton.DecimalPrecision;
            _userInteraction = userInteraction;
        }

        public NumberFormat NumberFormat
        {
            get
            {
                return _numberFomat;
            }

            set
            {
                _numberFomat = value;
            }
        }

        protected override void OnLaunchButtonClick(object sender, EventArgs e)
        {
            // The descriptor is cast through object, so a descriptor that is not a
            // ParameterDescriptor fails here at run time with an InvalidCastException.
            SettingsLookupTableEditorViewModel view = new SettingsLookupTableEditorViewModel(new SettingsLookupTableEditorView(),
                                                    _userInteraction,
                                                    (ParameterDescriptor)(object)_descriptor,
                                                    _numberFomat,
                                                    (System.Windows.Forms.IWin32Window)_userInteraction.Owner);

            // The editor receives the row's parameter document, with
            // NullParameterPollingGroup.Singleton as its polling group, before the dialog is
            // shown.
            view.ParametersAvailable(_paramDocument, NullParameterPollingGroup.Singleton);
            view.ShowDialog();
        }
    }
}
