// Replacement for the unserved MahApps.Metro library: finds an element's nearest ancestor of a type.
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace MahApps.Metro.Controls
{
    public static class TreeHelper
    {
        /// <summary>The nearest ancestor of type T (logical parent first, so a popup's content finds its Popup); null when there is none.</summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            for (var parent = GetParentObject(child); parent != null; parent = GetParentObject(parent))
            {
                if (parent is T found)
                {
                    return found;
                }
            }

            return null;
        }

        private static DependencyObject GetParentObject(DependencyObject child) => child switch
        {
            FrameworkElement { Parent: { } parent } => parent,
            FrameworkContentElement { Parent: { } parent } => parent,
            ContentElement contentElement => ContentOperations.GetParent(contentElement),
            Visual or Visual3D => VisualTreeHelper.GetParent(child),
            _ => null
        };
    }
}
