using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Views;
using Prism.Ioc;
using Prism.Modularity;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule
{
    /// <summary>
    /// Does nothing at initialization. The diagnostic tabs are registered by DiagnosticsViewModel
    /// on its first navigation.
    /// </summary>
    public class DiagnosticsModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
