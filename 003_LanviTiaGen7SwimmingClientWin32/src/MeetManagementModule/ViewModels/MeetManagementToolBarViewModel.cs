/*
 * Supplies the commands behind the meet management toolbar. Diagnostics, main and settings
 * navigate the main region directly, each passing a "from" parameter that names this screen. Race
 * data, print and quick options instead execute shared CommandService commands, so whichever views
 * have registered with those commands do the work. MeetManagementViewModel navigates this toolbar
 * into the toolbar region, forwarding its own navigation parameters. Each command is created on
 * first access and then cached.
 */
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.WpfHelpers;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data;
using Microsoft.Extensions.DependencyInjection;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.Linq;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels
{
    public class MeetManagementToolBarViewModel : ModelBase, INavigationAware
    {
        #region Constructors

        public MeetManagementToolBarViewModel(IRegionManager regionManager,
            IEventAggregator eventAggregator,
            CommandService commandService)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _commandService = commandService;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// The ?? assignment creates the command on the first get and returns the same instance
        /// afterwards, so bindings and later reads share one object.
        /// </summary>
        public DelegateCommand GoToDiagnosticsCommand =>
            _goToDiagnosticsCommand ?? (_goToDiagnosticsCommand = new DelegateCommand(GoToDiagnostics));

        public DelegateCommand GoToMainCommand =>
            _goToMainCommand ?? (_goToMainCommand = new DelegateCommand(GoToMain));

        public DelegateCommand GoToRaceDataCommand =>
            _goToRaceDataCommand ?? (_goToRaceDataCommand = new DelegateCommand(GoToRaceData));

        public DelegateCommand GoToSettingsCommand =>
            _goToSettingsCommand ?? (_goToSettingsCommand = new DelegateCommand(GoToSettings));

        public DelegateCommand PrintCommand =>
            _printCommand ?? (_printCommand = new DelegateCommand(PrintCurrentRace));

        public DelegateCommand ShowQuickOptionsCommand =>
            _showQuickOptionsCommand ?? (_showQuickOptionsCommand = new DelegateCommand(ShowQuickOptions));

        #endregion Properties

        #region Member Variables

        private readonly CommandService _commandService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private DelegateCommand _goToDiagnosticsCommand;
        private DelegateCommand _goToMainCommand;
        private DelegateCommand _goToRaceDataCommand;
        private DelegateCommand _goToSettingsCommand;
        private DelegateCommand _printCommand;
        private DelegateCommand _showQuickOptionsCommand;

        #endregion Member Variables

        #region Command Functions

        private void GoToDiagnostics()
        {
            // prepare parameters
            var parameters = new NavigationParameters { { "from", "MeetManagementView" }, { "canGoBack", true } };
            _regionManager.RequestNavigate("MainRegion", new Uri("DiagnosticsView", UriKind.Relative), parameters);
        }

        private void GoToMain()
        {
            // prepare parameters
            var parameters = new NavigationParameters { { "from", "MeetManagementView" } };
            // Main gets only the "from" entry, with no "canGoBack" flag.
            _regionManager.RequestNavigate("MainRegion", new Uri("MainView", UriKind.Relative), parameters);
        }

        private void GoToRaceData()
        {
            // As the main toolbar does: race data opens on the current meet and session.
            _commandService.NavigateToRaceDataCommand.Execute(null);
        }

        private void GoToSettings()
        {
            var parameters = new NavigationParameters { { "from", "MeetManagementView" }, { "canGoBack", true } };
            _regionManager.RequestNavigate("MainRegion", new Uri("SettingsView", UriKind.Relative), parameters);
        }

        private void PrintCurrentRace()
        {
            // The argument true reaches every command registered with the shared print command.
            // MeetManagementViewModel registers its print handler only while it is the shown view.
            _commandService.PrintCurrentRaceCommand.Execute(true);
        }

        private void ShowQuickOptions()
        {
            // This runs the shared quick options command rather than navigating here, leaving the
            // handling to whatever has registered with it.
            _commandService.ShowQuickOptionsCommand.Execute(true);
        }

        #endregion Command Functions

        #region INavigationAware Methods

        /// <inheritdoc />
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this existing instance whenever the toolbar is
            // navigated to again, rather than creating a new one.
            return true;
        }

        /// <inheritdoc />
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        /// <inheritdoc />
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
        }

        #endregion INavigationAware Methods
    }
}
