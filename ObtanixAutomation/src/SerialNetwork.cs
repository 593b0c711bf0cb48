using Obtanix.DataAccess;
using Obtanix.DataAccess.Security;
using Obtanix.Servlink.Serial;
using Obtanix.Sid;

namespace Obtanix.Automation
{
    /// <summary>
    /// Represents a serial network.
    /// </summary>
    public class SerialNetwork : Network
    {
        string _port;
        BaudRateMode _baudRate;

        internal SerialNetwork(string portName, SerialBaudRate baudRate, System.IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
            _port = portName;
            // Rejects cast integers outside SerialBaudRate before the name lookup below.
            if (!System.Enum.IsDefined(typeof(SerialBaudRate), baudRate))
            {
                throw new System.ArgumentException("Baud rate is invalid.");
            }

            // Maps by enum member name, so every SerialBaudRate name must also exist in
            // BaudRateMode or Parse throws.
            _baudRate = (BaudRateMode)System.Enum.Parse(typeof(Obtanix.Servlink.Serial.BaudRateMode), baudRate.ToString());
        }

        /// <summary>
        /// Creates a session on the network using Servlink over a serial connection.
        /// </summary>
        /// <param name="sidLocation">The folder path or file path to obtain SID files from.</param>
        /// <param name="password">The full access password.</param>
        /// <param name="securityLevel">The security level to be granted access to.</param>
        /// <returns>A session on the network.</returns>
        public Session CreateServlinkSession(string sidLocation, string password, int securityLevel)
        {
            // The serial port name is also the network name looked up in the collection, which
            // triggers the shared serial host activation.
            return CreateSession(string.Empty,
                                 sidLocation,
                                 _port,
                                 new SecurityCredentials(securityLevel, password));
        }

        /// <summary>
        /// Programs a device with a file over Servlink
        /// </summary>
        /// <param name="filePath">The path to the application file to be sent.</param>
        /// <param name="securityPasswordProvider">The source of the password associated with the download using the default password- returns NULL when using legacy password.</param>
        /// <param name="progressUpdated">The callback called as the file is downloaded.</param>
        public void ProgramDeviceServlink(string filePath, ISecurityPasswordProvider securityPasswordProvider, System.Action<Progress> progressUpdated)
        {
            //Open session as simple port
            using (Session session = CreateSession(string.Empty,
                                 (ISidDocumentProvider)null,
                                 _port,
                                 null))
            {
                //Send SID/APP to device
                session.LoadApplication(filePath, securityPasswordProvider, progressUpdated);
            }
        }

        /// <summary>
        /// Programs a device with a file over Servlink
        /// </summary>
        /// <param name="filePath">The path to the application file to be sent.</param>
        /// <param name="securityPasswordProvider">The source of the password associated with the download using the default password- returns NULL when using legacy password.</param>
        /// <param name="progressAdapter">The progress adapter with event for notification as the file is uploaded.</param>
        public void ProgramDeviceServlink(string filePath, ISecurityPasswordProvider securityPasswordProvider, ProgressAdapter progressAdapter)
        {
            ProgramDeviceServlink(filePath, securityPasswordProvider, progressAdapter?.ProgressAction);
        }

        /// <summary>
        /// Only the baud rate is applied; the port is selected by network name.
        /// </summary>
        protected override void ConfigureNetwork(INetwork network)
        {
            ((ServlinkSerialNetwork.NetworkProperties)network.Properties).BaudRateMode = _baudRate;
        }

        /// <summary>
        /// Returns the first BaudRateMode whose name contains the text, so a short value can match
        /// a longer rate; null, empty or no match gives 0.
        /// </summary>
        BaudRateMode GetBaudRateMode(string baudRate)
        {
            BaudRateMode baudRateMode = 0;

            if (string.IsNullOrEmpty(baudRate))
            {
                return baudRateMode;
            }

            foreach (string name in System.Enum.GetNames(typeof(BaudRateMode)))
            {
                if (name.Contains(baudRate))
                {
                    baudRateMode = (BaudRateMode)System.Enum.Parse(typeof(BaudRateMode), name);
                    break;
                }
            }

            return baudRateMode;
        }
    }
}
