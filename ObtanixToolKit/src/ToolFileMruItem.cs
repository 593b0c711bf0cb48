/*
 * Extends a recently used file entry with a tool's name, version and description, read once at
 * construction from the file, plus a callback that opens the file when the entry is chosen.
 * Reading checks whether the stream holds a sealed or an open tool and hands it to the matching
 * reader.
 */
using System;
using System.IO;
using Obtanix.ToolKit.Tool;
using Obtanix.Utility;

namespace Obtanix.ToolKit
{
    public class ToolFileMruItem : FileMruItem
    {
        private Action<string> _openToolRequested;
        private ToolProperties _toolProperties;

        public ToolFileMruItem(string filePath, Action<string> openToolRequested)
            : base(filePath)
        {
            _openToolRequested = openToolRequested;
            _toolProperties = GetToolProperties(filePath);
        }

        public string ToolName
        {
            get
            {
                // An empty localized name falls back to the file name without its extension, so
                // "tools\Mixer.tool" shows as "Mixer".
                if (!string.IsNullOrEmpty(_toolProperties.ToolName.ToString()))
                {
                    return _toolProperties.ToolName.ToString();
                }

                return Path.GetFileNameWithoutExtension(FilePath);
            }
        }

        public string ToolVersion
        {
            get { return _toolProperties.Version.ToString(); }
        }

        public string ToolDescription
        {
            get { return _toolProperties.Description.ToString(); }
        }

        public void ToolFileSelected()
        {
            _openToolRequested(FilePath);
        }

        #region Private Methods

        private ToolProperties GetToolProperties(string fileName)
        {
            Stream stream = null;
            string toolName = Path.GetFileNameWithoutExtension(fileName);
            // Defaults built from the file name are what the method returns if reading fails, with
            // only the description replaced.
            ToolProperties toolProperties = new ToolProperties(toolName, false);

            try
            {
                stream = new FileStream(fileName, FileMode.Open, FileAccess.Read);

                FormattedStream formattedStream = new FormattedStream(stream);

                switch (formattedStream.FormatType)
                {
                    case FormattedStream.StreamType.SealedTool:
                        // Each reader gets the stream rewound to its start, since detecting the
                        // format may have moved the position.
                        stream.Position = 0;
                        toolProperties = SealedToolDocument.GetToolProperties(stream);
                        break;

                    // Every type other than sealed is parsed as an open tool document.
                    default: // Default to open tools.
                        stream.Position = 0;
                        toolProperties = ToolDocument.GetToolProperties(toolName, stream);
                        break;
                }
            }
            catch (Exception e)
            {
                // On any failure, including a missing file, the exception message becomes the
                // description while the name and version keep their file-name defaults.
                toolProperties.Description = new Localize.LocalizedString(e.Message);
            }
            finally
            {
                // Closing in finally releases the file whether reading succeeded or threw; stream
                // is null only when opening it failed.
                if (stream != null) { stream.Close(); }
            }

            return toolProperties;
        }

        #endregion Private Methods
    }
}
