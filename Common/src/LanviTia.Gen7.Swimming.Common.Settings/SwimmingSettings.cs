using System.Collections.ObjectModel;
using LanviTia.CommonData.BaseClasses;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.Services.ClientOptions;

namespace LanviTia.Gen7.Swimming.Common.Settings
{
    /// <summary>
    /// The timer's settings: the system-wide ones (governing body, beeper, wireless, scoreboard
    /// outputs and input/output course mappings, meet-management mode) and the defaults that new
    /// sessions take (the Default*/session-like properties). Kept by the timer as JSON and sent
    /// to and from the clients.
    /// </summary>
    public class SwimmingSettings : ModelBase
    {
        /// <summary>The number of courses (pools) a timer can serve; sessions keep a lane set-up per course.</summary>
        public const int MaxCourses = 4;

        // System-wide settings
        private bool _allowPerLaneDistanceSetting;
        private bool _archLightOnDuringRaces;
        private byte _beeperVolume = 128;
        private ScoreboardOutputProtocol _blackDiamondOutputProtocol;
        private int? _blackDiamondPrimaryPool;
        private ScoreboardOutputProtocol _blueSquareOutputProtocol;
        private int? _blueSquarePrimaryPool;
        private bool _enableWireless;
        private TimingEventEnd _farEndCableHarnessEnd = TimingEventEnd.FarEnd;
        private int? _farEndCableHarnessPool;
        private GoverningBody _governingBody;
        private MMAlphaUdpServiceMode _mmAlphaUdpServiceMode;
        private TimingEventEnd _nearEndCableHarnessEnd = TimingEventEnd.NearEnd;
        private int? _nearEndCableHarnessPool;
        private TimingEventEnd _timerStartInputEnd = TimingEventEnd.NearEnd;
        private int? _timerStartInputPool;
        private int? _timerStartInputSpeedLightSegment;
        private int _wirelessChannel = 11;
        private int _wirelessPan;
        private int? _wirelessPrimaryPool;

        // Defaults for new sessions
        private bool _automaticallyAdjustLaneMalfunction;
        private TimeSpan _backupButtonAdjustment;
        private TimeSpan _backupComparisonInterval;
        private bool _blankRunningTime;
        private bool _clearLanesOnNextRace;
        private LaneMapping _defaultFarEndCableHarnessLaneMapping;
        private LaneMapping _defaultFarEndLaneMapping;
        private int _defaultFarEndMaxRaceDistance;
        private RaceOptions _defaultFarEndOptions;
        private bool _defaultFarEndRelay;
        private FirstLane _defaultFirstLane = FirstLane.Zero;
        private LaneMapping _defaultLaneMapping;
        private int _defaultLanesInPool = 8;
        private LaneMapping _defaultNearEndCableHarnessLaneMapping;
        private int _defaultPoolLength = 25;
        private PoolUnit _defaultPoolUnit = PoolUnit.Yards;
        private bool _defaultScoreboardPhasingEnabled;
        private TimeSpan _defaultScoreboardPhasingTime;
        private bool _defaultScoreboardSingleLineIncludePlaceOrder;
        private string _defaultScoreboardSingleLineModuleListString;
        private int _defaultScoreboardSingleLineStepCount;
        private TimeSpan _defaultScoreboardSingleLineStepTime;
        private bool _defaultSkipBlanksWhilePhasing;
        private bool _disableStartReactionForBackstroke;
        private bool _emulateTenLaneNumber;
        private TimingEventEnd _evenLengthRaceStartEnd = TimingEventEnd.NearEnd;
        private SessionEventSkipMode _eventSkipMode;
        private string _farEndAdvancedLaneMappingString;
        private TimeSpan _farEndPadDelay;
        private FinishType _farEndPrimaryFinish;
        private RelayJudgingDevice _farEndRelayJudgingDevice;
        private bool _keepTimesOnBoardForOffLanesAfterReset;
        private LengthsCountDirection _lengthsCountDirection;
        private bool _missedTouchWarning;
        private ModuleOrder _moduleOrder;
        private int _modulesUsed;
        private NameCasing _nameCasing;
        private NameFormat _nameFormat;
        private string _nearEndAdvancedLaneMappingString;
        private TimeSpan _nearEndPadDelay;
        private FinishType _nearEndPrimaryFinish;
        private RelayJudgingDevice _nearEndRelayJudgingDevice;
        private TimingEventEnd _oddLengthRaceStartEnd = TimingEventEnd.FarEnd;
        private bool _onlyUseBackstrokeStartReactionForBackstrokeEvents;
        private TimeSpan _padDelayAtStart;
        private bool _postIntermediatePlaces;
        private bool _promoteInputsFarEnd;
        private bool _promoteInputsNearEnd;
        private bool _recordBackupSplits;
        private bool _recordFlag;
        private TimeSpan _relayJudgingInterval;
        private string _scoreboardDisplayForDq;
        private string _scoreboardDisplayForMissedFinish;
        private byte _scoreboardIntensity;
        private ScoreboardSplits _scoreboardSplits;
        private bool _showSecondsOnTimeOfDay;
        private bool _showStartReactionTimes;
        private TimeSpan _splitDisplayTime1;
        private TimeSpan _splitDisplayTime2;
        private TimingResolution _timingResolution;
        private bool _use24HourClock;
        private bool _useChampionshipSeedingForMmData;

