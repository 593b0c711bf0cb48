using System;

namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// Describes the properties of a descriptor of Security Level from the SID file.
    /// </summary>
    public class SecurityLevelDescriptor
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="number">The level number in the SID descriptor.</param>
        /// <param name="name">The level name in the SID descriptor.</param>
        public SecurityLevelDescriptor(int number, string name)
        {
            // The name may be replaced later through Name, but the number is fixed for the
            // descriptor's lifetime.
            _number = number;
            _name = name;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the security level number.
        /// </summary>
        public int Number
        {
            get { return _number; }
        }
        /// <summary>
        /// Gets or sets the security level name.
        /// </summary>
        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }
       
        #endregion

        #region Overrides

        /// <summary>
        /// Gets the name of the security level.
        /// </summary>
        /// <returns>The name of the security level.</returns>
        public override string ToString()
        {
            // Returns the name as displayed, which may be null if constructed with one.
            return Name;
        }

        #endregion

        #region Data Members
        private readonly int _number;
        private string _name;

        #endregion
    }
}
