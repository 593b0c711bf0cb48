/*
 * Walks the WPF visual tree upward to find a typed ancestor and downward to gather typed
 * descendants, and follows the logical Parent chain to look up a resource by key. When nothing
 * matches, each search returns null instead of throwing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ObdaFen.Common.Extensions
{
    public static class VisualExtensions
    {
        /// <summary>
        /// Starts from the parent, so obj itself is never returned even if it is a T. Returns null
        /// once the root has been passed.
        /// </summary>
        public static T GetVisualParentOrDefault<T>(this DependencyObject obj) where T : class
        {
            while (obj != null)
            {
                obj = VisualTreeHelper.GetParent(obj);
                if (obj != null && obj is T)
                    return obj as T;
            }

            return default(T);
        }

        /// <summary>
        /// Collects children depth-first, adding each match before its own descendants. When
        /// recursive is true, non-matching children are still searched. Returns null, not an empty
        /// list, when obj is null or nothing matches, which is why the recursive results are
        /// checked for null.
        /// </summary>
        public static IEnumerable<T> GetVisualChildrenOrDefault<T>(this DependencyObject obj, bool recursive = true) where T : class
        {
            if (obj != null)
            {
                var items = new List<T>();
                var childCount = VisualTreeHelper.GetChildrenCount(obj);

                for (var i = 0; i < childCount; i++)
                {
                    var item = VisualTreeHelper.GetChild(obj, i) as T;
                    if (item != null)
                    {
                        items.Add(item);
                        if (recursive)
                        {
                            var subChildren = (item as DependencyObject).GetVisualChildrenOrDefault<T>(recursive);
                            if (subChildren != null)
                                items.AddRange(subChildren);
                        }
                    }
                    else if (recursive)
                    {
                        var subObj = VisualTreeHelper.GetChild(obj, i);
                        var subItems = subObj.GetVisualChildrenOrDefault<T>(recursive);
                        if (subItems != null)
                            items.AddRange(subItems);
                    }
                }

                return items.Count > 0 ? items : null;
            }

            return null;
        }

        /// <summary>
        /// Tries TryFindResource on the element, then repeats on its logical Parent for as long as
        /// that parent is a FrameworkElement. A null element or an empty key returns null at once.
        /// </summary>
        public static T SearchSelfAndParentFrameworkElementResources<T>(this FrameworkElement element, string key) where T : class
        {
            if (element != null && !string.IsNullOrEmpty(key))
            {
                var item = element.TryFindResource(key) as T;
                if (item != null)
                    return item;

                //If we this far then we go check the parent
                // So walk the tree backward from the child to the parent
                if (element.Parent is FrameworkElement)
                    return SearchSelfAndParentFrameworkElementResources<T>((FrameworkElement)element.Parent, key);
            }
            return default(T);
        }
    }
}