        public GoverningBody GoverningBody { get => _governingBody; set => SetProperty(ref _governingBody, value); }

        public byte BeeperVolume { get => _beeperVolume; set => SetProperty(ref _beeperVolume, value); }

        public bool ArchLightOnDuringRaces { get => _archLightOnDuringRaces; set => SetProperty(ref _archLightOnDuringRaces, value); }

        public bool AllowPerLaneDistanceSetting { get => _allowPerLaneDistanceSetting; set => SetProperty(ref _allowPerLaneDistanceSetting, value); }

        public MMAlphaUdpServiceMode MMAlphaUdpServiceMode { get => _mmAlphaUdpServiceMode; set => SetProperty(ref _mmAlphaUdpServiceMode, value); }

        public bool EnableWireless { get => _enableWireless; set => SetProperty(ref _enableWireless, value); }

        public int WirelessChannel { get => _wirelessChannel; set => SetProperty(ref _wirelessChannel, value); }

        public int WirelessPan { get => _wirelessPan; set => SetProperty(ref _wirelessPan, value); }

        /// <summary>The course whose results the wireless scoreboards show (null: none).</summary>
        public int? WirelessPrimaryPool { get => _wirelessPrimaryPool; set => SetProperty(ref _wirelessPrimaryPool, value); }

        /// <summary>The course whose results the blue-square scoreboard output sends (null: none).</summary>
        public int? BlueSquarePrimaryPool { get => _blueSquarePrimaryPool; set => SetProperty(ref _blueSquarePrimaryPool, value); }

        public ScoreboardOutputProtocol BlueSquareOutputProtocol { get => _blueSquareOutputProtocol; set => SetProperty(ref _blueSquareOutputProtocol, value); }

        /// <summary>The course whose results the black-diamond scoreboard output sends (null: none).</summary>
        public int? BlackDiamondPrimaryPool { get => _blackDiamondPrimaryPool; set => SetProperty(ref _blackDiamondPrimaryPool, value); }

        public ScoreboardOutputProtocol BlackDiamondOutputProtocol { get => _blackDiamondOutputProtocol; set => SetProperty(ref _blackDiamondOutputProtocol, value); }

        /// <summary>The course the timer's own start input belongs to (null: none).</summary>
        public int? TimerStartInputPool { get => _timerStartInputPool; set => SetProperty(ref _timerStartInputPool, value); }

        public TimingEventEnd TimerStartInputEnd { get => _timerStartInputEnd; set => SetProperty(ref _timerStartInputEnd, value); }

        /// <summary>The serial segment whose speed lights the start input drives (null: none).</summary>
        public int? TimerStartInputSpeedLightSegment { get => _timerStartInputSpeedLightSegment; set => SetProperty(ref _timerStartInputSpeedLightSegment, value); }

        /// <summary>The course the near-end cable harness is wired to (null: none).</summary>
        public int? NearEndCableHarnessPool { get => _nearEndCableHarnessPool; set => SetProperty(ref _nearEndCableHarnessPool, value); }

