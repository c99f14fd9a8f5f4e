/*
 * Backs a quick-options panel for a saved race. Its commands forward to shared CommandService
 * commands, and most of them also close the panel by running ShowQuickOptionsCommand with false.
 * While the panel is navigated to, it follows the selected saved race and settings changes through
 * the event aggregator on the UI thread. The selected race sets the false-start button text and
 * enables the false-start and export commands, and the export setting decides whether the export
 * button is shown and enabled.
 */
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.PubSubEvents;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Prism.Commands;
using Prism.Events;
using Prism.Regions;
namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels
{
    public class RaceDataQuickOptionsViewModel : Common.BaseClasses.ModelBase, INavigationAware
    {
        private readonly IEventAggregator _eventAggregator;

        private DelegateCommand? _changeFalseStartCommand;
        private DelegateCommand? _exportToMeetMgmtCommand;
        private string? _falseStartButtonText;
        private DelegateCommand? _scoreboardPostByLaneCommand;
        private DelegateCommand? _scoreboardPostByPlaceCommand;
        /// <summary>
        /// Null until a SelectedSavedRaceChangedEvent arrives, so the commands that need a race
        /// stay disabled until then.
        /// </summary>
        private SwimHeat? _selectedRace;
        /// <summary>
        /// Both tokens are kept so that OnNavigatedFrom can unsubscribe what OnNavigatedTo
        /// subscribed.
        /// </summary>
        private SubscriptionToken? _settingsChangeSubToken;
        private bool _showMeetMgmtExportButton;
        private DelegateCommand? _showRaceLogCommand;
        private SubscriptionToken? _subscriptionToken;

        public RaceDataQuickOptionsViewModel(CommandService commandService, IEventAggregator eventAggregator)
        {
            CommandService = commandService;
            _eventAggregator = eventAggregator;

            // Starting text, used before any race is selected.
            FalseStartButtonText = Resources.RemoveFalseStart;
            ShowMeetMgmtExportButton = ClientSettings.Instance.EnableMeetMgmtExport;
        }

        /// <summary>
        /// Created on first access. Its can-execute check is only asked again when
        /// RaiseCanExecuteChanged is called in the handlers below.
        /// </summary>
        public DelegateCommand ChangeFalseStartCommand => _changeFalseStartCommand ?? (_changeFalseStartCommand = new DelegateCommand(ChangeFalseStart, CanChangeFalseStart));
        public CommandService CommandService { get; }
        public DelegateCommand ExportToMeetMgmtCommand => _exportToMeetMgmtCommand ?? (_exportToMeetMgmtCommand = new DelegateCommand(ExportToMeetMgmt, CanExportToMeetMgmt));
        public string? FalseStartButtonText
        {
            get => _falseStartButtonText;
            set => SetProperty(ref _falseStartButtonText, value);
        }
        public DelegateCommand ScoreboardPostByLaneCommand => _scoreboardPostByLaneCommand ?? (_scoreboardPostByLaneCommand = new DelegateCommand(ScoreboardPostByLane));
        public DelegateCommand ScoreboardPostByPlaceCommand => _scoreboardPostByPlaceCommand ?? (_scoreboardPostByPlaceCommand = new DelegateCommand(ScoreboardPostByPlace));
        public bool ShowMeetMgmtExportButton
        {
            get => _showMeetMgmtExportButton;
            set => SetProperty(ref _showMeetMgmtExportButton, value);
        }
        public DelegateCommand ShowRaceLogCommand => _showRaceLogCommand ?? (_showRaceLogCommand = new DelegateCommand(ShowRaceLog));

        /// <summary>
        /// Returning true makes navigation always reuse this instance.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
            _eventAggregator.GetEvent<SelectedSavedRaceChangedEvent>().Unsubscribe(_subscriptionToken);
            _eventAggregator.GetEvent<SettingsChangedEvent>().Unsubscribe(_settingsChangeSubToken);
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // The UI-thread option lets the handlers set bound properties and raise command
            // changes directly.
            _subscriptionToken = _eventAggregator.GetEvent<SelectedSavedRaceChangedEvent>().Subscribe(SelectedSavedRaceChanged, ThreadOption.UIThread);
            _settingsChangeSubToken= _eventAggregator.GetEvent<SettingsChangedEvent>().Subscribe(SettingsChanged, ThreadOption.UIThread);
        }

        private bool CanChangeFalseStart()
        {
            return _selectedRace != null;
        }

        private bool CanExportToMeetMgmt()
        {
            // The setting is read each time the check runs, so a change to it only takes effect
            // after RaiseCanExecuteChanged.
            return (ClientSettings.Instance.EnableMeetMgmtExport && _selectedRace != null);
        }

        /// <summary>
        /// Closes the panel first, then passes on the selected race's id; it is only enabled when a
        /// race is selected.
        /// </summary>
        private void ChangeFalseStart()
        {
            CommandService.ShowQuickOptionsCommand.Execute(false);
            CommandService.ChangeFalseStartCommand.Execute(_selectedRace.Id);
        }

        private void ExportToMeetMgmt()
        {
            CommandService.ExportToMeetMgmtFileCommand.Execute(null);
        }

        private void ScoreboardPostByLane()
        {
            // Posts first and then closes the panel, the reverse of the order ChangeFalseStart
            // uses.
            CommandService.ScoreboardPostByLaneCommand.Execute(0);
            CommandService.ShowQuickOptionsCommand.Execute(false);
        }

        private void ScoreboardPostByPlace()
        {
            CommandService.ScoreboardPostByPlaceCommand.Execute(0);
            CommandService.ShowQuickOptionsCommand.Execute(false);
        }

        private void SelectedSavedRaceChanged(SwimHeat heat)
        {
            _selectedRace = heat;
            // Only a race whose FalseStart is explicitly false gets the mark text. A null race or
            // FalseStart set to true both get the remove text.
            if (_selectedRace?.FalseStart == false)
            {
                FalseStartButtonText = Resources.MarkAsFalseStart;
            }
            else
            {
                FalseStartButtonText = Resources.RemoveFalseStart;
            }

            // Both commands depend on _selectedRace, so both must re-query their can-execute
            // state.
            ChangeFalseStartCommand.RaiseCanExecuteChanged();
            ExportToMeetMgmtCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// The string payload is ignored; the setting is read again from ClientSettings.
        /// </summary>
        private void SettingsChanged(string obj)
        {
            ShowMeetMgmtExportButton = ClientSettings.Instance.EnableMeetMgmtExport;
            ExportToMeetMgmtCommand.RaiseCanExecuteChanged();
        }

        private void ShowRaceLog()
        {
            CommandService.ShowQuickOptionsCommand.Execute(false);
            CommandService.ShowRaceLogCommand.Execute(0);
        }
    }
}
