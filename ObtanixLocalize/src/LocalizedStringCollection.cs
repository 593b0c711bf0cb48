/*
 * Holds LocalizedString items and shows them as one comma-separated line of their localized texts.
 * LocalizedStringCollectionConverter supplies its expandable per-item properties.
 */
namespace Obtanix.Localize
{
    using System.ComponentModel;
    using System.Collections.Generic;
    using System.Drawing.Design;
    using Obtanix.Localize;

    [TypeConverter(typeof(LocalizedStringCollectionConverter)), Editor(typeof(UITypeEditor), typeof(UITypeEditor))]
    public class LocalizedStringCollection : List<LocalizedString>
    {
        private const string CommaSeperator = ", ";

        /// <summary>
        /// Creates a display string by concatenating the localized text of all the strings in the collection.
        /// </summary>
        public override string ToString()
        {
            string displayString = string.Empty;

            if (Count > 0)
            {
                foreach (LocalizedString locString in this)
                {
                    displayString = displayString + locString.ToString() + CommaSeperator;
                }
                // Drops the trailing separator. For items "A" and "B", the loop builds "A, B, "
                // and cutting two characters gives "A, B". An empty collection skips this and
                // returns "".
                displayString = displayString.Remove(displayString.Length - 2);
            }

            return displayString;
        }
    }
}
