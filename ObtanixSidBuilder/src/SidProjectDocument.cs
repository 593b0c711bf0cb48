// A SID project: the SID definition whose data items are placed by the object file's (ELF or COFF) debug information.
// Opening it against an object file moves each data item's XCP address to its symbol's address; the SID is written
// beside the project.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Xml;
using Obtanix.ObjectFile;
using Obtanix.ObjectFile.Coff;
using Obtanix.ObjectFile.ELF;
using Obtanix.Sid.Descriptors;

namespace Obtanix.SidBuilder
{
    public sealed class SidProjectDocument
    {
        private readonly string _projectFilePath;
        private readonly XmlDocument _project = new XmlDocument();

        private SidProjectDocument(string projectFilePath)
        {
            _projectFilePath = projectFilePath;
            _project.Load(projectFilePath);
        }

        public bool HasChanged { get; private set; }

        public static SidProjectDocument Create(string projectFilePath, string objectFilePath, ICollection<string> diagnostics)
        {
            var project = new SidProjectDocument(projectFilePath);
            var symbols = new Symbols();
            bool isElf;
            using (var stream = new FileStream(objectFilePath, FileMode.Open, FileAccess.Read))
            {
                isElf = stream.ReadByte() == 0x7F && stream.ReadByte() == 'E' && stream.ReadByte() == 'L' && stream.ReadByte() == 'F';
                stream.Position = 0;
                if (isElf)
                    new ElfParser(stream).Parse(symbols);
            }
            if (!isElf)
            {
                var coff = new CoffFileParser(objectFilePath, symbols);
                coff.Parse();
                coff.Close();
            }
            foreach (XmlElement item in project._project.GetElementsByTagName("DataItem"))
            {
                string name = item.GetAttribute("Name");
                uint address;
                if (!symbols.Addresses.TryGetValue(name, out address))
                {
                    diagnostics.Add("Data item " + name + " is not in the object file.");
                    continue;
                }
                string text = XmlConvert.ToString(address);
                // XCP reads the address from CommunicationProperties/XCP, made when missing; a Handle attribute then goes
                // into the element, which takes the attribute's place.
                var properties = item["CommunicationProperties"];
                if (properties == null)
                {
                    properties = (XmlElement)item.AppendChild(project._project.CreateElement("CommunicationProperties"));
                    if (item.HasAttribute("Handle"))
                        ((XmlElement)properties.AppendChild(project._project.CreateElement("Servlink"))).SetAttribute("Handle", item.GetAttribute("Handle"));
                }
                var xcp = properties["XCP"] ?? (XmlElement)properties.AppendChild(project._project.CreateElement("XCP"));
                if (xcp.GetAttribute("Address") == text)
                    continue;
                diagnostics.Add("Data item " + name + " moved to address " + text + ".");
                xcp.SetAttribute("Address", text);
                project.HasChanged = true;
            }
            return project;
        }

        public void Save()
        {
            _project.Save(_projectFilePath);
            HasChanged = false;
        }

        public void WriteToSidFile()
        {
            _project.Save(Path.ChangeExtension(_projectFilePath, ".sid"));
        }

        private sealed class Symbols : IObjectFileParserListener
        {
            public readonly Dictionary<string, uint> Addresses = new Dictionary<string, uint>();

            public void OnArray(string name, uint address, IDataType type, int[] dimensionSizes, string[] initialValues) { Addresses[name] = address; }
            public void OnDataItem(string name, uint address, IDataType type, string initialValue) { Addresses[name] = address; }
            public void OnEnumeration(string name, string enumName, IDataType type, uint address, string initialValue) { Addresses[name] = address; }
            public void OnEnumerationDefinition(string name, ListDictionary enumerations) { }
            public void OnPotentialString(string name, uint address, IDataType type, string[] characterInitialValues, int size) { Addresses[name] = address; }
            public void OnEventsStatusDefinition(EventStatusDescriptor eventStatusDescriptor, uint address) { }
        }
    }
}
