/*
 * Backs the dialog where unresolved setting names from a conversion are mapped by hand. The panel
 * is built from the conversion result, so mapping is enabled and each mapping is applied to that
 * result's difference as it is made. MappedSettings exposes the panel's live list, and
 * ResolveSettings only sets SettingsResolved for the caller to read once the dialog closes.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Obtanix.Sid;
using Obtanix.Settings;
using Obtanix.SettingsConversion;
using Obtanix.WinFormsUtility;

namespace Obtanix.ToolKit.Settings
{
    internal class SettingsResolutionViewModel : Obtanix.ToolKit.WpfUtility.DialogViewModel
    {
        private readonly SettingsFile _targetFile;
        private readonly ISidDocument _targetSidDocument;

        public SettingsResolutionViewModel(Window view, IWin32Window owner, ConversionResult result, ISidDocument targetSidDocument, IUserMessages userMessages)
            : base(view, owner)
        {
            _targetFile = result.SettingsFile;
            _targetSidDocument = targetSidDocument;
            NameDifferencesPanelViewModel = new NameDifferencesPanelViewModel(result);
        }

        public NameDifferencesPanelViewModel NameDifferencesPanelViewModel { get; private set; }

        public IEnumerable<SettingsMap> MappedSettings
        {
            get { return NameDifferencesPanelViewModel.SettingNameMappings; }
        }

        public bool SettingsResolved { get; private set; }

        public void ResolveSettings()
        {
            SettingsResolved = true;
        }

        public bool CanResolveSettings() { return true; }
    }
}
