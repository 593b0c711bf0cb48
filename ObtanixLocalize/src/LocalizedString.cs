/*
 * LocalizedString pairs a fixed default text with an optional localization index, and the text it
 * shows comes from LocalizationProvider.LocalizedText, which receives both. The attached
 * LocalizedStringConverter ties how the type is edited and converted to whether
 * LocalizationProvider.AddInAssigned is set. Equality compares both fields, and the hash uses the
 * default text alone.
 */
namespace Obtanix.Localize
{
    using System;
    using System.ComponentModel;
    using Obtanix.Localize;

    [Serializable, TypeConverter(typeof(LocalizedStringConverter))]
    public class LocalizedString : IEquatable<LocalizedString>
    {
        private readonly string _defaultText;
        private readonly string _localizationIndex;

        /// <summary>
        /// A null default text is replaced by an empty string, so DefaultText is never null, and
        /// GetHashCode and converters can call members on it.
        /// </summary>
        public LocalizedString(string defaultText)
        {
            this._defaultText = defaultText;
            if (this._defaultText == null)
            {
                this._defaultText = string.Empty;
            }
        }

        public LocalizedString(string defaultText, string localizationIndex) : this(defaultText)
        {
            this._localizationIndex = localizationIndex;
        }

        /// <summary>
        /// The argument must not be null, because its properties are read to chain into the
        /// two-argument constructor.
        /// </summary>
        public LocalizedString(LocalizedString localizedString) : this(localizedString.DefaultText, localizedString.LocalizationIndex)
        {
        }

        [Description("The text used when localized text for the current locale isn't available.  This value is looked up using the Localization Index."), DisplayName("Default Text")]
        public string DefaultText
        {
            get
            {
                return this._defaultText;
            }
        }

        [ReadOnly(true), DisplayName("Localization Index"), Description("The value used to identify and look up localized text.")]
        public string LocalizationIndex
        {
            get
            {
                return this._localizationIndex;
            }
        }

        public override string ToString()
        {
            // The result is not simply DefaultText: both the index and the default text go to the
            // provider, which builds the shown text.
            return LocalizationProvider.LocalizedText(this._localizationIndex, this._defaultText);
        }

        #region IEquatable<LocalizedString>
        public bool Equals(LocalizedString other)
        {
            return (ReferenceEquals(this, other) || (((other != null) && object.Equals(this._defaultText, other._defaultText)) && object.Equals(this._localizationIndex, other._localizationIndex)));
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LocalizedString);
        }

        public override int GetHashCode()
        {
            // Only the default text is hashed, so two instances with the same text but different
            // indices get the same hash. Equal instances still always hash alike.
            return this._defaultText.GetHashCode();
        }
        #endregion

        /// <summary>
        /// The check tests the provider's text from ToString, not DefaultText directly.
        /// </summary>
        public static bool IsNullOrEmpty(LocalizedString locString)
        {
            return ((locString == null) || string.IsNullOrEmpty(locString.ToString()));
        }
    }
}
