// Replacement for the unserved Prism library: the container interfaces the application registers with and resolves from.
namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);

        /// <summary>Resolves the registration made under this name.</summary>
        object Resolve(Type type, string name);

        /// <summary>Resolves the type, passing each given instance to the constructor parameter of the given type.</summary>
        object Resolve(Type type, params (Type Type, object Instance)[] parameters);

        bool IsRegistered(Type type);

        bool IsRegistered(Type type, string name);
    }

    public interface IContainerRegistry
    {
        IContainerRegistry RegisterInstance(Type type, object instance);

        IContainerRegistry RegisterInstance(Type type, object instance, string name);

        IContainerRegistry RegisterSingleton(Type from, Type to);

        /// <summary>A new instance of <paramref name="to"/> on each resolve.</summary>
        IContainerRegistry Register(Type from, Type to);

        IContainerRegistry Register(Type from, Type to, string name);

        /// <summary>The factory runs on each resolve.</summary>
        IContainerRegistry Register(Type type, Func<IContainerProvider, object> factoryMethod);
    }

    /// <summary>A container that is both registry and provider.</summary>
    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }
}
