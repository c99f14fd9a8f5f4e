using Prism.Ioc;
using Prism.Regions;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule;

public class SettingsModule : Prism.Modularity.IModule
{
    /// <summary>
    /// Runs after module registration, once the container can resolve the region manager.
    /// </summary>
    public void OnInitialized(Prism.Ioc.IContainerProvider containerProvider)
    {
        var regionManager = containerProvider.Resolve<IRegionManager>();

        // Prism adds these views in registration order, so this sequence sets the tab order; the
        // region name must match the one declared on the settings host exactly, or no tabs appear.
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(GeneralSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(TimingSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(PrintingSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(SessionSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(ScoreboardSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(FirmwareUpdateView));
    }
}