        public TimingEventEnd NearEndCableHarnessEnd { get => _nearEndCableHarnessEnd; set => SetProperty(ref _nearEndCableHarnessEnd, value); }

        /// <summary>The course the far-end cable harness is wired to (null: none).</summary>
        public int? FarEndCableHarnessPool { get => _farEndCableHarnessPool; set => SetProperty(ref _farEndCableHarnessPool, value); }

        public TimingEventEnd FarEndCableHarnessEnd { get => _farEndCableHarnessEnd; set => SetProperty(ref _farEndCableHarnessEnd, value); }

        public int DefaultPoolLength { get => _defaultPoolLength; set => SetProperty(ref _defaultPoolLength, value); }

        public PoolUnit DefaultPoolUnit { get => _defaultPoolUnit; set => SetProperty(ref _defaultPoolUnit, value); }

        public FirstLane DefaultFirstLane { get => _defaultFirstLane; set => SetProperty(ref _defaultFirstLane, value); }

        public int DefaultLanesInPool { get => _defaultLanesInPool; set => SetProperty(ref _defaultLanesInPool, value); }

        /// <summary>The default near-end lane mapping.</summary>
        public LaneMapping DefaultLaneMapping { get => _defaultLaneMapping; set => SetProperty(ref _defaultLaneMapping, value); }

        public LaneMapping DefaultFarEndLaneMapping { get => _defaultFarEndLaneMapping; set => SetProperty(ref _defaultFarEndLaneMapping, value); }

        public LaneMapping DefaultNearEndCableHarnessLaneMapping { get => _defaultNearEndCableHarnessLaneMapping; set => SetProperty(ref _defaultNearEndCableHarnessLaneMapping, value); }

        public LaneMapping DefaultFarEndCableHarnessLaneMapping { get => _defaultFarEndCableHarnessLaneMapping; set => SetProperty(ref _defaultFarEndCableHarnessLaneMapping, value); }

        public string NearEndAdvancedLaneMappingString { get => _nearEndAdvancedLaneMappingString; set => SetProperty(ref _nearEndAdvancedLaneMappingString, value); }

        public string FarEndAdvancedLaneMappingString { get => _farEndAdvancedLaneMappingString; set => SetProperty(ref _farEndAdvancedLaneMappingString, value); }

        public List<int> DefaultAlwaysOffLanes { get; set; } = new();

        public TimingResolution TimingResolution { get => _timingResolution; set => SetProperty(ref _timingResolution, value); }

        public TimingEventEnd EvenLengthRaceStartEnd { get => _evenLengthRaceStartEnd; set => SetProperty(ref _evenLengthRaceStartEnd, value); }

        public TimingEventEnd OddLengthRaceStartEnd { get => _oddLengthRaceStartEnd; set => SetProperty(ref _oddLengthRaceStartEnd, value); }

        public TimeSpan PadDelayAtStart { get => _padDelayAtStart; set => SetProperty(ref _padDelayAtStart, value); }

        public TimeSpan NearEndPadDelay { get => _nearEndPadDelay; set => SetProperty(ref _nearEndPadDelay, value); }

        public TimeSpan FarEndPadDelay { get => _farEndPadDelay; set => SetProperty(ref _farEndPadDelay, value); }

        public TimeSpan RelayJudgingInterval { get => _relayJudgingInterval; set => SetProperty(ref _relayJudgingInterval, value); }

        public TimeSpan BackupComparisonInterval { get => _backupComparisonInterval; set => SetProperty(ref _backupComparisonInterval, value); }

        public TimeSpan BackupButtonAdjustment { get => _backupButtonAdjustment; set => SetProperty(ref _backupButtonAdjustment, value); }

        public FinishType NearEndPrimaryFinish { get => _nearEndPrimaryFinish; set => SetProperty(ref _nearEndPrimaryFinish, value); }

        public FinishType FarEndPrimaryFinish { get => _farEndPrimaryFinish; set => SetProperty(ref _farEndPrimaryFinish, value); }

        public RelayJudgingDevice NearEndRelayJudgingDevice { get => _nearEndRelayJudgingDevice; set => SetProperty(ref _nearEndRelayJudgingDevice, value); }

