using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace LorsaRix.JalreZoWpfLib
{
    public static class WpfHelpers
    {
        /// <summary>
        /// Every visual descendant of type T, at any depth.
        /// </summary>
        public static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T t)
                    yield return t;
                foreach (T descendant in FindVisualChildren<T>(child))
                    yield return descendant;
            }
        }
    }
}
