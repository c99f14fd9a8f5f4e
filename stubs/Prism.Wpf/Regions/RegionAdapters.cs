// Replacement for the unserved Prism library: the region adapters, which keep a host control in step with its region.
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Prism.Regions
{
    /// <summary>
    /// A fixed switch stands in for Prism's registered, replaceable region adapters, so no custom
    /// adapter can be added. Unlike Prism, it does not throw when an ItemsControl already has items
    /// or an ItemsSource, or when a ContentControl already has content.
    /// </summary>
    internal static class RegionAdapters
    {
        /// <summary>
        /// Selector (tab control): one tab per view, the selected one active. ItemsControl: one item per view, all
        /// active. ContentControl: shows the active view (the first view is activated when none is).
        /// </summary>
        public static Region CreateRegion(string name, DependencyObject host, IRegionManager manager, IRegionNavigationService navigationService)
        {
            switch (host)
            {
                case Selector selector:
                {
                    var region = new Region(name, manager, navigationService, true);
                    SyncItems(region, selector);
                    region.ActiveViews.CollectionChanged += (_, e) =>
                    {
                        if (e.Action == NotifyCollectionChangedAction.Add)
                        {
                            selector.SelectedItem = e.NewItems[0];
                        }
                    };
                    selector.SelectionChanged += (_, e) =>
                    {
                        // Selection changes of nested selectors bubble up here too: only the host's own count.
                        if (e.OriginalSource != selector)
                        {
                            return;
                        }

                        foreach (object item in e.RemovedItems)
                        {
                            if (region.Views.Contains(item))
                            {
                                region.Deactivate(item);
                            }
                        }

                        foreach (object item in e.AddedItems)
                        {
                            if (region.Views.Contains(item))
                            {
                                region.Activate(item);
                            }
                        }
                    };
                    region.Views.CollectionChanged += (_, _) => ActivateFirstWhenNoneActive(region);
                    return region;
                }

                case ItemsControl itemsControl:
                {
                    var region = new Region(name, manager, navigationService, false);
                    SyncItems(region, itemsControl);
                    return region;
                }

                case ContentControl contentControl:
                {
                    var region = new Region(name, manager, navigationService, true);
                    region.ActiveViews.CollectionChanged += (_, _) => contentControl.Content = region.ActiveViews.FirstOrDefault();
                    region.Views.CollectionChanged += (_, _) => ActivateFirstWhenNoneActive(region);
                    return region;
                }

                default:
                    throw new NotSupportedException($"A region cannot be created on a {host.GetType().Name}: use a ContentControl, Selector or ItemsControl.");
            }
        }

        private static void SyncItems(Region region, ItemsControl itemsControl)
        {
            region.Views.CollectionChanged += (_, e) =>
            {
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    itemsControl.Items.Insert(e.NewStartingIndex, e.NewItems[0]);
                }
                else if (e.Action == NotifyCollectionChangedAction.Remove)
                {
                    itemsControl.Items.Remove(e.OldItems[0]);
                }
            };
        }

        private static void ActivateFirstWhenNoneActive(Region region)
        {
            if (!region.ActiveViews.Any() && region.Views.FirstOrDefault() is object first)
            {
                region.Activate(first);
            }
        }
    }
}
