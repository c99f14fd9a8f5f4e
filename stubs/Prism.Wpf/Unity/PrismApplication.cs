// Replacement for the unserved Prism library: the application base that sets up the container, modules, regions and shell.
using System.Windows;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace Prism.Unity
{
    public abstract class PrismApplication : Application
    {
        private IContainerExtension _containerExtension;
        private IModuleCatalog _moduleCatalog;

        public IContainerProvider Container => _containerExtension;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Initialize();
        }

        /// <summary>
        /// Creates the container, registers the Prism services and the application's types, creates the shell and
        /// lets InitializeShell show it, runs the modules (RegisterTypes, then OnInitialized, in catalog order), then
        /// calls OnInitialized.
        /// </summary>
        protected virtual void Initialize()
        {
            _containerExtension = CreateContainerExtension();
            ContainerLocator.SetContainerExtension(_containerExtension);
            _moduleCatalog = CreateModuleCatalog();
            RegisterRequiredTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            ConfigureModuleCatalog(_moduleCatalog);

            Window shell = CreateShell();
            if (shell != null)
            {
                RegionManager.SetRegionManager(shell, _containerExtension.Resolve<IRegionManager>());
                InitializeShell(shell);
            }

            InitializeModules();
            OnInitialized();
        }

        protected virtual IContainerExtension CreateContainerExtension() => new UnityContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            // Created here, on the UI thread, so that ThreadOption.UIThread subscribers run on it.
            containerRegistry.RegisterInstance<IEventAggregator>(new EventAggregator());
            containerRegistry.RegisterInstance(_moduleCatalog);
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
            containerRegistry.RegisterSingleton<IModuleManager, ModuleManager>();
            containerRegistry.Register<IRegionNavigationService, RegionNavigationService>();
        }

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected virtual IModuleCatalog CreateModuleCatalog() => new ModuleCatalog();

        protected virtual void ConfigureModuleCatalog(IModuleCatalog moduleCatalog)
        {
        }

        protected abstract Window CreateShell();

        /// <summary>Makes the shell the main window and shows it.</summary>
        protected virtual void InitializeShell(Window shell)
        {
            MainWindow = shell;
            shell.Show();
        }

        protected virtual void InitializeModules() => _containerExtension.Resolve<IModuleManager>().Run();

        protected virtual void OnInitialized()
        {
        }
    }
}
