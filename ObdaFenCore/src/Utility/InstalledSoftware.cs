/*
 * Holds a read-only record of an installed program's name, with a version and install location
 * that stay null unless a longer constructor supplies them.
 */
namespace ObdaFen.Core.Utility
{
    public struct InstalledSoftware
    {
        private string mName;
        private string mVersion;
        private string mInstallLocation;

        public string Name { get { return mName; } }
        public string Version { get { return mVersion; } }
        public string InstallLocation { get { return mInstallLocation; } }

        public InstalledSoftware(string name)
        {
            mName = name;
            mVersion = null;
            mInstallLocation = null;
        }
        public InstalledSoftware(string name, string version) : this(name)
        {
            mVersion = version;
        }
        /// <summary>
        /// Chains through the shorter constructors, so the name is set first, then the version,
        /// then the location.
        /// </summary>
        public InstalledSoftware(string name, string version, string installLocation) : this(name, version)
        {
            mInstallLocation = installLocation;
        }
    }
}
