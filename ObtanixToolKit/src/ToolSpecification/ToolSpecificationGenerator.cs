/*
 * Turns a serialized tool document read from a stream into an XML specification. Generate loads
 * the document, then walks it depth-first through a ToolSpecificationRenderer built over the
 * shared XmlDocument: first the document itself, then each online view and each settings view with
 * all their descendants. Afterwards, page identifiers inside each view are rewritten as page
 * positions, and navigation buttons are pointed at them. ToolSpecification returns that same
 * XmlDocument, so it holds the result only after Generate has run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Obtanix.DataAccess.Serialization;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.Serialization;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ToolSpecification
{
    public sealed class ToolSpecificationGenerator
    {
        private string _toolFileName;

        private Stream _toolStream;

        private XmlDocument _toolSpec = new XmlDocument();

        public ToolSpecificationGenerator(Stream toolStream, string toolFileName)
        {
            _toolFileName = toolFileName;

            _toolStream = toolStream;
        }

        public void Generate()
        {
            var formatter = new ToolSpecificationRenderer(_toolSpec);

            var toolDocument = LoadToolDocument();

            toolDocument.Specify(formatter);

            // Views are rendered as children of the document node, online views before settings
            // views, all inside one Begin/End pair.
            formatter.BeginChildren();

            foreach (var view in toolDocument.OnlineViews)
            {
                SpecifyNodeAndChildren(view, formatter);
            }

            foreach (var settingsView in toolDocument.SettingsViews)
            {
                SpecifyNodeAndChildren(settingsView, formatter);
            }

            formatter.EndChildren();

            TransformGuidsToPagePositions(_toolSpec);
        }

        public XmlDocument ToolSpecification
        {
            get
            {
                return _toolSpec;
            }
        }

        /// <summary>
        /// Recursive pre-order walk: a node is specified before its children. Every BeginChildren
        /// is matched by an EndChildren, so a leaf still gets an empty bracket.
        /// </summary>
        private void SpecifyNodeAndChildren(Node node, IGraphRenderer formatter)
        {
            node.Specify(formatter);

            formatter.BeginChildren();

            foreach (var item in node.Children)
            {
                SpecifyNodeAndChildren(item, formatter);
            }

            formatter.EndChildren();
        }

        private ToolDocument LoadToolDocument()
        {
            // Clears the singleton image repository before loading, so images from a previously
            // loaded tool do not carry over.
            ImageRepository.Singleton.Clear();

            ToolDocument toolDocument;

            var toolName = Path.GetFileNameWithoutExtension(_toolFileName);

            var formattedStream = new FormattedStream(_toolStream);

            // reset stream to be 0, because FormattedStream instance advances 8-bytes stream at construction
            _toolStream.Position = 0;

            // The stream's format type picks the loader. If it equals this constant, the stream is
            // opened as a SealedToolDocument with the full file name and its inner ToolDocument is
            // taken; otherwise the stream is opened directly with the extension-less name.
            if ((long)formattedStream.FormatType == -4442398799591818727L)
            {
                toolDocument = SealedToolDocument.Open(
                        _toolStream,
                        _toolFileName,
                        version => new LegacySerializationBinder(version),
                        version => new DocumentSerializationContext(version))
                    .ToolDocument;
            }
            else
            {
                toolDocument = ToolDocument.Open(
                        _toolStream,
                        toolName,
                        version => new LegacySerializationBinder(version),
                        version => new DocumentSerializationContext(version));
            }

            // The caller's stream is closed once the document is loaded.
            _toolStream.Close();

            toolDocument.FileName = _toolFileName;

            return toolDocument;
        }

        private void TransformGuidsToPagePositions(XmlDocument spec)
        {
            // One map is cleared for each view, so identifiers resolve only to pages in the same
            // view.
            var guidsToIndexes = new Dictionary<string, int>();

            XmlNodeList views = spec.SelectNodes("//OnlineView | //SettingsView");

            foreach (XmlNode view in views)
            {
                guidsToIndexes.Clear();

                FillMapAndRenameGuids(guidsToIndexes, view);

                UpdateNavigationButtons(guidsToIndexes, view);
            }
        }

        private Dictionary<string, int> CopyGuidMappings(Dictionary<string, int> guidsMap)
        {
            var copyMap = new Dictionary<string, int>();

            foreach (var item in guidsMap)
            {
                copyMap.Add(item.Key, item.Value);
            }

            return copyMap;
        }

        private void FillMapAndRenameGuids(
            Dictionary<string, int> guidsToIndexes,
            XmlNode viewNode)
        {
            var position = 0;

            // Pages are numbered in document order within the view, and a repeated identifier
            // keeps its first position. For Index values a, b, a the map holds a→0 and b→1, and
            // the attributes become 0, 1, 2.
            foreach (XmlNode page in viewNode.SelectNodes("descendant-or-self::Page"))
            {
                var indexAttribute = page.Attributes["Index"];

                if (!guidsToIndexes.ContainsKey(indexAttribute.InnerText))
                {
                    guidsToIndexes.Add(indexAttribute.InnerText, position);
                }

                indexAttribute.InnerText = position.ToString();

                position++;
            }
        }

        private void UpdateNavigationButtons(
            Dictionary<string, int> guidsToIndexes,
            XmlNode viewNode)
        {
            foreach (XmlNode button in viewNode.SelectNodes("descendant-or-self::NavigationButton"))
            {
                var pageIndexAttribute = button.Attributes["PageIndex"];

                // A PageIndex naming a page in this view becomes that page's position, so a
                // becomes 0 above. An unknown target loses the attribute instead of keeping the
                // identifier.
                var guid = pageIndexAttribute.InnerText;

                // handle cases when navigation target is missing
                if (guidsToIndexes.ContainsKey(guid))
                {
                    pageIndexAttribute.Value = guidsToIndexes[guid].ToString();
                }
                else
                {
                    button.Attributes.Remove(pageIndexAttribute);
                }
            }
        }
    }
}
