// Replacement for the unserved Prism library: regions, the named places in the UI that hold views.
using System.Collections;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows;

namespace Prism.Regions
{
    /// <summary>
    /// IRegion here has only a name, views, Add, Remove and Activate, whereas Prism's IRegion also
    /// carries behaviors, a region context, a sort comparison and RemoveAll, and its Add returns
    /// the region manager.
    /// </summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    public interface IRegion
    {
        string Name { get; }

        /// <summary>All views of the region, in ViewSortHint order.</summary>
        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);
    }

    internal sealed class ViewsCollection : IViewsCollection
    {
        private readonly List<object> _items = new();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public int Count => _items.Count;

        public bool Contains(object value) => _items.Contains(value);

        public IEnumerator<object> GetEnumerator() => ((IEnumerable<object>)_items.ToArray()).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal IReadOnlyList<object> Items => _items;

        internal void Insert(int index, object item)
        {
            _items.Insert(index, item);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        internal bool Remove(object item)
        {
            int index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            _items.RemoveAt(index);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }
    }

    /// <summary>
    /// A region. With singleActive one view is active at a time (content controls, selectors); otherwise every view
    /// is active (items controls). Activation sets IActiveAware.IsActive on the view and on its DataContext.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new();
        private readonly ViewsCollection _activeViews = new();
        private readonly bool _singleActive;

        public Region(string name, IRegionManager regionManager, IRegionNavigationService navigationService, bool singleActive)
        {
            Name = name;
            RegionManager = regionManager;
            _singleActive = singleActive;
            NavigationService = navigationService;
            NavigationService.Region = this;
        }

        public string Name { get; }

        public IViewsCollection Views => _views;

        public IViewsCollection ActiveViews => _activeViews;

        public IRegionManager RegionManager { get; }

        public IRegionNavigationService NavigationService { get; }

        public void Add(object view)
        {
            ArgumentNullException.ThrowIfNull(view);
            if (_views.Contains(view))
            {
                throw new InvalidOperationException($"The view is already in the {Name} region.");
            }

            // The view's own regions then find this region manager even before the view joins the visual tree.
            if (view is DependencyObject d && Regions.RegionManager.GetRegionManager(d) == null)
            {
                Regions.RegionManager.SetRegionManager(d, RegionManager);
            }

            // Insert after every view whose hint sorts before or equal to this one (views without a hint go last).
            string hint = SortHint(view);
            int index = _views.Items.Count(v => Compare(SortHint(v), hint) <= 0);
            _views.Insert(index, view);

            if (!_singleActive)
            {
                Activate(view);
            }
        }

        public void Remove(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException($"The view is not in the {Name} region.", nameof(view));
            }

            Deactivate(view);
            _views.Remove(view);
            if (view is DependencyObject d && Regions.RegionManager.GetRegionManager(d) == RegionManager)
            {
                d.ClearValue(Regions.RegionManager.RegionManagerProperty);
            }
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException($"The view is not in the {Name} region.", nameof(view));
            }

            if (_activeViews.Contains(view))
            {
                return;
            }

            if (_singleActive)
            {
                foreach (object active in _activeViews.ToList())
                {
                    Deactivate(active);
                }
            }

            _activeViews.Insert(_activeViews.Count, view);
            SetIsActive(view, true);
        }

        /// <summary>
        /// Any view can be deactivated here, even in a region where every view is active, where
        /// Prism's all-active region throws InvalidOperationException. A view whose
        /// IRegionMemberLifetime.KeepAlive is false also stays in the region, whereas Prism removes
        /// it on deactivation.
        /// </summary>
        public void Deactivate(object view)
        {
            if (_activeViews.Remove(view))
            {
                SetIsActive(view, false);
            }
        }

        private static void SetIsActive(object view, bool isActive)
        {
            if (view is IActiveAware activeView)
            {
                activeView.IsActive = isActive;
            }

            if (view is FrameworkElement { DataContext: IActiveAware viewModel } && !ReferenceEquals(viewModel, view))
            {
                viewModel.IsActive = isActive;
            }
        }

        private static string SortHint(object view) => view.GetType().GetCustomAttribute<ViewSortHintAttribute>()?.Hint;

        private static int Compare(string x, string y) =>
            x == null ? (y == null ? 0 : 1) : y == null ? -1 : string.CompareOrdinal(x, y);
    }
}
