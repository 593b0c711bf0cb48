/*
 * Lets the user pick a display language from the locales that LocalizationProvider offers, and
 * applies the choice. The constructor wraps each entry of ResourceLocales once, so the list shows
 * native names and does not follow later changes to the locales. AssignSelectedLanguage writes the
 * current selection to both LocalizationProvider and ApplicationProperties.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq.Expressions;
using System.Windows;
using Obtanix.Localize;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit
{
    internal class LanguageSelectionViewModel : DialogViewModel, INotifyPropertyChanged
    {
        private CultureInfoWrapper _selectedCultureInfoWrapper;

        public LanguageSelectionViewModel(Window view, Window owner)
          : base(view, owner)
        {
            CultureInfoWrappers = new List<CultureInfoWrapper>();
            foreach (var cultureInfo in LocalizationProvider.ResourceLocales)
            {
                var cultureInfoWrapper = new CultureInfoWrapper(cultureInfo);
                CultureInfoWrappers.Add(cultureInfoWrapper);
            }
        }

        public void AssignSelectedLanguage()
        {
            // With nothing selected, the provider's culture is set to null. The application
            // setting then reads the value back from the provider rather than from the selection,
            // so both hold whatever the provider's setter stored.
            LocalizationProvider.CurrentCulture = SelectedCultureInfoWrapper != null ? SelectedCultureInfoWrapper.CultureInfo : null;
            ApplicationProperties.Singleton.CurrentCulture = LocalizationProvider.CurrentCulture;
        }
        
        public List<CultureInfoWrapper> CultureInfoWrappers { get; private set; }
        
        public CultureInfoWrapper SelectedCultureInfoWrapper
        {
            get { return _selectedCultureInfoWrapper; }
            set
            {
                _selectedCultureInfoWrapper = value;
                // The change is reported on every assignment, even when the same wrapper is set
                // again.
                SignalPropertyChanged(() => SelectedCultureInfoWrapper);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void SignalPropertyChanged(Expression<System.Func<object>> property)
        {
            PropertyChanged.Notify(property);
        }

        internal class CultureInfoWrapper
        {
            private readonly CultureInfo _cultureInfo;

            public CultureInfoWrapper(CultureInfo cultureInfo)
            {
                _cultureInfo = cultureInfo;
            }

            public CultureInfo CultureInfo
            {
                get { return _cultureInfo; }
            }

            public override string ToString()
            {
                // Each language appears under its own name for itself, whatever the current UI
                // culture is.
                return _cultureInfo.NativeName;
            }

            public override int GetHashCode()
            {
                return _cultureInfo.GetHashCode();
            }
        }
    }
}
