// Replacement for the unserved MahApps.Metro library: shows one of its pages at a time and flips between them.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// All pages lie on top of each other; only the selected one is visible. The first page is
    /// selected as soon as there is one.
    /// </summary>
    public class FlipView : Selector
    {
        static FlipView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FlipView), new FrameworkPropertyMetadata(typeof(FlipView)));
        }

        /// <summary>Moves to the next page; stays on the last one.</summary>
        public void GoForward()
        {
            if (SelectedIndex < Items.Count - 1)
            {
                SelectedIndex++;
            }
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is FlipViewItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new FlipViewItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ((UIElement)element).Visibility = Equals(item, SelectedItem) ? Visibility.Visible : Visibility.Collapsed;
        }

        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);
            if (SelectedIndex < 0 && Items.Count > 0)
            {
                SelectedIndex = 0;
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            for (var i = 0; i < Items.Count; i++)
            {
                if (ItemContainerGenerator.ContainerFromIndex(i) is UIElement container)
                {
                    container.Visibility = i == SelectedIndex ? Visibility.Visible : Visibility.Collapsed;
                }
            }
        }
    }
}
