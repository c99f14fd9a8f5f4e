/*
 * Registers the meet management screens with Prism. RegisterTypes maps the main view, the toolbar
 * and the quick options view to their view models under navigation names. OnInitialized then
 * places the events-and-heats and teams-and-athletes views into a shared tab region.
 */
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views;
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;
using Microsoft.Extensions.Logging;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule
{
    public class MeetManagementModule : IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            IRegionManager regionManager = containerProvider.Resolve<IRegionManager>();
            // Both views share one region, so their ViewSortHint values ("AAA" and "BBB") set the
            // tab order, which puts teams and athletes first.
            regionManager.RegisterViewWithRegion("MeetManagementTabRegion", typeof(EventsAndHeatsView));
            regionManager.RegisterViewWithRegion("MeetManagementTabRegion", typeof(TeamsAndAthletesView));
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // These names must match the relative Uris given to RequestNavigate, such as
            // "MeetManagementToolBar" and "MeetManagementQuickOptionsView" in
            // MeetManagementViewModel.
            containerRegistry.RegisterForNavigation<MeetManagementView, MeetManagementViewModel>("MeetManagementView");
            containerRegistry.RegisterForNavigation<MeetManagementToolBar, MeetManagementToolBarViewModel>("MeetManagementToolBar");
            containerRegistry.RegisterForNavigation<MeetManagementQuickOptionsView, MeetManagementQuickOptionsViewModel>("MeetManagementQuickOptionsView");
        }
    }
}
