using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using Prism.Ioc;
using Prism.Modularity;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule
{
    /// <summary>
    /// Prism module that registers the race screen with its toolbar and quick options; no
    /// initialization work.
    /// </summary>
    public class MainModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The navigation names registered here must match the Uri strings passed to
            // RequestNavigate elsewhere.
            containerRegistry.RegisterForNavigation<MainView, MainViewModel>("MainView");
            containerRegistry.RegisterForNavigation<MainToolBar, MainToolBarViewModel>("MainToolBar");
            containerRegistry.RegisterForNavigation<QuickOptionsView, QuickOptionsViewModel>("QuickOptionsView");
            // The lane menu's race distance dialog (ClientLaneController asks for it).
            containerRegistry.Register<IChangeLaneRaceDistanceViewModel, ChangeLaneRaceDistanceViewModel>();
        }
    }
}