        public RelayJudgingDevice FarEndRelayJudgingDevice { get => _farEndRelayJudgingDevice; set => SetProperty(ref _farEndRelayJudgingDevice, value); }

        public bool RecordBackupSplits { get => _recordBackupSplits; set => SetProperty(ref _recordBackupSplits, value); }

        public bool PromoteInputsNearEnd { get => _promoteInputsNearEnd; set => SetProperty(ref _promoteInputsNearEnd, value); }

        public bool PromoteInputsFarEnd { get => _promoteInputsFarEnd; set => SetProperty(ref _promoteInputsFarEnd, value); }

        public bool AutomaticallyAdjustLaneMalfunction { get => _automaticallyAdjustLaneMalfunction; set => SetProperty(ref _automaticallyAdjustLaneMalfunction, value); }

        public bool DisableStartReactionForBackstroke { get => _disableStartReactionForBackstroke; set => SetProperty(ref _disableStartReactionForBackstroke, value); }

        public bool OnlyUseBackstrokeStartReactionForBackstrokeEvents { get => _onlyUseBackstrokeStartReactionForBackstrokeEvents; set => SetProperty(ref _onlyUseBackstrokeStartReactionForBackstrokeEvents, value); }

        public bool MissedTouchWarning { get => _missedTouchWarning; set => SetProperty(ref _missedTouchWarning, value); }

        public RaceOptions DefaultFarEndOptions { get => _defaultFarEndOptions; set => SetProperty(ref _defaultFarEndOptions, value); }

        public bool DefaultFarEndRelay { get => _defaultFarEndRelay; set => SetProperty(ref _defaultFarEndRelay, value); }

        public int DefaultFarEndMaxRaceDistance { get => _defaultFarEndMaxRaceDistance; set => SetProperty(ref _defaultFarEndMaxRaceDistance, value); }

        public SessionEventSkipMode EventSkipMode { get => _eventSkipMode; set => SetProperty(ref _eventSkipMode, value); }

        public bool UseChampionshipSeedingForMmData { get => _useChampionshipSeedingForMmData; set => SetProperty(ref _useChampionshipSeedingForMmData, value); }

        public TimeSpan SplitDisplayTime1 { get => _splitDisplayTime1; set => SetProperty(ref _splitDisplayTime1, value); }

        public TimeSpan SplitDisplayTime2 { get => _splitDisplayTime2; set => SetProperty(ref _splitDisplayTime2, value); }

        public bool PostIntermediatePlaces { get => _postIntermediatePlaces; set => SetProperty(ref _postIntermediatePlaces, value); }

        public ScoreboardSplits ScoreboardSplits { get => _scoreboardSplits; set => SetProperty(ref _scoreboardSplits, value); }

        public bool ShowStartReactionTimes { get => _showStartReactionTimes; set => SetProperty(ref _showStartReactionTimes, value); }

        public bool ClearLanesOnNextRace { get => _clearLanesOnNextRace; set => SetProperty(ref _clearLanesOnNextRace, value); }

        public bool EmulateTenLaneNumber { get => _emulateTenLaneNumber; set => SetProperty(ref _emulateTenLaneNumber, value); }

        public LengthsCountDirection LengthsCountDirection { get => _lengthsCountDirection; set => SetProperty(ref _lengthsCountDirection, value); }

        public ModuleOrder ModuleOrder { get => _moduleOrder; set => SetProperty(ref _moduleOrder, value); }

        public int ModulesUsed { get => _modulesUsed; set => SetProperty(ref _modulesUsed, value); }

        public bool Use24HourClock { get => _use24HourClock; set => SetProperty(ref _use24HourClock, value); }

        public bool ShowSecondsOnTimeOfDay { get => _showSecondsOnTimeOfDay; set => SetProperty(ref _showSecondsOnTimeOfDay, value); }

        public NameCasing NameCasing { get => _nameCasing; set => SetProperty(ref _nameCasing, value); }

        public NameFormat NameFormat { get => _nameFormat; set => SetProperty(ref _nameFormat, value); }

        public bool RecordFlag { get => _recordFlag; set => SetProperty(ref _recordFlag, value); }

