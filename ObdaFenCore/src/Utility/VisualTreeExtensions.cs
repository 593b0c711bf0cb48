/*
 * Extension methods that walk WPF visual or logical trees from an element to find the first
 * ancestor or descendant of an exact type. Each has a Try-style overload that returns a bool and
 * passes the found element out through an out parameter.
 */
using System.Windows;
using System.Windows.Media;

namespace ObdaFen.Core.Utility
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// The climb starts at the parent, not obj, and stops at the root. GetType() == typeof(T)
        /// matches the exact type only, so a subclass of T is skipped.
        /// </summary>
        public static T FindVisualParentOfType<T>(this DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                for (DependencyObject parent = VisualTreeHelper.GetParent(obj); parent != null; parent = VisualTreeHelper.GetParent(parent))
                {
                    if (parent.GetType() == typeof(T))
                    {
                        return (T)parent;
                    }
                }
            }
            return null;
        }

        public static T FindLogicalParentOfType<T>(this DependencyObject obj) where T : DependencyObject
        {
            if (obj != null)
            {
                // Same climb over the logical tree, which can reach different ancestors than the
                // visual tree for the same element.
                for (DependencyObject parent = LogicalTreeHelper.GetParent(obj); parent != null; parent = LogicalTreeHelper.GetParent(parent))
                {
                    if (parent.GetType() == typeof(T))
                    {
                        return (T)parent;
                    }
                }
            }
            return null;
        }

        public static bool FindVisualParentOfType<T>(this DependencyObject obj, out T parent) where T : DependencyObject
        {
            // A null obj gives null from the call above, so the result is false rather than an
            // exception.
            parent = obj.FindVisualParentOfType<T>();
            if (parent != null)
            {
                return true;
            }
            parent = null;
            return false;
        }

        public static bool FindLogicalParentOfType<T>(this DependencyObject obj, out T parent) where T : DependencyObject
        {
            parent = obj.FindLogicalParentOfType<T>();
            if (parent != null)
            {
                return true;
            }
            parent = null;
            return false;
        }

        /// <summary>
        /// Pre-order depth-first: each child is tested, then its whole subtree, before the next
        /// sibling. With searchChildren false, only direct children are checked.
        /// </summary>
        public static T FindVisualFirstChildOfType<T>(this DependencyObject obj, bool searchChildren = true) where T : DependencyObject
        {
            if (obj != null)
            {
                int numChildren = VisualTreeHelper.GetChildrenCount(obj);
                for (int i = 0; i < numChildren; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                    if (child.GetType() == typeof(T))
                    {
                        return (T)child;
                    }
                    if (searchChildren)
                    {
                        // Reached only when searchChildren is true, and it passes that value on,
                        // so the search goes to every depth.
                        child = (DependencyObject)child.FindVisualFirstChildOfType<T>(searchChildren);
                        if (child != null && child.GetType() == typeof(T))
                        {
                            return (T)child;
                        }
                    }
                }
            }
            return null;
        }

        public static bool FindVisualFirstChildOfType<T>(this DependencyObject obj, out T child, bool searchChildren = true) where T : DependencyObject
        {
            child = obj.FindVisualFirstChildOfType<T>(searchChildren);
            if (child != null)
            {
                return true;
            }
            child = null;
            return false;
        }
    }
}
