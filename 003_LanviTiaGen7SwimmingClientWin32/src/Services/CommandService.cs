/*
 * Creates one Prism CompositeCommand per application-wide action and exposes each through a
 * get-only property, so every reader of a property on the same service instance gets the same
 * command object. A CompositeCommand runs every child command registered with it and reports
 * CanExecute only when all of them can. Handlers are therefore attached by registering child
 * commands on these objects, never by replacing the properties.
 */
using Prism.Commands;
using LanviTia.Gen7.Swimming.WpfCommon.BaseClasses;

namespace LanviTia.Gen7.Swimming.ClientWin32.Services
{
    public class CommandService : CommandServiceBase
    {
        /// <summary>
        /// Every command must be built here because the properties have no setters. A command left
        /// out of this list would stay null for the service's lifetime, and any caller touching it
        /// would fail with a NullReferenceException.
        /// </summary>
        public CommandService()
        {
            MainViewColumnsChangedCommand = new CompositeCommand();
            ScoreboardPostByPlaceCommand = new CompositeCommand();
            ScoreboardPostByLaneCommand = new CompositeCommand();
            ScoreboardClearLanesCommand = new CompositeCommand();
            ScoreboardChangeStateCommand = new CompositeCommand();
            ReloadSessionSettingsAndEventsCommand = new CompositeCommand();
            RevertSettingsCommand = new CompositeCommand();
            ShowReportCommand = new CompositeCommand();
            ShowReportFromAutoCommand = new CompositeCommand();
            PrintCurrentRaceCommand = new CompositeCommand();
            PrintAllRacesCommand = new CompositeCommand();
            PrintEntireEventCommand = new CompositeCommand();
            NewSessionOrMeetCommand = new CompositeCommand();
            RequestLogFilesCommand = new CompositeCommand();
            NavigateToRaceDataCommand = new CompositeCommand();
            ResolveStartWithoutResetCommand = new CompositeCommand();
            RestoreUserDefaultsCommand = new CompositeCommand();
            RestoreFactoryDefaultsCommand = new CompositeCommand();
            SetCurrentSettingsAsDefaultsCommand = new CompositeCommand();
            ShowWhatsNewCommand = new CompositeCommand();
            ChangeFalseStartCommand = new CompositeCommand();
            SetEventHeatHomeGuestSwapStateCommand = new CompositeCommand();
            SetOnScreenLaneOrderCommand = new CompositeCommand();
            SetMainScreenExtrasCommand = new CompositeCommand();
            LoadScbFilesCommand = new CompositeCommand();
            ClearScoreboardNamesCommand = new CompositeCommand();
            ShowRaceLogCommand = new CompositeCommand();
            ExportToMeetMgmtFileCommand = new CompositeCommand();
        }

        /// <summary>
        /// Each property returns the instance made in the constructor. Executing it with a
        /// parameter passes that same parameter to every registered child.
        /// </summary>
        public CompositeCommand ChangeFalseStartCommand { get; }

        public CompositeCommand ClearScoreboardNamesCommand { get; }

        public CompositeCommand ExportToMeetMgmtFileCommand { get; }

        public CompositeCommand LoadScbFilesCommand { get; }

        public CompositeCommand MainViewColumnsChangedCommand { get; }

        public CompositeCommand NavigateToRaceDataCommand { get; }

        public CompositeCommand NewSessionOrMeetCommand { get; }

        public CompositeCommand PrintAllRacesCommand { get; }

        public CompositeCommand PrintCurrentRaceCommand { get; }

        public CompositeCommand PrintEntireEventCommand { get; }

        public CompositeCommand ReloadSessionSettingsAndEventsCommand { get; }

        public CompositeCommand RequestLogFilesCommand { get; }
        public CompositeCommand ResolveStartWithoutResetCommand { get; }
        public CompositeCommand RestoreFactoryDefaultsCommand { get; }

        public CompositeCommand RestoreUserDefaultsCommand { get; }

        public CompositeCommand RevertSettingsCommand { get; }

        public CompositeCommand ScoreboardChangeStateCommand { get; }

        public CompositeCommand ScoreboardClearLanesCommand { get; }

        public CompositeCommand ScoreboardPostByLaneCommand { get; }

        public CompositeCommand ScoreboardPostByPlaceCommand { get; }

        public CompositeCommand SetCurrentSettingsAsDefaultsCommand { get; }

        public CompositeCommand SetEventHeatHomeGuestSwapStateCommand { get; }

        public CompositeCommand SetOnScreenLaneOrderCommand { get; }

        public CompositeCommand SetMainScreenExtrasCommand { get; }

        public CompositeCommand ShowRaceLogCommand { get; }

        public CompositeCommand ShowReportCommand { get; }

        /// <summary>
        /// This is a separate composite from ShowReportCommand, so children registered on one are
        /// not run when the other executes.
        /// </summary>
        public CompositeCommand ShowReportFromAutoCommand { get; }

        public CompositeCommand ShowWhatsNewCommand { get; }
    }
}