        public byte ScoreboardIntensity { get => _scoreboardIntensity; set => SetProperty(ref _scoreboardIntensity, value); }

        public string ScoreboardDisplayForDq { get => _scoreboardDisplayForDq; set => SetProperty(ref _scoreboardDisplayForDq, value); }

        public string ScoreboardDisplayForMissedFinish { get => _scoreboardDisplayForMissedFinish; set => SetProperty(ref _scoreboardDisplayForMissedFinish, value); }

        public bool BlankRunningTime { get => _blankRunningTime; set => SetProperty(ref _blankRunningTime, value); }

        public bool KeepTimesOnBoardForOffLanesAfterReset { get => _keepTimesOnBoardForOffLanesAfterReset; set => SetProperty(ref _keepTimesOnBoardForOffLanesAfterReset, value); }

        public bool DefaultScoreboardPhasingEnabled { get => _defaultScoreboardPhasingEnabled; set => SetProperty(ref _defaultScoreboardPhasingEnabled, value); }

        public TimeSpan DefaultScoreboardPhasingTime { get => _defaultScoreboardPhasingTime; set => SetProperty(ref _defaultScoreboardPhasingTime, value); }

        public bool DefaultSkipBlanksWhilePhasing { get => _defaultSkipBlanksWhilePhasing; set => SetProperty(ref _defaultSkipBlanksWhilePhasing, value); }

        public bool DefaultScoreboardSingleLineIncludePlaceOrder { get => _defaultScoreboardSingleLineIncludePlaceOrder; set => SetProperty(ref _defaultScoreboardSingleLineIncludePlaceOrder, value); }

        public int DefaultScoreboardSingleLineStepCount { get => _defaultScoreboardSingleLineStepCount; set => SetProperty(ref _defaultScoreboardSingleLineStepCount, value); }

        public TimeSpan DefaultScoreboardSingleLineStepTime { get => _defaultScoreboardSingleLineStepTime; set => SetProperty(ref _defaultScoreboardSingleLineStepTime, value); }

        public string DefaultScoreboardSingleLineModuleListString { get => _defaultScoreboardSingleLineModuleListString; set => SetProperty(ref _defaultScoreboardSingleLineModuleListString, value); }

        /// <summary>The default scoreboard channel mappings (at first the standard layout).</summary>
        public ObservableCollection<ScoreboardMapping> ScoreboardMappings { get; set; } = new(ScoreboardDefaults.DefaultMappings);

