using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Views;
using LanviTia.Gen7.Swimming.Common.ViewModels;
using Prism.Ioc;
using Prism.Modularity;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule
{
    /// <summary>
    /// Registers the diagnostics screen, its toolbar and its tabs for navigation, and does nothing at
    /// initialization. The diagnostic tabs are added to their region by DiagnosticsViewModel on its
    /// first navigation.
    /// </summary>
    public class DiagnosticsModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<DiagnosticsView, DiagnosticsViewModel>("DiagnosticsView");
            containerRegistry.RegisterForNavigation<DiagnosticsToolBar, DiagnosticsToolBarViewModel>("DiagnosticsToolBar");
            containerRegistry.RegisterForNavigation<InputStatusView, InputStatusViewModel>("InputStatusView");
            containerRegistry.RegisterForNavigation<NodeInfoView, NodeInfoViewModel>("NodeInfoView");
        }
    }
}
