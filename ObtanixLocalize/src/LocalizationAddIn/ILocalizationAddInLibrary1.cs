// Add-in contract: the translation library that LocalizationProvider loads from its add-in folder.
using System;
using System.Globalization;

namespace Obtanix.LocalizationAddIn
{
    public interface ILocalizationAddInLibrary1 : IDisposable
    {
        CultureInfo[] Locales { get; }

        string GetLocalizationIndex(string[] parameterName, string defaultText);

        string LocalizedText(string localizationIndex, CultureInfo culture);
    }
}
