/*
 * Depth-first searches of the WPF visual tree for a descendant of a given type. One overload
 * returns the first match of the type, and the other also requires a matching Name.
 */
using System.Windows;
using System.Windows.Media;

namespace AltaBex.Extensions
{
    public static class DependencyObjectExtensions
    {
        /// <summary>
        /// Children are visited in index order, and each child's subtree is searched before its
        /// next sibling. The result is therefore the first match in pre-order, not the shallowest
        /// one. The start object itself is never tested, and null is returned for a null start or
        /// when nothing matches.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject depObj)
        where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
        /// <summary>
        /// A child matches only if it is a T and its Name equals the given string exactly, with
        /// case counting. Search order is the same depth-first pre-order as the other overload.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject parent, string name) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T && ((FrameworkElement)child).Name == name)
                {
                    return (T)child;
                }

                var foundChild = GetChildOfType<T>(child, name);
                if (foundChild != null)
                {
                    return foundChild;
                }
            }

            return null;
        }
    }
}
