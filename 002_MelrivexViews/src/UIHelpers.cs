using System.Windows;
using System.Windows.Media;

namespace Melrivex.Views
{
    public static class UIHelpers
    {
        /// <summary>
        /// Depth-first search of the visual tree below element; null when no descendant is a T.
        /// </summary>
        public static T GetFirstChildByType<T>(this DependencyObject element) where T : DependencyObject
        {
            if (element == null)
                return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i);
                var result = child as T ?? GetFirstChildByType<T>(child);
                if (result != null)
                    return result;
            }
            return null;
        }
    }
}
