using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views;
using LanviTia.Gen7.Swimming.WpfCommon.Interfaces;
using Prism.Ioc;
using Prism.Modularity;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule
{
    /// <summary>
    /// Registers the race data screen with its toolbar and quick options, and the split time
    /// editor the lanes resolve. OnInitialized does nothing.
    /// </summary>
    public class RaceDataModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterForNavigation<RaceDataView, RaceDataViewModel>("RaceDataView");
            containerRegistry.RegisterForNavigation<RaceDataToolBar, RaceDataToolBarViewModel>("RaceDataToolBar");
            containerRegistry.RegisterForNavigation<RaceDataQuickOptionsView, RaceDataQuickOptionsViewModel>("RaceDataQuickOptionsView");
            containerRegistry.Register<IEditSplitTimeViewModel, EditSplitTimeViewModel>();
        }
    }
}
