using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Data;

namespace Obtanix.ToolKit.Design
{
    /// <summary>
    /// Sorting converter
    /// This uses the sortDescription that is passed in the converter to sort the collection.
    /// </summary>
    public class SortingConverter : IValueConverter
    {
        /// <summary>
        /// Sorting the CollectionView
        /// </summary>
        /// <param name="value">Collection to sort</param>
        /// <param name="targetType">Not used</param>
        /// <param name="parameter">Property to sort on from the collection</param>
        /// <param name="culture">Not used</param>
        /// <returns>Sorted list of given type</returns>
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            // Any value that is not an IList, including null, gives null, so the binding target
            // gets no items rather than an error.
            IList ilist = value as IList;

            if(ilist == null)
            {
                return null;
            }

            // The view wraps the list, so sorting changes only the order the view presents and
            // leaves the source list as it is.
            var collectionView = new ListCollectionView(ilist);
            // The parameter must not be null, since ToString is called on it. It names the
            // property to sort by, and the sort is always ascending.
            SortDescription sortDescription = new SortDescription(parameter.ToString(), ListSortDirection.Ascending);
            collectionView.SortDescriptions.Add(sortDescription);

            return collectionView;
        }

        /// <summary>
        /// Unused
        /// </summary>
        /// <param name="value">-</param>
        /// <param name="targetType">-</param>
        /// <param name="parameter">-</param>
        /// <param name="culture">-</param>
        /// <returns>-</returns>
        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
