/*
 * Holds a tool's descriptive settings (name, version, description, help file, localization add-in
 * name and home-page flags) and serializes them by hand. Each setter that changes a value raises
 * PropertyChanged with a property name and sets a dirty flag; callers read it via HasChanges and
 * reset it via ClearHasChanges. The deserialization constructor reads either LocalizedString
 * values or plain strings, depending on the document version carried in the streaming context. The
 * localization methods rebuild name, version and description through the setters, so they notify
 * and mark changes whenever the rebuilt value differs.
 */
namespace Obtanix.ToolKit.Tool
{
    using System;
    using System.Runtime.Serialization;

    using Obtanix.DataAccess.Serialization;
    using Obtanix.Localize;
    using Obtanix.Utility;

    [Serializable]
    public class ToolProperties : ISerializable, ILocalizable
    {
        private LocalizedString _name;
        private LocalizedString _version;
        private string _helpFileName;
        private LocalizedString _description;
        private bool _hideHomePage;
        private string _localizationAddInName;
        /// <summary>
        /// Readonly: fixed at construction or deserialization, so there is no setter and it never
        /// raises PropertyChanged.
        /// </summary>
        private readonly bool _isTouchOptimized;
        /// <summary>
        /// Not written by GetObjectData, so a freshly loaded object reports no changes until a
        /// setter runs.
        /// </summary>
        [NonSerialized]
        private bool _hasChanges;

        /// <summary>
        /// The field target keeps subscribers' delegates out of the serialized object graph.
        /// </summary>
        [field: NonSerialized]
        public event Action<string> PropertyChanged;

        /// <summary>
        /// True for new tools; deserialization overwrites it from the stored value.
        /// </summary>
        private bool _showToolPropertiesOnHomePage = true;

        public ToolProperties(string toolName, bool isTouchOptimized = false)
        {
            this._name = new LocalizedString(toolName);
            this._isTouchOptimized = isTouchOptimized;
            this._version = new LocalizedString(string.Empty);
            this._description = new LocalizedString(string.Empty);
            // New tools start with the home page hidden, while their properties are still shown on
            // it by default.
            this._hideHomePage = true;
        }

        protected ToolProperties(SerializationInfo info, StreamingContext context)
        {
            // A context that is not a DocumentSerializationContext is treated as the current
            // format, so LocalizedString values are read.
            var docSerializationContext = context.Context as DocumentSerializationContext;

            // In version 31, the localized string was updated to use localization indices
            // In previous versions, the name, version, and description were simple strings
            // and appropriate default localization indices were created when the tool properties were deserialized
            if (docSerializationContext == null || docSerializationContext.Version >= 31)
            {
                this._name = info.Get<LocalizedString>("_name");
                this._version = info.Get<LocalizedString>("_version");
                this._description = info.Get<LocalizedString>("_description");
                // The add-in name is only read in the newer format; older data leaves it null.
                this._localizationAddInName = info.GetString("_localizationAddInName");
            }
            else
            {
                // This occurs when loading an older file
                this._name = new LocalizedString(info.GetString("_name"));
                this._version = new LocalizedString(info.GetString("_version"));
                this._description = new LocalizedString(info.GetString("_description"));
            }

            // When the entry is absent the flag keeps its default of false.
            if (info.CanGetValue("_isTouchOptimized", typeof(bool)))
            {
                this._isTouchOptimized = info.GetBoolean("_isTouchOptimized");
            }

            // These three entries are read unconditionally, so every serialized form must contain
            // them.
            this._helpFileName = info.GetString("_helpFileName");
            this._hideHomePage = info.GetBoolean("_hideHomePage");
            this._showToolPropertiesOnHomePage = info.GetBoolean("_showToolPropertiesOnHomePage");
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys must match the names the deserialization constructor reads; renaming one breaks
            // loading of existing data.
            info.AddValue("_name", this._name);
            info.AddValue("_version", this._version);
            info.AddValue("_description", this._description);
            info.AddValue("_helpFileName", this._helpFileName);
            info.AddValue("_hideHomePage", this._hideHomePage);
            info.AddValue("_isTouchOptimized", this._isTouchOptimized);
            info.AddValue("_showToolPropertiesOnHomePage", this._showToolPropertiesOnHomePage);
            info.AddValue("_localizationAddInName", this._localizationAddInName);
        }

