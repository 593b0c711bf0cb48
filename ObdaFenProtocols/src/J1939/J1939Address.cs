using System;
using System.Globalization;

namespace ObdaFen.Protocols.J1939
{
    /// <summary>
    /// Class for representing a J1939 address.
    /// </summary>
    public class J1939Address : System.ComponentModel.INotifyPropertyChanged
    {
        #region Static Methods

        /// <summary>
        /// Try to parse a string as a claiming J1939 source address.
        /// </summary>
        /// <param name="value">The <see cref="string"/>.</param>
        /// <param name="sourceAddress">The resultant source address value.</param>
        /// <returns>Returns true if valid address value read, otherwise returns false.</returns>
        public static bool TryParseClaimableSourceAddress(string value, out int sourceAddress)
        {
            // Try to parse.
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Accepts a lowercase "0x" hex prefix or plain decimal. The claimable range is 0
                // to 0xFD (253), since 0xFE and 0xFF are J1939's null and global addresses.
                // Example: "0x80" gives 128, while "254" is rejected.
                if (value.StartsWith("0x") && value.Length > 2 && int.TryParse(value.Substring(2, value.Length - 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out sourceAddress)
                && sourceAddress >= 0 && sourceAddress <= 0xFD)
                {
                    return true;
                }

                // The decimal fallback uses the current culture, and an uppercase "0X" prefix is
                // not treated as hex, so it fails here.
                if (int.TryParse(value, out sourceAddress) && sourceAddress >= 0 && sourceAddress <= 0xFD)
                {
                    return true;
                }
            }

            // It was not in a valid format.
            sourceAddress = 0;
            return false;
        }

        /// <summary>
        /// Try to parse a string as a valid J1939 destination address.
        /// </summary>
        /// <param name="value">The <see cref="string"/>.</param>
        /// <param name="destinationAddress">The resultant destination address value.</param>
        /// <returns>Returns true if valid address value read, otherwise returns false.</returns>
        public static bool TryParseValidDestinationAddress(string value, out int destinationAddress)
        {
            // Try to parse.
            if (!string.IsNullOrWhiteSpace(value))
            {
                // Destinations run 0 to 0xFF except 0xFE, so the global address 0xFF is allowed
                // but "0xFE" and "254" are not.
                if (value.StartsWith("0x") && value.Length > 2 && int.TryParse(value.Substring(2, value.Length - 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out destinationAddress)
                && destinationAddress >= 0 && destinationAddress <= 0xFF && destinationAddress != 0xFE)
                {
                    return true;
                }

                if (int.TryParse(value, out destinationAddress) && destinationAddress >= 0 && destinationAddress <= 0xFF && destinationAddress != 0xFE)
                {
                    return true;
                }
            }

            // It was not in a valid format.
            destinationAddress = 0;
            return false;
        }

        #endregion

        #region Public Read Only Fields

        /// <summary>
        /// Gets the source address of the address.
        /// </summary>
        public int SourceAddress
        {
            get
            {
                return mSourceAddress;
            }

            // Each change raises PropertyChanged; during construction nothing can be subscribed
            // yet, so no event reaches anyone.
            private set
            {
                mSourceAddress = value;
                UpdateProperty("SourceAddress");
            }
        }

        /// <summary>
        /// Gets the name of the address.
        /// </summary>
        public J1939Name Name
        {
            get
            {
                return mName;
            }

            private set
            {
                mName = value;
                UpdateProperty("Name");
            }
        }

        #endregion

        #region Private Fields

        private int mSourceAddress;
        private J1939Name mName;
        #endregion

        #region Constructor
        /// <summary>
        /// Creates a new instance of the J1939Address class.
        /// </summary>
        /// <param name="sourceAddress">The <see cref="int"/> source address.</param>
        /// <param name="name">The <see cref="J1939Name"/> of the address.</param>
        public J1939Address(int sourceAddress, J1939Name name)
        {
            SourceAddress = sourceAddress;
            Name = name;
        }
        #endregion

        /// <summary>
        /// Returns a string representing the J1939 address.
        /// </summary>
        /// <returns>Returns a string representing the J1939 address.</returns>
        public override string ToString()
        {
            // X2 pads to two hex digits, e.g. source 10 prints as "[0x0A] - " followed by the
            // name.
            return string.Format("[0x{0:X2}] - {1}", mSourceAddress, mName);
        }

        #region INotifyPropertyChanged
        
        /// <summary>
        /// Handler for when event properties change.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void UpdateProperty(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
