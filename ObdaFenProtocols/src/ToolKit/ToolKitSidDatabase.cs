/*
 * Loads a service interface definition XML file into a tree of data source folders and data items,
 * along with its enumeration and security protocol definitions. Load runs the parse inside a
 * Task.Factory task and awaits it, so parse exceptions reach the caller of Load. ReadFromXml
 * requires the root to be "ServiceInterfaceDefinition" and reads its header attributes. It then
 * consumes the rest of the document, using a stack to follow Namespace nesting. Only at the end
 * does it assign the built tree to the base Root.
 */
using ObdaFen.Common.Collections;
using ObdaFen.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;

namespace ObdaFen.Protocols.ToolKit
{
    public class ToolKitSidDatabase : DataSourceDatabase
    {
        /// <summary>
        /// Path supplied at construction and opened by Load.
        /// </summary>
        private string mSidFile;
        private string mSpecification;
        private int mIdentifierAddress;
        private string mIdentifier;
        private string mApplicationDescription;
        /// <summary>
        /// Each Enumeration element read is appended here; nothing in this class removes entries.
        /// </summary>
        private List<ToolKitEnumerationDefinition> mEnumerations;
        private ToolKitSecurityProtocols mSecurityProtocols;

        public string SidFile
        {
            get { return mSidFile; }
        }

        public string Specification
        {
            get { return mSpecification; }
            private set { mSpecification = value; }
        }

        public int IdentifierAddress
        {
            get { return mIdentifierAddress; }
            private set { mIdentifierAddress = value; }
        }

        public string Identifier
        {
            get { return mIdentifier; }
            private set { mIdentifier = value; }
        }

        public string ApplicationDescription
        {
            get { return mApplicationDescription; }
            private set { mApplicationDescription = value; }
        }

        public ToolKitSecurityProtocols SecurityProtocols
        {
            get { return mSecurityProtocols; }
            private set { mSecurityProtocols = value; }
        }

        public IEnumerable<ToolKitEnumerationDefinition> Enumerations
        {
            get { return mEnumerations; }
        }

        public ToolKitSidDatabase(string sidFile)
        {
            mSidFile = sidFile;
            mEnumerations = new List<ToolKitEnumerationDefinition>();
        }

        public async override Task Load(IProgress<IDataSourceDatabaseLoadProgress> progress)
        {
            await Task.Factory.StartNew((reporter) =>
            {
                IProgress<DataSourceDatabaseLoadProgressUpdate> progressReportCallback = reporter as IProgress<DataSourceDatabaseLoadProgressUpdate>;
                
                string path = this.mSidFile;
                XmlReaderSettings preferences = new XmlReaderSettings();
                preferences.IgnoreWhitespace = true;
                preferences.IgnoreComments = true;
                preferences.IgnoreProcessingInstructions = true;
                // With CloseInput set, disposing the reader also closes the file it opened.
                preferences.CloseInput = true;

                using (XmlReader reader = XmlReader.Create(path, preferences))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType != XmlNodeType.Element)
                            continue;

                        // ReadFromXml reads through to the end of the document, so only the first
                        // element, the root, is handed over and the loop then ends.
                        ReadFromXml(reader, progress);
                    }
                }

            }, progress);
        }

        private void ReadFromXml(XmlReader reader, IProgress<IDataSourceDatabaseLoadProgress> progress = null)
        {
            // validate the Sid file is for something we can use
            if (reader.NodeType != XmlNodeType.Element || reader.Name != "ServiceInterfaceDefinition")
            {
                throw new XmlException("Invalid root node for Sid database.");
            }

            // read the specification
            this.Specification                      = reader.GetAttribute("Specification");
            if (String.IsNullOrEmpty(this.Specification))
            {
                throw new XmlException("Invalid or missing Specification attribute of ServiceInterfaceDefinition node.");
            }

            // read the identifier address
            int address;
            // A missing or non-numeric IdentifierAddress becomes 0 instead of failing the load.
            this.IdentifierAddress                  = (int.TryParse(reader.GetAttribute("IdentifierAddress"), out address) ? address : 0);

            // read the identifier
            this.Identifier                         = reader.GetAttribute("Identifier");
            if (String.IsNullOrEmpty(this.Identifier))
            {
                throw new XmlException("Invalid or missing Identifier attribute of ServiceInterfaceDefinition node.");
            }

            // read the application description
            this.ApplicationDescription             = reader.GetAttribute("ApplicationDescription");

            // load all of the date source folders and items
            DataSourceFolder mainFolder             = new DataSourceFolder(this.Specification);

            string namespaceName;
            DataSourceFolder currentFolder;
            ToolKitDataItem dataItem;
            // Holds the Namespace folders currently open; the top is the innermost, and an empty
            // stack means the reader is at top level.
            Stack<DataSourceFolder> folderStack     = new Stack<DataSourceFolder>();

            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "SecurityProtocols")
                {
                    // If several SecurityProtocols elements appear, the last one read replaces the
                    // earlier ones.
                    this.SecurityProtocols              = ToolKitSecurityProtocols.ReadFromXml(reader);
                }

                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Enumeration")
                {
                    this.mEnumerations                  .Add(ToolKitEnumerationDefinition.ReadFromXml(reader));
                }
                else if ((reader.NodeType == XmlNodeType.Element || reader.NodeType == XmlNodeType.EndElement) && reader.Name == "Namespace")
                {
                    // A self-closing Namespace has no matching end tag, so it is skipped without
                    // creating or pushing a folder; this keeps pushes and pops balanced.
                    if (reader.IsEmptyElement)
                    {
                        continue;
                    }

                    // End tags carry no attributes, so the name is null for them; it is only
                    // checked for start tags.
                    namespaceName                       = reader.GetAttribute("Name");

                    if (reader.IsStartElement())
                    {
                        if (String.IsNullOrEmpty(namespaceName))
                        {
                            throw new XmlException("Invalid or missing Name attribute of Namespace element.");
                        }

                        // An existing child folder of the same name is reused, so two sibling
                        // Namespace elements both named "Engine" merge into one folder.
                        if (folderStack.Count > 0)
                        {
                            currentFolder                       = (DataSourceFolder)folderStack.Peek().GetFolder(namespaceName);

                            if (currentFolder == null)
                            {
                                currentFolder                   = new DataSourceFolder(namespaceName);
                                folderStack.Peek()              .Add(currentFolder);
                            }
                        }
                        else
                        {
                            currentFolder                       = (DataSourceFolder)mainFolder.GetFolder(namespaceName);

                            if (currentFolder == null)
                            {
                                currentFolder                   = new DataSourceFolder(namespaceName);
                                mainFolder                      .Add(currentFolder);
                            }
                        }

                        folderStack.Push(currentFolder);
                    }
                    else
                    {
                        // An end tag with nothing open means the nesting is broken, and the load
                        // fails with FileFormatException.
                        if (folderStack.Count == 0)
                        {
                            throw new FileFormatException("Malformed Sid file format.  Namespace node missing end element.");
                        }

                        folderStack.Pop();
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "DataItem")
                {
                    // Items are placed in the innermost open namespace folder, or in the main
                    // folder when none is open.
                    currentFolder                       = folderStack.Count > 0 ? folderStack.Peek() : mainFolder;
                    dataItem                            = ToolKitDataItem.ReadFromXml(reader);
                    currentFolder                       .Add(dataItem);
                }
            }

            // Root is set only after the whole document parses, so a failed load leaves Root
            // unchanged, although header properties may already hold new values.
            base.Root                               = mainFolder;
        }
    }
}
