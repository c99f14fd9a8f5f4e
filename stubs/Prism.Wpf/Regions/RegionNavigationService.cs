// Replacement for the unserved Prism library: navigation of one region to a view named by a Uri.
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Windows;
using Prism.Ioc;

namespace Prism.Regions
{
    public interface IRegionNavigationService
    {
        /// <summary>The region this service navigates; set by the region.</summary>
        IRegion Region { get; set; }

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    public class RegionNavigationService : IRegionNavigationService
    {
        private readonly IContainerProvider _container;

        public RegionNavigationService(IContainerProvider container)
        {
            _container = container;
        }

        public IRegion Region { get; set; }

        /// <summary>
        /// Calls OnNavigatedFrom on the active views, then reuses a view of the type registered under the name that is
        /// already in the region unless it (or its view model) says it is not the target, or else creates one; activates
        /// it, calls OnNavigatedTo and reports the result. A failure (also a name never registered) is reported to the
        /// callback (and traced), not thrown.
        /// </summary>
        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            var context = new NavigationContext(this, target, navigationParameters);
            try
            {
                string name = target.OriginalString.TrimStart('/').Split('?')[0];
                foreach (object active in Region.ActiveViews.ToList())
                {
                    ForViewAndViewModel<INavigationAware>(active, n => n.OnNavigatedFrom(context));
                }

                object view = FindExistingView(name, context);
                if (view == null)
                {
                    view = CreateView(name);
                    Region.Add(view);
                }

                Region.Activate(view);
                ForViewAndViewModel<INavigationAware>(view, n => n.OnNavigatedTo(context));
                navigationCallback?.Invoke(new NavigationResult(context, true));
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Navigation of region {Region?.Name} to '{target}' failed: {ex}");
                navigationCallback?.Invoke(new NavigationResult(context, ex));
            }
        }

        private object FindExistingView(string name, NavigationContext context)
        {
            NavigationRegistry.ViewTypes.TryGetValue(name, out Type registeredType);
            return registeredType == null
                ? null
                : Region.Views.FirstOrDefault(v => v.GetType() == registeredType && IsNavigationTarget(v, context));
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            bool isTarget = true;
            ForViewAndViewModel<INavigationAware>(view, n => isTarget &= n.IsNavigationTarget(context));
            return isTarget;
        }

        /// <summary>The view registered for navigation under the name.</summary>
        private object CreateView(string name)
        {
            object view = _container.IsRegistered(typeof(object), name)
                ? _container.Resolve(typeof(object), name)
                : throw new InvalidOperationException($"No view is registered for navigation as '{name}'.");
            if (view is FrameworkElement { DataContext: null } element
                && NavigationRegistry.ViewModelTypes.TryGetValue(view.GetType(), out Type viewModelType))
            {
                element.DataContext = _container.Resolve(viewModelType);
            }

            return view;
        }

        private static void ForViewAndViewModel<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewTarget)
            {
                action(viewTarget);
            }

            if (view is FrameworkElement { DataContext: T viewModel } && !ReferenceEquals(viewModel, view))
            {
                action(viewModel);
            }
        }
    }

    /// <summary>The views registered for navigation: view type by name, view model type by view type.</summary>
    internal static class NavigationRegistry
    {
        public static readonly ConcurrentDictionary<string, Type> ViewTypes = new();

        public static readonly ConcurrentDictionary<Type, Type> ViewModelTypes = new();
    }
}
