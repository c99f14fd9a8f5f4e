using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Threading;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.WpfHelpers.Data;
using LanviTia.WpfHelpers.Helpers;
using MahApps.Metro.Controls;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Prism.Ioc;
using Prism.Unity;

namespace LanviTia.Gen7.Swimming.WpfCommon.BaseClasses
{
    /// <summary>
    /// The applications' start: one running instance per UniqueApplicationId, the splash screen while starting, the
    /// configuration (appsettings.json beside the program, then the command line), the library's services, logging
    /// and options from a service collection bridged into the container, and the shell TShell.
    /// </summary>
    public abstract class AppBase<TSplash, TShell> : PrismApplication
        where TSplash : SplashScreenBase, new()
        where TShell : Window
    {
        private readonly List<Process> _serverProcesses = new();
        private Mutex _instanceMutex;
        private ServiceProvider _serviceProvider;
        private TSplash _splash;

        protected IConfiguration Configuration { get; private set; }

        /// <summary>Names the mutex that keeps a second instance from running.</summary>
        protected abstract string UniqueApplicationId { get; }

        /// <summary>The certificate the client presents to the timer.</summary>
        protected virtual X509Certificate2 ClientCertificate => null;

        /// <summary>The logger for the application's own messages (start-up and unhandled exceptions).</summary>
        protected virtual ILogger GetCurrentClassLogger(IContainerProvider container) =>
            container.Resolve<ILoggerFactory>().CreateLogger(GetType());

        protected override void OnStartup(StartupEventArgs e)
        {
            _instanceMutex = new Mutex(true, UniqueApplicationId, out var isFirstInstance);
            if (!isFirstInstance)
            {
                Shutdown();
                return;
            }

            _splash = new TSplash();
            _splash.Show();
            // Lets the splash paint before the rest of the start-up keeps this thread busy.
            Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));

            Configuration = new ConfigurationBuilder()
                .SetBasePath(AppContext.BaseDirectory)
                .AddJsonFile("appsettings.json", optional: true)
                .AddCommandLine(e.Args)
                .Build();
            // Settings given in the configuration (e.g. --IsDemo=true, --IsDiagMode=true) override the stored ones.
            Configuration.Bind(ClientSettings.Instance);

            DispatcherUnhandledException += OnDispatcherUnhandledException;
            TaskScheduler.UnobservedTaskException += (_, args) => LogUnhandled(args.Exception);
            Initialize(e.Args);
            base.OnStartup(e);
        }

        /// <summary>Runs after the configuration is read and before the container is set up.</summary>
        protected virtual void Initialize(string[] args)
        {
        }

        /// <summary>The application's registrations; the library's own are made before.</summary>
        protected abstract void RegisterTypes(IConfiguration configuration, IContainerRegistry containerRegistry);

        protected sealed override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            var services = new ServiceCollection();
            services.AddSingleton(Configuration);
            services.AddLogging(logging => logging.AddConfiguration(Configuration.GetSection("Logging")).AddDebug());
            services.AddOptions();
            services.AddSingleton(typeof(IConfigureOptions<>), typeof(ConfigurationSectionOptions<>));
            services.AddHttpClient();

            containerRegistry
                .RegisterInstance<IServiceCollection>(services)
                .RegisterInstance(Configuration)
                .RegisterSingleton<IDialogService, DialogService>()
                .RegisterSingleton<IFileDialogService, FileDialogService>()
                .RegisterSingleton<IExecute, Execute>()
                .RegisterSingleton<ITimerClientManager, TimerClientManager>();
            RegisterTypes(Configuration, containerRegistry);

            // Every service of the collection resolves from the container through the service provider; the
            // generic ones (ILogger<T>, IOptions<T>) through classes that take what they need from it.
            _serviceProvider = services.BuildServiceProvider();
            containerRegistry.RegisterInstance<IServiceProvider>(_serviceProvider);
            foreach (var type in services.Select(d => d.ServiceType).Where(t => !t.IsGenericTypeDefinition).Distinct())
            {
                containerRegistry.Register(type, _ => _serviceProvider.GetService(type));
            }

            containerRegistry
                .Register(typeof(ILogger<>), typeof(Logger<>))
                .Register(typeof(IOptions<>), typeof(ServiceProviderOptions<>));
        }

        protected override Window CreateShell() => Container.Resolve<TShell>();

        /// <summary>Shows the shell (also the owner of other windows, as "MainMetroWindow") and closes the splash screen.</summary>
        protected override void InitializeShell(Window shell)
        {
            if (shell is MetroWindow metroWindow)
            {
                ContainerLocator.Container.RegisterInstance(metroWindow, "MainMetroWindow");
            }

            base.InitializeShell(shell);
            _splash?.Close();
            _splash = null;
        }

        /// <summary>The modules are initialized: the shell's blocking message (e.g. "Loading") goes away.</summary>
        protected override void OnInitialized()
        {
            base.OnInitialized();
            if (MainWindow?.DataContext is ShellWindowViewModelBase shellViewModel)
            {
                shellViewModel.IsBlocking = false;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            foreach (var process in _serverProcesses.Where(p => !p.HasExited))
            {
                process.Kill(entireProcessTree: true);
            }

            _serviceProvider?.Dispose();
            _instanceMutex?.Dispose();
            base.OnExit(e);
        }

        /// <summary>
        /// Starts the program of that name from the application's folder (name.exe on Windows, else name or
        /// name.dll through dotnet) with the arguments and environment variables; it is stopped when the
        /// application exits.
        /// </summary>
        protected Process StartServerProcess(string name, string[] args, Dictionary<string, string> environmentVariables)
        {
            var folder = AppContext.BaseDirectory;
            var program = Path.Combine(folder, OperatingSystem.IsWindows() ? name + ".exe" : name);
            var startInfo = File.Exists(program)
                ? new ProcessStartInfo(program)
                : new ProcessStartInfo("dotnet") { ArgumentList = { Path.Combine(folder, name + ".dll") } };
            foreach (var arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }

            foreach (var (key, value) in environmentVariables)
            {
                startInfo.Environment[key] = value;
            }

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
            startInfo.WorkingDirectory = folder;
            var process = Process.Start(startInfo) ?? throw new InvalidOperationException($"{name} did not start.");
            _serverProcesses.Add(process);
            return process;
        }

        /// <summary>
        /// The timer serves a self-signed certificate, so its chain ends in a root this computer does not trust:
        /// accepted are a valid certificate, the certificate the client ships, and a chain whose only fault is that
        /// untrusted root (a name mismatch is allowed too, as the timer is reached by its IP address).
        /// </summary>
        protected bool ServerCertificateCustomValidationCallback(HttpRequestMessage request, X509Certificate2 certificate,
            X509Chain chain, SslPolicyErrors errors)
        {
            if (errors == SslPolicyErrors.None || (certificate != null && certificate.Thumbprint == ClientCertificate?.Thumbprint))
            {
                return true;
            }

            return (errors & ~SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateChainErrors
                   && chain != null && chain.ChainStatus.All(s => s.Status == X509ChainStatusFlags.UntrustedRoot);
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Logged and handled, so a failure in an event handler does not end the application.
            LogUnhandled(e.Exception);
            e.Handled = true;
        }

        private void LogUnhandled(Exception exception)
        {
            var logger = Container != null ? GetCurrentClassLogger(Container) : null;
            logger?.LogError(exception, "Unhandled exception");
        }
    }
}
