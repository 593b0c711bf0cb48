/*
 * Holds descriptive data about a loaded SID file: its identifier, specification, description,
 * location, file name and the path of its security DLL. The path can only be set; readers get just
 * the file-name part through SecurityDllName.
 */
using Obtanix.Sid.Descriptors;

namespace Obtanix.Sid
{
    using System.IO;

    public class SidFileProperties
    {
        private ApplicationIdentifier _identifier;
        private string _specification;
        private string _description;
        private string _location;
        private string _fileName;
        /// <summary>
        /// Write-only from outside; exposed only through SecurityDllName.
        /// </summary>
        private string _securityDllPath;
    
        public ApplicationIdentifier Identifier { get { return _identifier; } set { _identifier = value; } }
        public string Specification { get { return _specification; } set { _specification = value; } }
        public string Description { get { return _description; } set { _description = value; } }
        public string Location { get { return _location; } set { _location = value; } }
        public string FileName { get { return _fileName; } set { _fileName = value; } }

        public string SecurityDllPath
        {
            set { _securityDllPath = value; }
        }
        /// <summary>
        /// Path.GetFileName keeps only the last segment, so "C:\\libs\\sec.dll" yields "sec.dll".
        /// An unset path gives null.
        /// </summary>
        public string SecurityDllName { get { return Path.GetFileName(_securityDllPath); } }
    }
}
