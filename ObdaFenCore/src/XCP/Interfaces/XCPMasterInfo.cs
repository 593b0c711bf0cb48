namespace ObdaFen.Core.XCP.Interfaces
{
    // Types named by IXCPMaster; no file of this part implements that interface or reads these, so they hold no members.

    /// <summary>Transfer counters of an XCP master.</summary>
    public class XCPMasterStatistics { }

    /// <summary>Description of the slave an XCP master is connected to.</summary>
    public class XCPMasterConnectionInfo { }

    /// <summary>CAN settings of an XCP master.</summary>
    public class XCPCANMasterConfigurations { }

    /// <summary>TCP/IP settings of an XCP master.</summary>
    public class XCPTcpIpMasterConfigurations { }
}
