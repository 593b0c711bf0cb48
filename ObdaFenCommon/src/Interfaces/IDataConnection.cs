using ObdaFen.Common.Enumerations;
using System.ComponentModel;
using System.Xml;

namespace ObdaFen.Common.Interfaces
{
    /// <summary>
    /// A live link to a data provider, paired with its own source database and upload manager. Name
    /// is restored through ReadFromXml, so WriteToXml and ReadFromXml must stay symmetrical for
    /// saved connections to reload. Download reports failure through its return value, and callers
    /// should check it before assuming the value reached the source.
    /// </summary>
    public interface IDataConnection : INotifyPropertyChanged
    {
        /// <summary>
        /// The name of the connection as displayed to the user. Set from XML while
        /// reading from file.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// The state of the connection.
        /// </summary>
        ConnectionState State { get; }

        /// <summary>
        /// A reference to this connection's sister database
        /// </summary>
        IDataSourceDatabase Database { get; }

        /// <summary>
        /// A reference to this connection's UploadManager.
        /// </summary>
        IDataConnectionUploadManager UploadManager { get; }

        /// <summary>
        /// Connects to the Connection Source.
        /// </summary>
        void Connect();

        /// <summary>
        /// Disconnects from the Connection Source.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Downloads the passed IDataConnectionValue to the Connection Source.
        /// </summary>
        /// <param name="value">The value to download.</param>
        /// <returns>True if the download was successful, false otherwise.</returns>
        bool Download(IDataConnectionValue value);

        /// <summary>
        /// Serializes this Connection Source to xml.
        /// </summary>
        /// <param name="writer">The XmlWriter to use.</param>
        void WriteToXml(XmlWriter writer);

        /// <summary>
        /// Deserializes a Connection Source from xml.
        /// </summary>
        /// <param name="reader">The Xml Reader to Use.</param>
        void ReadFromXml(XmlReader reader);
    }
}
