using ObdaFen.Protocols.Xcp;
namespace ObdaFen.Core.XCP.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a Backing element for inserting absolute addresses and address
    /// extensions into the ODT Entries.
    /// </summary>
    public interface IXCPDaqListDriver
    {
        /// <summary>
        /// Gets or sets the logging rate for On Demand messages
        /// </summary>
        int OnDemandLogRate { get; set; }

        /// <summary>
        /// All DAQ lists the driver knows about.
        /// </summary>
        IEnumerable<DynamicDAQList> DaqLists { get; }

        /// <summary>
        /// The list used for on-demand logging, at the rate set by OnDemandLogRate.
        /// </summary>
        DynamicDAQList OnDemandDaqList { get; }
        /// <summary>
        /// Configures a DAQ list's mode and event channel. Priority defaults to 0, the prescaler to
        /// 1 and the timeout to 1000. Returns false if the list could not be configured.
        /// </summary>
        bool SetDaqListMode(int listNumber, DAQListMode mode, int eventChannel, int priority = 0, int txRatePrescalar = 1, int timeout = 1000);
        /// <summary>
        /// Tells whether the given list is the on-demand list.
        /// </summary>
        bool IsOnDemandDAQList(DynamicDAQList daqList);
    }
}
