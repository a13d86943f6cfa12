using System.Windows;
using System.Windows.Media;

namespace PhoneFlash.Logic.Display
{
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Walks from child up the visual tree to the first parent of type T; null when there is none.
        /// </summary>
        public static T FindParent<T>(this DependencyObject source, DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = child == null ? null : VisualTreeHelper.GetParent(child);
            while (parent != null && parent is not T)
                parent = VisualTreeHelper.GetParent(parent);
            return parent as T;
        }
    }
}
