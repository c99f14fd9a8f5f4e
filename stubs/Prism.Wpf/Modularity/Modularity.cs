// Replacement for the unserved Prism library: modules and the module catalog.
using Prism.Ioc;

namespace Prism.Modularity
{
    public interface IModule
    {
        /// <summary>Registers the module's types (its views for navigation among them); runs before OnInitialized.</summary>
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }

    public interface IModuleInfo
    {
        string ModuleName { get; }

        Type ModuleType { get; }
    }

    public class ModuleInfo : IModuleInfo
    {
        public ModuleInfo(Type moduleType)
        {
            if (!typeof(IModule).IsAssignableFrom(moduleType))
            {
                throw new ArgumentException($"{moduleType} does not implement IModule.", nameof(moduleType));
            }

            ModuleType = moduleType;
            ModuleName = moduleType.Name;
        }

        public string ModuleName { get; }

        public Type ModuleType { get; }
    }

    public interface IModuleCatalog
    {
        /// <summary>The modules in the order they were added; they are initialized in this order.</summary>
        IEnumerable<IModuleInfo> Modules { get; }

        IModuleCatalog AddModule(IModuleInfo moduleInfo);
    }

    public class ModuleCatalog : IModuleCatalog
    {
        private readonly List<IModuleInfo> _modules = new();

        public IEnumerable<IModuleInfo> Modules => _modules;

        public virtual IModuleCatalog AddModule(IModuleInfo moduleInfo)
        {
            if (_modules.Any(m => m.ModuleName == moduleInfo.ModuleName))
            {
                throw new InvalidOperationException($"A module named {moduleInfo.ModuleName} is already in the catalog.");
            }

            _modules.Add(moduleInfo);
            return this;
        }
    }

    /// <summary>The catalog the client creates; it holds the modules added in code (the client has no module configuration file).</summary>
    public class ConfigurationModuleCatalog : ModuleCatalog
    {
    }

    public static class ModuleCatalogExtensions
    {
        public static IModuleCatalog AddModule<T>(this IModuleCatalog catalog) where T : IModule =>
            catalog.AddModule(new ModuleInfo(typeof(T)));
    }

    public interface IModuleManager
    {
        /// <summary>Creates each module of the catalog in order and calls its RegisterTypes, then its OnInitialized.</summary>
        void Run();
    }

    public class ModuleManager : IModuleManager
    {
        private readonly IModuleCatalog _catalog;
        private readonly IContainerExtension _container;

        public ModuleManager(IModuleCatalog catalog, IContainerExtension container)
        {
            _catalog = catalog;
            _container = container;
        }

        public void Run()
        {
            foreach (IModuleInfo moduleInfo in _catalog.Modules)
            {
                var module = (IModule)_container.Resolve(moduleInfo.ModuleType);
                module.RegisterTypes(_container);
                module.OnInitialized(_container);
            }
        }
    }
}
