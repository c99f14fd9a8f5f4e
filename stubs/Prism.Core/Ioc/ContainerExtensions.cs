// Replacement for the unserved Prism library: the generic Register/Resolve forms over the container interfaces.
namespace Prism.Ioc
{
    /// <summary>
    /// Holds only generic forms that cast and forward to the Type-based container calls; unlike
    /// Prism's own extensions, there are no named, scoped or many-service overloads beyond those
    /// shown here.
    /// </summary>
    public static class PrismContainerExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));

        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);

        public static T Resolve<T>(this IContainerProvider provider, params (Type Type, object Instance)[] parameters) =>
            (T)provider.Resolve(typeof(T), parameters);

        public static bool IsRegistered<T>(this IContainerProvider provider) => provider.IsRegistered(typeof(T));

        public static bool IsRegistered<T>(this IContainerProvider provider, string name) => provider.IsRegistered(typeof(T), name);

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance) =>
            registry.RegisterInstance(typeof(T), instance);

        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry registry, T instance, string name) =>
            registry.RegisterInstance(typeof(T), instance, name);

        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry registry) =>
            registry.RegisterSingleton(typeof(T), typeof(T));

        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.RegisterSingleton(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry) => registry.Register(typeof(T), typeof(T));

        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry registry) where TTo : TFrom =>
            registry.Register(typeof(TFrom), typeof(TTo));

        public static IContainerRegistry Register<T>(this IContainerRegistry registry, Func<IContainerProvider, object> factoryMethod) =>
            registry.Register(typeof(T), factoryMethod);
    }
}
