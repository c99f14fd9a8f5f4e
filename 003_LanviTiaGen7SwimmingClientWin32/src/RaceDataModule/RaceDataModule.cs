using Prism.Ioc;
using Prism.Modularity;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule
{
    /// <summary>
    /// Registers no types. OnInitialized does nothing.
    /// </summary>
    public class RaceDataModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            
        }
    }
}
