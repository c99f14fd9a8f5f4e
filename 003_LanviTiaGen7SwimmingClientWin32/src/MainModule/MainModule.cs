using Prism.Ioc;
using Prism.Modularity;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule
{
    /// <summary>
    /// Prism module with nothing to register and no initialization work.
    /// </summary>
    public class MainModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
