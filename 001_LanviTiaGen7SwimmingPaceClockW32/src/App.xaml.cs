using LanviTia.Gen7.Swimming.PaceClockW32.Controllers;
using LanviTia.Gen7.Swimming.PaceClockW32.Views;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using LanviTia.Gen7.Swimming.WpfCommon.Models;

using Microsoft.Extensions.Configuration;

using Prism.Ioc;

namespace LanviTia.Gen7.Swimming.PaceClockW32
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : AppBase<CustomSplashScreen, ShellWindow>
    {
        /// <inheritdoc />
        protected override string UniqueApplicationId => "0B7C52E4-3F0A-4D8E-9C61-2A5E7F4B9D13";

        /// <summary>
        /// Connects to the timer at the address in the client settings, then shows the workout the timer has
        /// current (0: none yet). Until a workout is shown, the timer's status pushes are ignored.
        /// </summary>
        protected override async void OnInitialized()
        {
            base.OnInitialized();
            if (Container.Resolve<ITimerClientManager>() is TimerClientManager manager && await manager.ConnectAsync())
            {
                var controller = Container.Resolve<ClientPaceClockController>();
                var workoutId = await controller.GetCurrentWorkout();
                if (workoutId != 0)
                {
                    await controller.SetCurrentWorkout(workoutId, false);
                }
            }
        }

        /// <inheritdoc />
        protected override void RegisterTypes(IConfiguration configuration, IContainerRegistry containerRegistry)
        {
            // AppBase registers the dialog service (IDialogService). The pace clock timer client is resolved
            // through the manager on each resolve, so it is always the manager's current connection.
            _ = containerRegistry
                .RegisterInstance<IClientSettings>(ClientSettings.Instance)
                .RegisterSingleton<ITimerClientManager, TimerClientManager>()
                .Register<IPaceClockTimerClient>(c => c.Resolve<ITimerClientManager>().GetCurrentConnection<IPaceClockTimerClient>())
                .RegisterSingleton<ClientPaceClockController>();
        }
    }
}
