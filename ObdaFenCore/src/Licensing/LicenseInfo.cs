using System;
using System.Linq;

namespace ObdaFen.Core.Licensing
{
    /// <summary>
    /// Read-only snapshot of license data. All fields are set once in the constructor.
    /// </summary>
    public class LicenseInfo
    {
        private bool mIsLocked;
        private string mLockedInfo;
        private string mLicenseFile;
        private string mLicensedTo;
        private string mMachineName;
        private string mCompany;
        private DateTime? mStartDate;
        private DateTime? mEndDate;
        private bool mSimulationAllowed;
        private bool mXCPOnCANLoggingAllowed;
        private bool mXCPOnTcpIpLoggingAllowed;
        private bool mJ1939OnCANLoggingAllowed;

        /// <summary>
        /// Gets the license file path.
        /// </summary>
        public string LicenseFile
        {
            get { return mLicenseFile; }
        }

        /// <summary>
        /// Gets the licensed to value.
        /// </summary>
        public string LicensedTo
        {
            get { return mLicensedTo; }
        }

        /// <summary>
        /// Gets the machine name that is licensed to use the license.
        /// </summary>
        public string MachineName
        {
            // For a NodeFree license the stored machine name is replaced by the fixed text
            // "NodeFree".
            get { return IsNodeFreeLicense ? "NodeFree" : mMachineName; }
        }

        /// <summary>
        /// Gets the company that is licensed to use the license.
        /// </summary>
        public string Company
        {
            get { return mCompany; }
        }

        /// <summary>
        /// Gets the date from which the license is valid.
        /// </summary>
        public DateTime? StartDate
        {
            get { return mStartDate; }
        }

        /// <summary>
        /// Gets the date on which the license expires.
        /// </summary>
        public DateTime? EndDate
        {
            get { return mEndDate; }
        }

        /// <summary>
        /// Gets the flag whether the license is somehow locked.
        /// </summary>
        public bool IsLocked
        {
            get { return mIsLocked; }
        }

        /// <summary>
        /// Gets whether the license is a NodeFree license.
        /// </summary>
        public bool IsNodeFreeLicense
        {
            get
            {
                // NodeFree is decided only by an exact, case-sensitive match of the machine name
                // against this fixed identifier.
                return !String.IsNullOrEmpty(mMachineName) && mMachineName.Equals("D8A2F180-17BD-4E81-B6C2-607027A48172");
            }
        }

        /// <summary>
        /// Gets an additional message why the license is locked.
        /// </summary>
        public string LockedInfo
        {
            get { return mLockedInfo; }
        }

        /// <summary>
        /// Gets the days left until the license expires
        /// </summary>
        public int DaysRemaining
        {
            // Rounded up, so 1.2 days left gives 2. Expired licenses give 0 or a negative number,
            // for example -0.5 days gives 0 and -1.5 days gives -1. A missing end date also gives
            // 0.
            get { return mEndDate == null ? 0 : (int)Math.Ceiling(mEndDate.Value.Subtract(DateTime.Now).TotalDays); }
        }

        /// <summary>
        /// Gets whether Simulation is allowed with the license.
        /// </summary>
        public bool SimulationAllowed
        {
            get { return mSimulationAllowed; }
        }

        /// <summary>
        /// Gets whether Logging of XCP on CAN messages is allowed with the license.
        /// </summary>
        public bool XCPOnCANLoggingAllowed
        {
            get { return mXCPOnCANLoggingAllowed; }
        }

        /// <summary>
        /// Gets whether Logging of XCP on TCP/IP messages is allowed with the license.
        /// </summary>
        public bool XCPOnTcpIpLoggingAllowed
        {
            get { return mXCPOnTcpIpLoggingAllowed; }
        }

        /// <summary>
        /// Gets whether Logging of J1939 on CAN messages is allowed with the license.
        /// </summary>
        public bool J1939OnCANLoggingAllowed
        {
            get { return mJ1939OnCANLoggingAllowed; }
        }

        /// <summary>
        /// Gets whether any logging (XCPOnCAN, XCPOnTcpIp, J1939OnCAN) is allowed with the license.
        /// </summary>
        public bool LoggingSupported
        {
            // True if any one of the three logging flags is set; simulation is not included.
            get { return (mXCPOnCANLoggingAllowed || mXCPOnTcpIpLoggingAllowed || mJ1939OnCANLoggingAllowed); }
        }

        public LicenseInfo(string licenseFilePath, string licensedTo, string machineName, 
            string company, DateTime? startDate, DateTime? endDate, bool isLocked, string lockedInfo,
            bool simulationAllowed, bool xcpOnCANLoggingAllowed, bool xcpOnTcpIpLoggingAllowed, bool j1939OnCANLoggingAllowed)
        {
            mLicenseFile = licenseFilePath;
            mLicensedTo = licensedTo;
            mMachineName = machineName;
            mCompany = company;
            mStartDate = startDate;
            mEndDate = endDate;
            mIsLocked = isLocked;
            // Null, empty or whitespace text is stored as empty, so LockedInfo is never null.
            if (!String.IsNullOrWhiteSpace(lockedInfo))
            {
                mLockedInfo = lockedInfo;
            }
            else
            {
                mLockedInfo = String.Empty;
            }
            mSimulationAllowed = simulationAllowed;
            mXCPOnCANLoggingAllowed = xcpOnCANLoggingAllowed;
            mXCPOnTcpIpLoggingAllowed = xcpOnTcpIpLoggingAllowed;
            mJ1939OnCANLoggingAllowed = j1939OnCANLoggingAllowed;
        }

        public override string ToString()
        {
            // Uses the properties rather than the fields, so a NodeFree license shows "NodeFree"
            // as the machine name.
            return String.Format("Licensed To: {0}\nMachine Name: {1}\nCompany: {2}\n" +
                "Start Date: {3}\nEnd Date: {4}\nIs Locked = {5} ({6})\nSimulation: {7}\nXCPOnCAN Logging: {8}\nXCPOnTcpIp Logging: {9}\n" +
                "J1939OnCAN Logging: {10}\nFile: {11}",
                LicensedTo, MachineName, Company, StartDate, EndDate, IsLocked, LockedInfo, SimulationAllowed,
                XCPOnCANLoggingAllowed, XCPOnTcpIpLoggingAllowed, J1939OnCANLoggingAllowed, LicenseFile);
        }
    }
}