        /// <summary>New session settings holding these defaults, with the same lane set-up for every course.</summary>
        public SessionSettings GetSessionSpecificCopy()
        {
            var settings = new SessionSettings
            {
                PoolLength = DefaultPoolLength,
                PoolUnit = DefaultPoolUnit,
                FirstLane = DefaultFirstLane,
                LanesInPool = DefaultLanesInPool,
                NearEndLaneMapping = DefaultLaneMapping,
                FarEndLaneMapping = DefaultFarEndLaneMapping,
                NearEndAdvancedLaneMappingString = NearEndAdvancedLaneMappingString,
                FarEndAdvancedLaneMappingString = FarEndAdvancedLaneMappingString,
                NearEndCableHarnessLaneMapping = DefaultNearEndCableHarnessLaneMapping,
                FarEndCableHarnessLaneMapping = DefaultFarEndCableHarnessLaneMapping,
                AlwaysOffLanesString = string.Join(",", DefaultAlwaysOffLanes ?? new List<int>()),
                TimingResolution = TimingResolution,
                EvenLengthRaceStartEnd = EvenLengthRaceStartEnd,
                OddLengthRaceStartEnd = OddLengthRaceStartEnd,
                PadDelayAtStart = PadDelayAtStart,
                NearEndPadDelay = NearEndPadDelay,
                FarEndPadDelay = FarEndPadDelay,
                RelayJudgingInterval = RelayJudgingInterval,
                BackupComparisonInterval = BackupComparisonInterval,
                BackupButtonAdjustment = BackupButtonAdjustment,
                NearEndPrimaryFinish = NearEndPrimaryFinish,
                FarEndPrimaryFinish = FarEndPrimaryFinish,
                NearEndRelayJudgingDevice = NearEndRelayJudgingDevice,
                FarEndRelayJudgingDevice = FarEndRelayJudgingDevice,
                RecordBackupSplits = RecordBackupSplits,
                PromoteInputsNearEnd = PromoteInputsNearEnd,
                PromoteInputsFarEnd = PromoteInputsFarEnd,
                AutomaticallyAdjustLaneMalfunction = AutomaticallyAdjustLaneMalfunction,
                DisableStartReactionForBackstroke = DisableStartReactionForBackstroke,
                OnlyUseBackstrokeStartReactionForBackstrokeEvents = OnlyUseBackstrokeStartReactionForBackstrokeEvents,
                MissedTouchWarning = MissedTouchWarning,
                AllowPerLaneDistanceSetting = AllowPerLaneDistanceSetting,
                DefaultFarEndOptions = DefaultFarEndOptions,
                DefaultFarEndRelay = DefaultFarEndRelay,
                DefaultFarEndMaxRaceDistance = DefaultFarEndMaxRaceDistance,
                EventSkipMode = EventSkipMode,
                UseChampionshipSeedingForMmData = UseChampionshipSeedingForMmData,
                SplitDisplayTime1 = SplitDisplayTime1,
                SplitDisplayTime2 = SplitDisplayTime2,
                PostIntermediatePlaces = PostIntermediatePlaces,
                ScoreboardSplits = ScoreboardSplits,
                ShowStartReactionTimes = ShowStartReactionTimes,
                ClearLanesOnNextRace = ClearLanesOnNextRace,
                EmulateTenLaneNumber = EmulateTenLaneNumber,
                LengthsCountDirection = LengthsCountDirection,
                ModuleOrder = ModuleOrder,
                ModulesUsed = ModulesUsed,
                Use24HourClock = Use24HourClock,
                ShowSecondsOnTimeOfDay = ShowSecondsOnTimeOfDay,
                NameCasing = NameCasing,
                NameFormat = NameFormat,
                RecordFlag = RecordFlag,
                ScoreboardIntensity = ScoreboardIntensity,
                ScoreboardDisplayForDq = ScoreboardDisplayForDq,
                ScoreboardDisplayForMissedFinish = ScoreboardDisplayForMissedFinish,
                BlankRunningTime = BlankRunningTime,
                KeepTimesOnBoardForOffLanesAfterReset = KeepTimesOnBoardForOffLanesAfterReset,
                ScoreboardPhasingEnabled = DefaultScoreboardPhasingEnabled,
                ScoreboardPhasingTime = DefaultScoreboardPhasingTime,
                SkipBlanksWhilePhasing = DefaultSkipBlanksWhilePhasing,
                ScoreboardSingleLineIncludePlaceOrder = DefaultScoreboardSingleLineIncludePlaceOrder,
                ScoreboardSingleLineStepCount = DefaultScoreboardSingleLineStepCount,
                ScoreboardSingleLineStepTime = DefaultScoreboardSingleLineStepTime,
                ScoreboardSingleLineModuleListString = DefaultScoreboardSingleLineModuleListString,
                ScoreboardMappings = new NotifyingObservableCollection<SessionSpecificScoreboardMapping>()
            };

            for (var courseId = 1; courseId <= MaxCourses; courseId++)
            {
                settings.PerCourseLaneMappings.Add(new PerCourseLaneMapping
                {
                    CourseId = courseId,
                    LanesInPool = DefaultLanesInPool,
                    NearEndLaneMapping = DefaultLaneMapping,
                    FarEndLaneMapping = DefaultFarEndLaneMapping,
                    NearEndAdvancedLaneMappingString = NearEndAdvancedLaneMappingString,
                    FarEndAdvancedLaneMappingString = FarEndAdvancedLaneMappingString
                });
            }

            foreach (var mapping in ScoreboardMappings ?? new ObservableCollection<ScoreboardMapping>())
            {
                settings.ScoreboardMappings.Add(new SessionSpecificScoreboardMapping
                {
                    ChannelNumber = mapping.ChannelNumber,
                    MappedModule = mapping.MappedModule,
                    Description = mapping.Description,
                    RemapDisabled = mapping.RemapDisabled
                });
            }

            return settings;
        }
    }
}
