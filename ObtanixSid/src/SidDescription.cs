using System;
using System.Runtime.Serialization;

namespace Obtanix.Sid
{
    /// <summary>
    /// Identifies a specific application for use by GAP in conjunction
    /// with the application mapping.
    /// </summary>
    [Serializable()]
    public class SidDescription : ISerializable
    {
        /// <summary>
        /// Both fields start empty, but the constructors can set them to null, which makes Equals
        /// throw.
        /// </summary>
        private string _sidSpecification = String.Empty;
        private string _appDescription = String.Empty;

        public SidDescription(string sidSpecification, string appDescription)
        {
            _sidSpecification = sidSpecification;
            _appDescription = appDescription;
        }

        /// <summary>
        /// The value keys must match those read by the serialization constructor below.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_sidSpecification", _sidSpecification);
            info.AddValue("_appDescription", _appDescription);
        }

        public SidDescription(SerializationInfo info, StreamingContext context)
        {
            _sidSpecification = (string) info.GetValue("_sidSpecification", typeof(string));
            _appDescription = (string) info.GetValue("_appDescription", typeof(string));
        }

        /// <summary>
        /// Returns the file name for the application (.e.g. TG503_.spec)
        /// </summary>
        public string SidSpecification
        {
            get { return _sidSpecification; }
            set { _sidSpecification = value;  }
        }

        /// <summary>
        /// Returns the human readable name of the application
        /// </summary>
        public string ApplicationDescription
        {
            get { return _appDescription; }
            set { _appDescription = value; }
        }

        /// <summary>
        /// Two descriptions are equal when both specification and description match by ordinal
        /// string comparison.
        /// </summary>
        public override bool Equals(object other)
        {
            var otherAppId = other as SidDescription;
            if (otherAppId == null)
            {
                return false;
            }

            return (SidSpecification.Equals(otherAppId.SidSpecification)
                && ApplicationDescription.Equals(otherAppId.ApplicationDescription));
        }

        /// <summary>
        /// Hash combines both fields, so equal instances hash alike and match as keys in
        /// hash-based collections.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + (_sidSpecification == null ? 0 : _sidSpecification.GetHashCode());
                hash = hash * 31 + (_appDescription == null ? 0 : _appDescription.GetHashCode());
                return hash;
            }
        }
    }
}
