using System.Collections.Generic;
using System.Linq;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Clipboard access exchanging table data as delimited text.
    /// </summary>
    public abstract class AbstractClipboard
    {
        /// <summary>
        ///   List of acceptable formats the clipboard stores the data in
        /// </summary>
        public enum DataFormat { CommaDelimited, TabDelimited };

        /// <summary>
        ///   Adds the formatted text to the clipboard.
        /// </summary>
        /// <param name="formattedData"> The collection of data to format and add for copying to the clipboard. </param>
        public abstract void AddData(IDictionary<DataFormat, string> formattedData);

        /// <summary>
        ///   Extracts all the text from the clipboard and formats it.
        /// </summary>
        /// <returns> multi-dimensional array of strings safely parsed . Returns a zero array if the text is unable to be parsed </returns>
        public abstract string[][] ExtractData();
    }

}