        public LocalizedString ToolName
        {
            get
            {
                return this._name;
            }

            set
            {
                // Calls Equals on the current name, so the field must not be null here. An equal
                // value is ignored and raises no notification.
                if (!this._name.Equals(value))
                {
                    this._name = value;
                    this.NotifyPropertyChanged("Name");
                }
            }
        }

        public LocalizedString Version
        {
            get
            {
                return this._version;
            }

            set
            {
                if (!this._version.Equals(value))
                {
                    this._version = value;
                    this.NotifyPropertyChanged("Version");
                }
            }
        }

        public string HelpFileName
        {
            get
            {
                return this._helpFileName;
            }

            set
            {
                // Setting null or an empty string stores null.
                if (string.IsNullOrEmpty(value))
                {
                    this._helpFileName = null;
                }
                else
                {
                    // Keeps only the text after the last backslash: "docs\\tool.chm" becomes
                    // "tool.chm". With no backslash, LastIndexOf gives -1 and the whole string is
                    // kept.
                    this._helpFileName = value.Substring(value.LastIndexOf("\\") + 1);
                }

                // Unlike the LocalizedString and bool setters, this one notifies and marks changes
                // even when the value is unchanged.
                this.NotifyPropertyChanged("HelpFileName");
            }
        }

        public string LocalizationAddInName
        {
            get
            {
                return this._localizationAddInName;
            }

            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    this._localizationAddInName = null;
                }
                else
                {
                    this._localizationAddInName = value;
                }

                // Notifies and marks changes on every assignment, equal or not.
                this.NotifyPropertyChanged("LocalizationAddInName");
            }
        }

        public LocalizedString Description
        {
            get
            {
                return this._description;
            }

            set
            {
                // The null check lets a null description be replaced without calling Equals on
                // null.
                if (this._description == null || !this._description.Equals(value))
                {
                    this._description = value;
                    this.NotifyPropertyChanged("Description");
                }
            }
        }

        public bool HideHomePage
        {
            get
            {
                return this._hideHomePage;
            }

            set
            {
                if (this._hideHomePage != value)
                {
                    this._hideHomePage = value;
                    this.NotifyPropertyChanged("HideHomePage");
                }
            }
        }

        public bool IsTouchOptimized
        {
            get
            {
                return this._isTouchOptimized;
            }
        }

        public bool ShowPropertiesOnHomePage
        {
            get
            {
                return this._showToolPropertiesOnHomePage;
            }

            set
            {
                if (this._showToolPropertiesOnHomePage != value)
                {
                    this._showToolPropertiesOnHomePage = value;
                    this.NotifyPropertyChanged("ShowPropertiesOnHomePage");
                }
            }
        }

        public bool HasChanges
        {
            get
            {
                return this._hasChanges;
            }
        }

        public void ClearHasChanges()
        {
            this._hasChanges = false;
        }

        /// <summary>
        /// The dirty flag is set after subscribers run, whether or not anyone subscribed.
        /// </summary>
        private void NotifyPropertyChanged(string property)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(property);
            }

            this._hasChanges = true;
        }

        #region Localization

        public void AddLocalizationIndicesTo(System.Collections.Generic.ICollection<string> indices)
        {
            // Collects the indices of name, version and description, in that order, into the
            // caller's collection.
            indices.Add(this.ToolName.LocalizationIndex);
            indices.Add(this.Version.LocalizationIndex);
            indices.Add(this.Description.LocalizationIndex);
        }

        public void AssignLocalizationIndices()
        {
            // Each text keeps its default text and gets an index from LocalizationProvider keyed
            // by that text. Going through the setter means PropertyChanged fires only when the new
            // value differs.
            this.ToolName = new LocalizedString(this.ToolName.DefaultText, LocalizationProvider.GetLocalizationIndex(null, this.ToolName.DefaultText));
            this.Version = new LocalizedString(this.Version.DefaultText, LocalizationProvider.GetLocalizationIndex(null, this.Version.DefaultText));
            this.Description = new LocalizedString(this.Description.DefaultText, LocalizationProvider.GetLocalizationIndex(null, this.Description.DefaultText));
        }

        public void ClearLocalizationIndices()
        {
            // Rebuilding from default text alone drops the indices, again through the setters, so
            // notifications follow the same rule.
            this.ToolName = new LocalizedString(this.ToolName.DefaultText);
            this.Version = new LocalizedString(this.Version.DefaultText);
            this.Description = new LocalizedString(this.Description.DefaultText);
        }

        #endregion
    }
}
