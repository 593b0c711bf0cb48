namespace Obtanix.Sid
{
    using Utility;
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Identifies an application by its ID string and carries the file extension used to build its
    /// SID file name.
    /// </summary>
    [Serializable]
    public class ApplicationIdentifier : ISerializable
    {
        public ApplicationIdentifier()
        {
        }

        public ApplicationIdentifier(string applicationId, string fileExtension)
        {
            _appIdString = applicationId;
            _fileExtension = fileExtension;
        }

        /// <summary>
        /// Create a new ApplicationIdentifier from the SID file name.
        /// </summary>
        public static ApplicationIdentifier CreateFromSidFile(string encodedName, string fileExtension)
        {
            // The file name is stored encoded; decoding restores the ID string that Equals and
            // ToString use.
            return new ApplicationIdentifier(FilenameStringConverter.Decode(encodedName), fileExtension);
        }

        public ApplicationIdentifier(SerializationInfo info, StreamingContext context)
        {
            _appIdString = info.GetString("_appIdString");
            // Older serialized data may lack the extension; those instances fall back to ".sid".
            _fileExtension = info.Exists("_fileExtension") ? info.GetString("_fileExtension") : ".sid";
        }

        #region Implementation of ISerializable

        /// <summary>
        /// Populates a <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with the data needed to serialize the target object.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination (see <see cref="T:System.Runtime.Serialization.StreamingContext"/>) for this serialization.</param>
        /// <exception cref="T:System.Security.SecurityException">The caller does not have the required permission. </exception>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_appIdString", _appIdString);
            info.AddValue("_fileExtension", _fileExtension);
        }

        #endregion Implementation of ISerializable

        public override string ToString()
        {
            return _appIdString;
        }

        public override bool Equals(object obj)
        {
            ApplicationIdentifier id = obj as ApplicationIdentifier;
            if (id == null)
            {
                return false;
            }

            // Equality ignores case and the file extension, so two identifiers with different
            // extensions compare equal.
            return string.Equals(_appIdString, id._appIdString, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Must use the same case-insensitive comparer as Equals so equal identifiers hash
            // alike.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(_appIdString);
        }

        public string AsFilenameWithoutExtension
        {
            get { return FilenameStringConverter.Encode(_appIdString); }
        }

        public string AsFilename
        {
            // Note: This is the file name with extension, not the complete file path.
            // It does not include the folder.
            get { return FilenameStringConverter.Encode(_appIdString) + _fileExtension; }
        }

        private string _appIdString = string.Empty;
        private string _fileExtension = string.Empty;
    }
}
