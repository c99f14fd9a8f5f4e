// Replacement for the unserved Prism library: the region manager, its attached properties and region creation.
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using Prism.Ioc;

namespace Prism.Regions
{
    /// <summary>
    /// IRegionCollection and IRegionManager keep only lookup, enumeration, view registration by
    /// type and navigation. Prism's versions also add and remove regions, answer
    /// ContainsRegionWithName, raise collection changes, and offer AddToRegion, CreateRegionManager
    /// and view registration through a factory.
    /// </summary>
    public interface IRegionCollection : IEnumerable<IRegion>
    {
        /// <summary>The region with this name; throws KeyNotFoundException when there is none.</summary>
        IRegion this[string regionName] { get; }
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        /// <summary>Puts a view of this type into the region now if it exists, and into each region of this name created later.</summary>
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        /// <summary>Navigates the region to the view named by source (see RegionNavigationService); the callback gets the result.</summary>
        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public static class RegionManagerExtensions
    {
        public static void RequestNavigate(this IRegionManager regionManager, string regionName, Uri source) =>
            regionManager.RequestNavigate(regionName, source, null, null);

        public static void RequestNavigate(this IRegionManager regionManager, string regionName, Uri source,
            NavigationParameters navigationParameters) =>
            regionManager.RequestNavigate(regionName, source, null, navigationParameters);

        public static void RequestNavigate(this IRegionManager regionManager, string regionName, Uri source,
            Action<NavigationResult> navigationCallback) =>
            regionManager.RequestNavigate(regionName, source, navigationCallback, null);

        public static void RequestNavigate(this IRegionManager regionManager, string regionName, string source) =>
            regionManager.RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), null, null);

        public static void RequestNavigate(this IRegionManager regionManager, string regionName, string source,
            Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters) =>
            regionManager.RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);
    }

    /// <summary>
    /// Regions are created for elements with RegionName set once a region manager is found on the element or one of
    /// its ancestors (SetRegionManager on the shell, a flyout, or on a view added to a region); creation is retried
    /// when an element loads, when a region manager is set and whenever regions are looked up.
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new PropertyMetadata(null, OnRegionManagerChanged));

        private static readonly List<WeakReference<DependencyObject>> PendingHosts = new();

        private readonly IContainerProvider _container;
        private readonly RegionCollection _regions;
        private readonly List<(string RegionName, Type ViewType)> _registeredViews = new();

        public RegionManager(IContainerProvider container)
        {
            _container = container;
            _regions = new RegionCollection();
        }

        public IRegionCollection Regions => _regions;

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject element) => (IRegionManager)element.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject element, IRegionManager value) => element.SetValue(RegionManagerProperty, value);

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            CreatePendingRegions();
            if (_regions.TryGet(regionName, out Region region))
            {
                region.Add(_container.Resolve(viewType));
            }

            _registeredViews.Add((regionName, viewType));
            return this;
        }

        /// <summary>
        /// A null callback is skipped here, where Prism throws ArgumentNullException for this
        /// overload. A missing region also writes a trace warning before the callback gets a failed
        /// result without an error.
        /// </summary>
        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback,
            NavigationParameters navigationParameters)
        {
            CreatePendingRegions();
            if (!_regions.TryGet(regionName, out Region region))
            {
                Trace.TraceWarning($"Navigation to '{source}' failed: there is no region named {regionName}.");
                navigationCallback?.Invoke(new NavigationResult(new NavigationContext(null, source, navigationParameters), false));
                return;
            }

            region.NavigationService.RequestNavigate(source, navigationCallback, navigationParameters);
        }

        /// <summary>
        /// Prism's region collection throws when a region name is already taken. Here the old
        /// region is replaced instead, and every view registered by type for that name is resolved
        /// again into the new region.
        /// </summary>
        private void CreateRegion(string regionName, DependencyObject host)
        {
            var navigationService = (IRegionNavigationService)_container.Resolve(typeof(IRegionNavigationService));
            Region region = RegionAdapters.CreateRegion(regionName, host, this, navigationService);

            // A new host for a known name (its view was created again) replaces the old region.
            _regions.Set(region);
            foreach ((string name, Type viewType) in _registeredViews.ToList())
            {
                if (name == regionName)
                {
                    region.Add(_container.Resolve(viewType));
                }
            }
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == null || DesignerProperties.GetIsInDesignMode(d))
            {
                return;
            }

            lock (PendingHosts)
            {
                PendingHosts.Add(new WeakReference<DependencyObject>(d));
            }

            if (d is FrameworkElement element)
            {
                element.Loaded += OnHostLoaded;
            }

            CreatePendingRegions();
        }

        private static void OnHostLoaded(object sender, RoutedEventArgs e)
        {
            ((FrameworkElement)sender).Loaded -= OnHostLoaded;
            CreatePendingRegions();
        }

        private static void OnRegionManagerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => CreatePendingRegions();

        /// <summary>Creates the region of every waiting host that now finds a region manager.</summary>
        internal static void CreatePendingRegions()
        {
            WeakReference<DependencyObject>[] pending;
            lock (PendingHosts)
            {
                PendingHosts.RemoveAll(w => !w.TryGetTarget(out _));
                pending = PendingHosts.ToArray();
            }

            foreach (WeakReference<DependencyObject> reference in pending)
            {
                if (!reference.TryGetTarget(out DependencyObject host) || !host.CheckAccess()
                    || FindRegionManager(host) is not RegionManager manager)
                {
                    continue;
                }

                lock (PendingHosts)
                {
                    if (!PendingHosts.Remove(reference))
                    {
                        continue;
                    }
                }

                manager.CreateRegion(GetRegionName(host), host);
            }
        }

        private static IRegionManager FindRegionManager(DependencyObject element)
        {
            for (DependencyObject current = element; current != null; current = GetParent(current))
            {
                if (GetRegionManager(current) is IRegionManager manager)
                {
                    return manager;
                }
            }

            return null;
        }

        private static DependencyObject GetParent(DependencyObject element) =>
            LogicalTreeHelper.GetParent(element) ?? (element is Visual or Visual3D ? VisualTreeHelper.GetParent(element) : null);

        private sealed class RegionCollection : IRegionCollection
        {
            private readonly Dictionary<string, Region> _regions = new();

            public IRegion this[string regionName] =>
                TryGet(regionName, out Region region)
                    ? region
                    : throw new KeyNotFoundException($"The region manager does not contain the {regionName} region.");

            public bool TryGet(string regionName, out Region region)
            {
                CreatePendingRegions();
                lock (_regions)
                {
                    return _regions.TryGetValue(regionName, out region);
                }
            }

            public void Set(Region region)
            {
                lock (_regions)
                {
                    _regions[region.Name] = region;
                }
            }

            public IEnumerator<IRegion> GetEnumerator()
            {
                CreatePendingRegions();
                lock (_regions)
                {
                    return _regions.Values.Cast<IRegion>().ToList().GetEnumerator();
                }
            }

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
