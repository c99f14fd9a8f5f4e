/*
 * Sets up the settings area as a Prism module. Prism calls RegisterTypes first, which registers
 * each settings view and its view model under a navigation name. OnInitialized then runs once
 * registration is finished. It attaches six pages to the region named SettingsTabRegion, so Prism
 * creates and adds them whenever that region appears.
 */
using Prism.Ioc;
using Prism.Regions;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule;

public class SettingsModule : Prism.Modularity.IModule
{
    public void OnInitialized(Prism.Ioc.IContainerProvider containerProvider)
    {
        // The region manager is resolved here, not in RegisterTypes, because the container can
        // only resolve once registration is complete.
        var regionManager = containerProvider.Resolve<IRegionManager>();

        // Views are added in registration order, so reordering these lines reorders the pages in
        // the region.
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(GeneralSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(TimingSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(PrintingSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(SessionSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(ScoreboardSettingsView));
        regionManager.RegisterViewWithRegion("SettingsTabRegion", typeof(FirmwareUpdateView));
    }

    /// <summary>
    /// The settings screen, its toolbar and its pages, under the names RequestNavigate uses.
    /// </summary>
    public void RegisterTypes(IContainerRegistry containerRegistry)
    {
        // The string names are matched only at run time, so a mismatch with a RequestNavigate call
        // fails when navigating rather than when compiling.
        containerRegistry.RegisterForNavigation<SettingsView, SettingsViewModel>("SettingsView");
        containerRegistry.RegisterForNavigation<SettingsToolBar, SettingsToolBarViewModel>("SettingsToolBar");
        containerRegistry.RegisterForNavigation<GeneralSettingsView, GeneralSettingsViewModel>("GeneralSettingsView");
        containerRegistry.RegisterForNavigation<TimingSettingsView, TimingSettingsViewModel>("TimingSettingsView");
        containerRegistry.RegisterForNavigation<PrintingSettingsView, PrintingSettingsViewModel>("PrintingSettingsView");
        containerRegistry.RegisterForNavigation<SessionSettingsView, SessionSettingsViewModel>("SessionSettingsView");
        containerRegistry.RegisterForNavigation<ScoreboardSettingsView, ScoreboardSettingsViewModel>("ScoreboardSettingsView");
        containerRegistry.RegisterForNavigation<FirmwareUpdateView, FirmwareUpdateViewModel>("FirmwareUpdateView");
    }
}
