/*
 * Starts the desktop client on top of AppBase, which is given a splash screen and a shell window
 * type. It supplies the client certificate, the logger and the application id, and it starts a
 * local server process in demo or diagnostics mode. It also builds the module catalog and
 * registers the shared services and HTTP clients. When the shell is set up, it shows a blocking
 * loading message and keeps two exchange brushes in step with the current theme. Once
 * initialization finishes, it navigates the main region to MainView.
 */
using System;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using LanviTia.Gen7.Swimming.ClientWin32.Helpers;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule;
using LanviTia.Gen7.Swimming.ClientWin32.Properties;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule;
using LanviTia.Gen7.Swimming.ClientWin32.Views;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.Common.Interfaces;
using LanviTia.Gen7.Swimming.Common.Profiles;
using LanviTia.Gen7.Swimming.MMConnections.Services;
using LanviTia.Gen7.Swimming.SharedData;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.Extensions;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;

using ControlzEx.Theming;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

using Colors = System.Windows.Media.Colors;
using MessageBox = System.Windows.MessageBox;

namespace LanviTia.Gen7.Swimming.ClientWin32
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : AppBase<CustomSplashScreen, ShellWindow>
    {
        /// <inheritdoc />
        protected override X509Certificate2 ClientCertificate =>
            new(ClientWin32.Properties.Resources.LanviTia_Gen7_Client, SharedDataConstants.CertSecret,
                X509KeyStorageFlags.UserKeySet);

        /// <inheritdoc />
        protected override Microsoft.Extensions.Logging.ILogger GetCurrentClassLogger(IContainerProvider container) =>
            container.Resolve<Microsoft.Extensions.Logging.ILogger<App>>();

        /// <inheritdoc />
        protected override void Initialize(string[] args)
        {
            // Only demo and diagnostics modes launch a local server. In any other mode this method
            // does nothing.
            if (ClientSettings.Instance.IsDemo || ClientSettings.Instance.IsDiagMode)
            {
                List<string> arguments = [];
                Dictionary<string, string> environmentVariables = [];

                // Demo takes precedence. If both flags are set, only the environment variable is
                // added and "--diag" is never passed.
                if (ClientSettings.Instance.IsDemo)
                {
                    environmentVariables.Add("ASPNETCORE_ENVIRONMENT", "Demo");
                    // Demo mode also sets the shared AutoConnectTimer flag to true.
                    ClientAskedQuestions.Instance.AutoConnectTimer = true;
                }
                else if (ClientSettings.Instance.IsDiagMode)
                {
                    arguments.Add("--diag");
                }

                try
                {
                    // The process handle is discarded. A failure to start is reported in a message
                    // box and startup carries on without a server.
                    _ = StartServerProcess("Gen7Server", arguments.ToArray(),
                        environmentVariables);
                }
                catch (Exception ex)
                {
                    _ = MessageBox.Show(ex.Message);
                }
            }
        }

        /// <inheritdoc />
        protected override System.Windows.Window CreateShell()
        {
            // Made at start, before the shell's view model starts the timer connection, so that it refreshes the
            // licence on every connection.
            _ = Container.Resolve<ILicensingService>();
            return base.CreateShell();
        }

        /// <inheritdoc />
        protected override void InitializeShell(System.Windows.Window shell)
        {
            base.InitializeShell(shell);
            // CommandService is registered as a singleton, so this is the same instance that any
            // other code resolves to clear or change the message.
            Container.Resolve<CommandService>().ShowBlockingMessage.Execute(Common.Properties.Resources.Loading);

            // Subscribes for later theme switches. The call below sets the brushes for the
            // starting theme, because otherwise the two resources would be missing until the first
            // change event.
            ThemeManager.Current.ThemeChanged += OnThemeChanged;
            OnThemeChanged();
        }

        /// <inheritdoc />
        protected override void OnInitialized()
        {
            base.OnInitialized();

            Container.Resolve<IRegionManager>()
                .RequestNavigate("MainRegion", "MainView");
        }

        private void OnThemeChanged(object? sender = null, ThemeChangedEventArgs? e = null)
        {
            // If DetectTheme or BaseColorScheme returns null, the chain yields null and "== true"
            // is false, so the light brushes are used.
            if (ThemeManager.Current.DetectTheme(System.Windows.Application.Current)?.BaseColorScheme?.Contains(
                    "Dark", StringComparison.Ordinal) ==
                true)
            {
                System.Windows.Application.Current.Resources["PositiveExchangeBrush"] =
                    System.Windows.Media.Brushes.DarkGreen;
                System.Windows.Application.Current.Resources["NegativeExchangeBrush"] =
                    System.Windows.Media.Brushes.DarkRed;

                // Returning here stops the light-theme assignments below from overwriting the dark
                // brushes.
                return;
            }

            // Light themes get new SolidColorBrush objects on each call. Dark themes reuse the
            // shared Brushes instances.
            System.Windows.Application.Current.Resources["PositiveExchangeBrush"] =
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(184, 244, 184));
            System.Windows.Application.Current.Resources["NegativeExchangeBrush"] =
                new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(243, 151, 151));
        }

        /// <inheritdoc />
        protected override string UniqueApplicationId => "63F48BA5-8580-492A-BB1A-CDA38FACAFB3";

        /// <inheritdoc />
        protected override IModuleCatalog CreateModuleCatalog()
        {
            // Adds five modules. Each AddModule result is discarded because the same catalog
            // instance is returned.
            ConfigurationModuleCatalog moduleCatalog = new();

            _ = moduleCatalog.AddModule<MainModule.MainModule>();
            _ = moduleCatalog.AddModule<RaceDataModule.RaceDataModule>();
            _ = moduleCatalog.AddModule<SettingsModule.SettingsModule>();
            _ = moduleCatalog.AddModule<DiagnosticsModule.DiagnosticsModule>();
            _ = moduleCatalog.AddModule<MeetManagementModule.MeetManagementModule>();

            return moduleCatalog;
        }

        /// <inheritdoc />
        protected override void RegisterTypes(IConfiguration configuration, IContainerRegistry containerRegistry)
        {
            // RegisterSingleton and RegisterInstance give one shared object. Plain Register gives
            // a new Mm6ServiceClient, ClientLaneController or PopupService on each resolve.
            _ = containerRegistry
                .RegisterInstance<IClientSettings>(ClientSettings.Instance)
                .RegisterSingleton<CommandService>()
                .Register<Mm6ServiceClient>()
                .RegisterSingleton<BaseMeetMgmtAlphaService, MeetMgmtAlphaUdpService_Client>()
                .RegisterSingleton<ClientRaceController>()
                .Register<ClientLaneController>()
                .AddAutoMapper(new CourseMappingProfile())
                .AddHttpClientFactory(services =>
                {
                    // The hub timer client gets the client certificate and the server validation
                    // callback, and its third argument is false in demo mode. ClientCertificate is
                    // expression-bodied, so reading it here creates a new certificate object.
                    _ = services
                        .AddHttpClient()
                        .AddFirmwareUpdateServiceHttpClient("https://updates.timing.example/software/gen7")
                        .AddHubTimerClientHttpClient(ClientCertificate, ServerCertificateCustomValidationCallback,
                            !ClientSettings.Instance.IsDemo);
                })
                .RegisterSingleton<ILicensingService, LicensingService>()
                .Register<IPopupService, PopupService>()
                .Add10DukeService();
        }
    }
}
