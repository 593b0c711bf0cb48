using System.Collections.Generic;
using System.Text.RegularExpressions;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// Used fot the "Searchable" attribute.
    /// </summary>
    internal interface ISearchable
    {
        /// <summary>
        /// Also used for the "Searchable" attribute.
        /// </summary>
        /// <param name="searchExpression">Regex search pattern</param>
        /// <param name="options">Regex options for string searching.</param>
        /// <param name="parameterDocument">Instument document from the device.</param>
        /// <returns>A list of search result items.</returns>
        List<SearchResultItem> SearchText(string searchExpression, RegexOptions options, ISearchableParameterDocument parameterDocument);
    }
}
