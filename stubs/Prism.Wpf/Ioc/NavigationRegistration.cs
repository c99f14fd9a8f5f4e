// Replacement for the unserved Prism library: RegisterForNavigation, which makes a view reachable by name through RequestNavigate.
using Prism.Regions;

namespace Prism.Ioc
{
    public static class NavigationRegistrationExtensions
    {
        /// <summary>Registers the view under the name (default: the view's class name).</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry containerRegistry, string name = null)
        {
            name ??= typeof(TView).Name;
            NavigationRegistry.ViewTypes[name] = typeof(TView);
            return containerRegistry.Register(typeof(object), typeof(TView), name);
        }

        /// <summary>As RegisterForNavigation&lt;TView&gt;; a created view without a DataContext gets a TViewModel.</summary>
        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry containerRegistry, string name = null)
        {
            NavigationRegistry.ViewModelTypes[typeof(TView)] = typeof(TViewModel);
            return containerRegistry.RegisterForNavigation<TView>(name);
        }
    }
}
