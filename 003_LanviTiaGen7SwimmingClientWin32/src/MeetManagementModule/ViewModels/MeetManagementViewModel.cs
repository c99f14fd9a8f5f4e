/*
 * Connects the main meet management view to its surrounding regions and to the shared print
 * command. Each navigation to this view fills the toolbar and quick options regions and registers
 * a print handler with CommandService. Navigating away unregisters the handler, so a print request
 * reaches this screen only while it is shown. The printing itself is delegated to
 * RaceDataViewModel's static routine, which receives the race controller and the report command.
 */
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.WpfCommon.Controllers;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using LanviTia.WpfHelpers;
using LanviTia.WpfHelpers.BaseClasses;
using LanviTia.WpfHelpers.Data;
using MahApps.Metro.Controls;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using System;
using System.Windows;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels
{
    /// <summary>
    /// View model for the meet management screen; arriving here also fills the toolbar and quick
    /// options regions. While shown it prints the race just finished (Print current race).
    /// </summary>
    public class MeetManagementViewModel : ModelBase, INavigationAware
    {
        #region Constructors

        public MeetManagementViewModel(IRegionManager regionManager,
            IEventAggregator eventAggregator,
            CommandService commandService,
            ClientRaceController clientRaceController)
        {
            _regionManager = regionManager;
            _eventAggregator = eventAggregator;
            _commandService = commandService;
            // The handler is built once, so register and unregister pass the same instance;
            // unregistering only removes the exact instance that was registered. The bool?
            // argument is ignored.
            _printCurrentRaceCommand = new DelegateCommand<bool?>(_ =>
                RaceDataViewModel.PrintFinishedRaceAsync(clientRaceController, commandService.ShowReportCommand));
        }
        #endregion Constructors
       
        #region INavigationAware Methods

        /// <inheritdoc />
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            // Returning true makes Prism reuse this instance, so OnNavigatedTo and OnNavigatedFrom
            // run on the same object on every visit.
            return true;
        }

        /// <inheritdoc />
        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            // Without this removal, print requests would still reach this screen after the user
            // has left it.
            _commandService.PrintCurrentRaceCommand.UnregisterCommand(_printCurrentRaceCommand);
        }

        /// <inheritdoc />
        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            _regionManager.RequestNavigate
                ("ToolBarRegion", new Uri("MeetManagementToolBar", UriKind.Relative), navigationContext.Parameters);
            _regionManager.RequestNavigate("QuickOptionsRegion", new Uri("MeetManagementQuickOptionsView", UriKind.Relative));
            // Registration happens on each arrival and is matched by the removal in
            // OnNavigatedFrom, keeping one registration per visit.
            _commandService.PrintCurrentRaceCommand.RegisterCommand(_printCurrentRaceCommand);
        }

        #endregion INavigationAware Methods

        #region Member Variables

        private readonly CommandService _commandService;
        private readonly IEventAggregator _eventAggregator;
        private readonly IRegionManager _regionManager;
        private readonly DelegateCommand<bool?> _printCurrentRaceCommand;

        #endregion Member Variables
    }
}
