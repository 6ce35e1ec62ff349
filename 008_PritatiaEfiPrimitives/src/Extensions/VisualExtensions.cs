using System.Windows;
using System.Windows.Media;

namespace Pritatia.Efi.Primitives.Extensions
{
    /// <summary>
    /// Searches up and down the visual tree.
    /// </summary>
    public static class VisualExtensions
    {
        /// <summary>
        /// The first descendant of type <typeparamref name="T"/>, depth first; null if none.
        /// </summary>
        public static T GetVisualChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            return parent.GetFirstVisual(v => v is T) as T;
        }

        /// <summary>
        /// The first descendant matching <paramref name="predicate"/>, depth first; null if none.
        /// </summary>
        public static DependencyObject GetFirstVisual(this DependencyObject parent, Func<DependencyObject, bool> predicate)
        {
            if (parent == null)
            {
                return null;
            }

            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (predicate(child))
                {
                    return child;
                }

                var found = child.GetFirstVisual(predicate);
                if (found != null)
                {
                    return found;
                }
            }

            return null;
        }

        /// <summary>
        /// The nearest visual ancestor of type <typeparamref name="T"/>; null if none.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject child) where T : DependencyObject
        {
            var parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && parent is not T)
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }

        /// <summary>
        /// The nearest ancestor of type <typeparamref name="T"/>, visual or else logical; null if none.
        /// </summary>
        public static T FindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            static DependencyObject Up(DependencyObject d) => (d is Visual ? VisualTreeHelper.GetParent(d) : null) ?? LogicalTreeHelper.GetParent(d);

            var parent = child == null ? null : Up(child);
            while (parent != null && parent is not T)
            {
                parent = Up(parent);
            }

            return parent as T;
        }
    }
}
