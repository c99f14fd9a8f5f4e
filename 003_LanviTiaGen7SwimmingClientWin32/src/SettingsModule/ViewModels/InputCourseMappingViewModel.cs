/*
 * Holds the selections for an input/output course mapping dialog, which lists the available pools,
 * segments, protocols and timing ends, along with the chosen value for each one. Apart from the
 * title and a one-entry protocol list, every value is stored exactly as a caller or binding sets
 * it. Each setter goes through SetProperty. The only logic in the class is a PropertyChanged
 * listener, which keeps ShowScoreboardMappings equal to ShowPoolMapping OR ShowProtocols, so the
 * scoreboard section shows whenever either of its two subsections does.
 */
using Prism.Commands;
using Prism.Events;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using LanviTia.Gen7.Swimming.ClientWin32.Services;
using LanviTia.Gen7.Swimming.Common;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.OtherModels;
using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Models;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using DelegateCommand = Prism.Commands.DelegateCommand;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels
{
    public class InputCourseMappingViewModel : WpfHelpers.BaseClasses.ConfirmationViewModelBase
    {
        #region member_variables

        /// <summary>
        /// Pool lists offered for the wired and the wireless selections; they stay null until a
        /// caller assigns them.
        /// </summary>
        private List<CourseStatus> _availablePools;
        private List<CourseStatus> _availablePoolsForWireless;
        /// <summary>
        /// Protocol choices offered for the scoreboard outputs; the constructor seeds this list.
        /// </summary>
        private List<ScoreboardOutputProtocol> _availableProtocols;
        private List<Gen7SerialSegment> _availableSegments;
        private TimingEventEnd _farEndCableHarnessEnd;
        /// <summary>
        /// Selection flag that is only stored and raised here; nothing in this class branches on
        /// it.
        /// </summary>
        private bool _isSerial;
        private TimingEventEnd _nearEndCableHarnessEnd;
        private CourseStatus _selectedBlackDiamondPool;
        private ScoreboardOutputProtocol _selectedBlackDiamondProtocol;
        private CourseStatus _selectedBlueSquarePool;
        private ScoreboardOutputProtocol _selectedBlueSquareProtocol;
        private CourseStatus _selectedFarEndCableHarnessPool;
        private CourseStatus _selectedNearEndCableHarnessPool;
        private CourseStatus _selectedTimerStartInputPool;
        private Gen7SerialSegment _selectedTimerStartInputSegment;
        private CourseStatus _selectedWirelessPrimaryPool;
        /// <summary>
        /// The two subsection flags ShowPoolMapping and ShowProtocols, plus ShowScoreboardMappings,
        /// which is derived from them in OnPropertyChanged.
        /// </summary>
        private bool _showPoolMapping;
        private bool _showProtocols;
        private bool _showScoreboardMappings;
        private TimingEventEnd _timerStartInputEnd;

        #endregion member_variables

        #region constructors

        public InputCourseMappingViewModel()
        {
            Title = Common.Properties.Resources.InputOutputCourseMappings;
            // Only BlueSquare is offered, so both protocol selections can be bound to a one-item
            // list; nothing here stops a caller from replacing it.
            AvailableProtocols =
            [
                ScoreboardOutputProtocol.BlueSquare
            ];

            // The handler is attached after the fields above are initialised, so those initial
            // assignments do not pass through it.
            PropertyChanged += OnPropertyChanged;
        }

        #endregion constructors

        #region properties

        public List<CourseStatus> AvailablePools
        {
            get => _availablePools;
            set => SetProperty(ref _availablePools, value);
        }

        public List<CourseStatus> AvailablePoolsForWireless
        {
            get => _availablePoolsForWireless;
            set => SetProperty(ref _availablePoolsForWireless, value);
        }

        public List<ScoreboardOutputProtocol> AvailableProtocols
        {
            get => _availableProtocols;
            set => SetProperty(ref _availableProtocols, value);
        }

        public List<Gen7SerialSegment> AvailableSegments
        {
            get => _availableSegments;
            set => SetProperty(ref _availableSegments, value);
        }

        public TimingEventEnd FarEndCableHarnessEnd
        {
            get => _farEndCableHarnessEnd;
            set => SetProperty(ref _farEndCableHarnessEnd, value);
        }

        public bool IsSerial
        {
            get => _isSerial;
            set => SetProperty(ref _isSerial, value);
        }

        public TimingEventEnd NearEndCableHarnessEnd
        {
            get => _nearEndCableHarnessEnd;
            set => SetProperty(ref _nearEndCableHarnessEnd, value);
        }

        public CourseStatus SelectedBlackDiamondPool
        {
            get => _selectedBlackDiamondPool;
            set => SetProperty(ref _selectedBlackDiamondPool, value);
        }

        public ScoreboardOutputProtocol SelectedBlackDiamondProtocol
        {
            get => _selectedBlackDiamondProtocol;
            set => SetProperty(ref _selectedBlackDiamondProtocol, value);
        }

        public CourseStatus SelectedBlueSquarePool
        {
            get => _selectedBlueSquarePool;
            set => SetProperty(ref _selectedBlueSquarePool, value);
        }

        public ScoreboardOutputProtocol SelectedBlueSquareProtocol
        {
            get => _selectedBlueSquareProtocol;
            set => SetProperty(ref _selectedBlueSquareProtocol, value);
        }

        public CourseStatus SelectedFarEndCableHarnessPool
        {
            get => _selectedFarEndCableHarnessPool;
            set => SetProperty(ref _selectedFarEndCableHarnessPool, value);
        }

        public CourseStatus SelectedNearEndCableHarnessPool
        {
            get => _selectedNearEndCableHarnessPool;
            set => SetProperty(ref _selectedNearEndCableHarnessPool, value);
        }

        public CourseStatus SelectedTimerStartInputPool
        {
            get => _selectedTimerStartInputPool;
            set => SetProperty(ref _selectedTimerStartInputPool, value);
        }

        public Gen7SerialSegment SelectedTimerStartInputSegment
        {
            get => _selectedTimerStartInputSegment;
            set => SetProperty(ref _selectedTimerStartInputSegment, value);
        }

        public CourseStatus SelectedWirelessPrimaryPool
        {
            get => _selectedWirelessPrimaryPool;
            set => SetProperty(ref _selectedWirelessPrimaryPool, value);
        }

        public bool ShowPoolMapping
        {
            get => _showPoolMapping;
            set => SetProperty(ref _showPoolMapping, value);
        }

        public bool ShowProtocols
        {
            get => _showProtocols;
            set => SetProperty(ref _showProtocols, value);
        }

        /// <summary>
        /// Derived value: it is recomputed whenever ShowPoolMapping or ShowProtocols changes, so
        /// setting it directly lasts only until the next change to either of those.
        /// </summary>
        public bool ShowScoreboardMappings
        {
            get => _showScoreboardMappings;
            set => SetProperty(ref _showScoreboardMappings, value);
        }

        public TimingEventEnd TimerStartInputEnd
        {
            get => _timerStartInputEnd;
            set => SetProperty(ref _timerStartInputEnd, value);
        }

        #endregion properties

        #region private_methods

        /// <summary>
        /// Recomputes ShowScoreboardMappings from the two subsection flags. For example, with
        /// ShowPoolMapping false, setting ShowProtocols to true gives true; setting ShowProtocols
        /// back to false gives false. This relies on the setters raising PropertyChanged. The
        /// assignment raises another event named ShowScoreboardMappings, which fails the name test,
        /// so the handler does not recurse.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ShowPoolMapping) || e.PropertyName == nameof(ShowProtocols))
                ShowScoreboardMappings = ShowPoolMapping || ShowProtocols;
        }
        #endregion methods
    }
}
