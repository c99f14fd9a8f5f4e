using System.Collections.ObjectModel;
using LanviTia.CommonData.BaseClasses;
using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.WpfCommon.Services.ClientOptions;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>The settings of one session (Session.Settings): pool, lanes, timing and scoreboard. Its Id is the session's id.</summary>
    public class SessionSettings : ModelBase
    {
        /// <summary>
        /// A new session is a 25-yard, 8-lane pool unless the settings say otherwise.
        /// </summary>
        private int _poolLength = 25;
        private PoolUnit _poolUnit = PoolUnit.Yards;
        private FirstLane _firstLane = FirstLane.Zero;
        private int _lanesInPool = 8;
        private LaneMapping _nearEndLaneMapping;
        private LaneMapping _farEndLaneMapping;
        private LaneMapping _nearEndCableHarnessLaneMapping;
        private LaneMapping _farEndCableHarnessLaneMapping;
        private TimingResolution _timingResolution;
        /// <summary>
        /// With the defaults, a 100 in a 25-yard pool is 4 lengths, even, and starts at the near
        /// end. A 75 is 3 lengths and starts at the far end.
        /// </summary>
        private TimingEventEnd _evenLengthRaceStartEnd = TimingEventEnd.NearEnd;
        private TimingEventEnd _oddLengthRaceStartEnd = TimingEventEnd.FarEnd;
        private SessionEventSkipMode _eventSkipMode;
        private bool _useChampionshipSeedingForMmData;
        private TimeSpan _padDelayAtStart;
        private TimeSpan _nearEndPadDelay;
        private TimeSpan _farEndPadDelay;
        private TimeSpan _relayJudgingInterval;
        private TimeSpan _backupComparisonInterval;
        private TimeSpan _backupButtonAdjustment;
        private FinishType _nearEndPrimaryFinish;
        private FinishType _farEndPrimaryFinish;
        private RelayJudgingDevice _nearEndRelayJudgingDevice;
        private RelayJudgingDevice _farEndRelayJudgingDevice;
        private bool _recordBackupSplits;
        private bool _promoteInputsNearEnd;
        private bool _promoteInputsFarEnd;
        private bool _automaticallyAdjustLaneMalfunction;
        private bool _disableStartReactionForBackstroke;
        private bool _onlyUseBackstrokeStartReactionForBackstrokeEvents;
        private bool _missedTouchWarning;
        private bool _allowPerLaneDistanceSetting;
        private RaceOptions _defaultFarEndOptions;
        private bool _defaultFarEndRelay;
        private int _defaultFarEndMaxRaceDistance;
        private TimeSpan _splitDisplayTime1;
        private TimeSpan _splitDisplayTime2;
        private bool _scoreboardPhasingEnabled;
        private TimeSpan _scoreboardPhasingTime;
        private byte _scoreboardIntensity;
        private int _modulesUsed;
        private ModuleOrder _moduleOrder;
        private ScoreboardSplits _scoreboardSplits;
        private bool _emulateTenLaneNumber;
        private bool _clearLanesOnNextRace;
        private bool _showStartReactionTimes;
        private bool _postIntermediatePlaces;
        private bool _recordFlag;
        private LengthsCountDirection _lengthsCountDirection;
        private bool _scoreboardSingleLineIncludePlaceOrder;
        private int _scoreboardSingleLineStepCount;
        private TimeSpan _scoreboardSingleLineStepTime;
        private bool _use24HourClock;
        private bool _showSecondsOnTimeOfDay;
        private NameFormat _nameFormat;
        private NameCasing _nameCasing;
        private string _scoreboardDisplayForDq;
        private string _scoreboardDisplayForMissedFinish;
        private bool _blankRunningTime;
        private bool _skipBlanksWhilePhasing;
        private bool _keepTimesOnBoardForOffLanesAfterReset;
        private string _alwaysOffLanesString;
        private string _nearEndAdvancedLaneMappingString;
        private string _farEndAdvancedLaneMappingString;
        private string _scoreboardSingleLineModuleListString;

        /// <summary>
        /// Counted in PoolUnit: 25 with Yards is a 25-yard pool.
        /// </summary>
        public int PoolLength { get => _poolLength; set => SetProperty(ref _poolLength, value); }

        public PoolUnit PoolUnit { get => _poolUnit; set => SetProperty(ref _poolUnit, value); }

        public FirstLane FirstLane { get => _firstLane; set => SetProperty(ref _firstLane, value); }

        /// <summary>Lanes of the current course (the working copy of PerCourseLaneMappings[course - 1]).</summary>
        public int LanesInPool { get => _lanesInPool; set => SetProperty(ref _lanesInPool, value); }

        public LaneMapping NearEndLaneMapping { get => _nearEndLaneMapping; set => SetProperty(ref _nearEndLaneMapping, value); }

        public LaneMapping FarEndLaneMapping { get => _farEndLaneMapping; set => SetProperty(ref _farEndLaneMapping, value); }

        public LaneMapping NearEndCableHarnessLaneMapping { get => _nearEndCableHarnessLaneMapping; set => SetProperty(ref _nearEndCableHarnessLaneMapping, value); }

        public LaneMapping FarEndCableHarnessLaneMapping { get => _farEndCableHarnessLaneMapping; set => SetProperty(ref _farEndCableHarnessLaneMapping, value); }

        public TimingResolution TimingResolution { get => _timingResolution; set => SetProperty(ref _timingResolution, value); }

        /// <summary>Start end of races with an even number of lengths.</summary>
        public TimingEventEnd EvenLengthRaceStartEnd { get => _evenLengthRaceStartEnd; set => SetProperty(ref _evenLengthRaceStartEnd, value); }

        /// <summary>Start end of races with an odd number of lengths.</summary>
        public TimingEventEnd OddLengthRaceStartEnd { get => _oddLengthRaceStartEnd; set => SetProperty(ref _oddLengthRaceStartEnd, value); }

        public SessionEventSkipMode EventSkipMode { get => _eventSkipMode; set => SetProperty(ref _eventSkipMode, value); }

        public bool UseChampionshipSeedingForMmData { get => _useChampionshipSeedingForMmData; set => SetProperty(ref _useChampionshipSeedingForMmData, value); }

        /// <summary>Time after the start during which pad touches are ignored.</summary>
        public TimeSpan PadDelayAtStart { get => _padDelayAtStart; set => SetProperty(ref _padDelayAtStart, value); }

        public TimeSpan NearEndPadDelay { get => _nearEndPadDelay; set => SetProperty(ref _nearEndPadDelay, value); }

        public TimeSpan FarEndPadDelay { get => _farEndPadDelay; set => SetProperty(ref _farEndPadDelay, value); }

        public TimeSpan RelayJudgingInterval { get => _relayJudgingInterval; set => SetProperty(ref _relayJudgingInterval, value); }

        /// <summary>A finish whose backup time differs by this much or more is flagged; zero turns the check off.</summary>
        public TimeSpan BackupComparisonInterval { get => _backupComparisonInterval; set => SetProperty(ref _backupComparisonInterval, value); }

        /// <summary>Added to backup button times to allow for the reaction of the person pressing.</summary>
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

        public bool AllowPerLaneDistanceSetting { get => _allowPerLaneDistanceSetting; set => SetProperty(ref _allowPerLaneDistanceSetting, value); }

        /// <summary>Far-end options new events get (see SwimEvent.FarEndSplitOn).</summary>
        public RaceOptions DefaultFarEndOptions { get => _defaultFarEndOptions; set => SetProperty(ref _defaultFarEndOptions, value); }

        /// <summary>Relay events also get the far-end options.</summary>
        public bool DefaultFarEndRelay { get => _defaultFarEndRelay; set => SetProperty(ref _defaultFarEndRelay, value); }

        /// <summary>Only events up to this distance get the far-end options; 0 means no limit.</summary>
        public int DefaultFarEndMaxRaceDistance { get => _defaultFarEndMaxRaceDistance; set => SetProperty(ref _defaultFarEndMaxRaceDistance, value); }

        public TimeSpan SplitDisplayTime1 { get => _splitDisplayTime1; set => SetProperty(ref _splitDisplayTime1, value); }

        public TimeSpan SplitDisplayTime2 { get => _splitDisplayTime2; set => SetProperty(ref _splitDisplayTime2, value); }

        public bool ScoreboardPhasingEnabled { get => _scoreboardPhasingEnabled; set => SetProperty(ref _scoreboardPhasingEnabled, value); }

        public TimeSpan ScoreboardPhasingTime { get => _scoreboardPhasingTime; set => SetProperty(ref _scoreboardPhasingTime, value); }

        /// <summary>
        /// A byte, so it can only hold 0 to 255.
        /// </summary>
        public byte ScoreboardIntensity { get => _scoreboardIntensity; set => SetProperty(ref _scoreboardIntensity, value); }

        public int ModulesUsed { get => _modulesUsed; set => SetProperty(ref _modulesUsed, value); }

        public ModuleOrder ModuleOrder { get => _moduleOrder; set => SetProperty(ref _moduleOrder, value); }

        public ScoreboardSplits ScoreboardSplits { get => _scoreboardSplits; set => SetProperty(ref _scoreboardSplits, value); }

        public bool EmulateTenLaneNumber { get => _emulateTenLaneNumber; set => SetProperty(ref _emulateTenLaneNumber, value); }

        public bool ClearLanesOnNextRace { get => _clearLanesOnNextRace; set => SetProperty(ref _clearLanesOnNextRace, value); }

        public bool ShowStartReactionTimes { get => _showStartReactionTimes; set => SetProperty(ref _showStartReactionTimes, value); }

        public bool PostIntermediatePlaces { get => _postIntermediatePlaces; set => SetProperty(ref _postIntermediatePlaces, value); }

        /// <summary>Flag record-breaking swims on the scoreboard.</summary>
        public bool RecordFlag { get => _recordFlag; set => SetProperty(ref _recordFlag, value); }

        public LengthsCountDirection LengthsCountDirection { get => _lengthsCountDirection; set => SetProperty(ref _lengthsCountDirection, value); }

        public bool ScoreboardSingleLineIncludePlaceOrder { get => _scoreboardSingleLineIncludePlaceOrder; set => SetProperty(ref _scoreboardSingleLineIncludePlaceOrder, value); }

        public int ScoreboardSingleLineStepCount { get => _scoreboardSingleLineStepCount; set => SetProperty(ref _scoreboardSingleLineStepCount, value); }

        public TimeSpan ScoreboardSingleLineStepTime { get => _scoreboardSingleLineStepTime; set => SetProperty(ref _scoreboardSingleLineStepTime, value); }

        public bool Use24HourClock { get => _use24HourClock; set => SetProperty(ref _use24HourClock, value); }

        public bool ShowSecondsOnTimeOfDay { get => _showSecondsOnTimeOfDay; set => SetProperty(ref _showSecondsOnTimeOfDay, value); }

        public NameFormat NameFormat { get => _nameFormat; set => SetProperty(ref _nameFormat, value); }

        public NameCasing NameCasing { get => _nameCasing; set => SetProperty(ref _nameCasing, value); }

        /// <summary>Text the scoreboard shows for a disqualified lane.</summary>
        public string ScoreboardDisplayForDq { get => _scoreboardDisplayForDq; set => SetProperty(ref _scoreboardDisplayForDq, value); }

        /// <summary>Text the scoreboard shows for a lane without a finish.</summary>
        public string ScoreboardDisplayForMissedFinish { get => _scoreboardDisplayForMissedFinish; set => SetProperty(ref _scoreboardDisplayForMissedFinish, value); }

        public bool BlankRunningTime { get => _blankRunningTime; set => SetProperty(ref _blankRunningTime, value); }

        public bool SkipBlanksWhilePhasing { get => _skipBlanksWhilePhasing; set => SetProperty(ref _skipBlanksWhilePhasing, value); }

        public bool KeepTimesOnBoardForOffLanesAfterReset { get => _keepTimesOnBoardForOffLanesAfterReset; set => SetProperty(ref _keepTimesOnBoardForOffLanesAfterReset, value); }
        /// <summary>Lane set-up per course; item courseId - 1 belongs to course courseId.</summary>
        public List<PerCourseLaneMapping> PerCourseLaneMappings { get; set; } = new();

        /// <summary>
        /// Edits to a mapping raise ItemChanged on this collection, not PropertyChanged on the
        /// settings.
        /// </summary>
        public NotifyingObservableCollection<SessionSpecificScoreboardMapping> ScoreboardMappings { get; set; } = new();

        /// <summary>Lanes that are always off, comma separated (e.g. "1,10").</summary>
        public string AlwaysOffLanesString
        {
            get => _alwaysOffLanesString;
            // The callback also announces AlwaysOffLanes. That list has no field of its own and is
            // parsed from this string, so bindings to it only refresh through this.
            set => SetProperty(ref _alwaysOffLanesString, value, () => RaisePropertyChanged(nameof(AlwaysOffLanes)));
        }

        /// <summary>
        /// Both serializers skip it because the string is the stored form. Each read parses anew,
        /// so "1, 10" gives [1, 10]. Changing the returned list changes nothing stored, and an
        /// entry that isn't a number throws FormatException.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public List<int> AlwaysOffLanes => ParseList(AlwaysOffLanesString, int.Parse);

        public string NearEndAdvancedLaneMappingString
        {
            get => _nearEndAdvancedLaneMappingString;
            // Announces the parsed near-end mapping too, since that is read from this string.
            set => SetProperty(ref _nearEndAdvancedLaneMappingString, value, () => RaisePropertyChanged(nameof(NearEndAdvancedLaneMapping)));
        }

        public string FarEndAdvancedLaneMappingString
        {
            get => _farEndAdvancedLaneMappingString;
            // Announces the parsed far-end mapping too, since that is read from this string.
            set => SetProperty(ref _farEndAdvancedLaneMappingString, value, () => RaisePropertyChanged(nameof(FarEndAdvancedLaneMapping)));
        }

        /// <summary>Touchpad lane to shown lane (null: not used), kept as NearEndAdvancedLaneMappingString.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ReadOnlyDictionary<int, int?> NearEndAdvancedLaneMapping
        {
            // Parsed on each read, so "1=3,2" gives {1: 3, 2: null}. A later duplicate lane wins,
            // and a lane before '=' that isn't a number throws FormatException.
            get => ParseLaneMapping(NearEndAdvancedLaneMappingString);
            // Stored sorted by lane, so {2: null, 1: 3} becomes "1=3,2=", which parses back to the
            // same map. Setting null stores null, and that reads back as an empty map.
            set => NearEndAdvancedLaneMappingString = FormatLaneMapping(value);
        }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public ReadOnlyDictionary<int, int?> FarEndAdvancedLaneMapping
        {
            // Same rules as the near end, kept in FarEndAdvancedLaneMappingString.
            get => ParseLaneMapping(FarEndAdvancedLaneMappingString);
            set => FarEndAdvancedLaneMappingString = FormatLaneMapping(value);
        }

        /// <summary>Module numbers the single-line scoreboard steps through, comma separated.</summary>
        public string ScoreboardSingleLineModuleListString
        {
            get => _scoreboardSingleLineModuleListString;
            // Announces ScoreboardSingleLineModuleList too, since it is parsed from this string.
            set => SetProperty(ref _scoreboardSingleLineModuleListString, value, () => RaisePropertyChanged(nameof(ScoreboardSingleLineModuleList)));
        }

        /// <summary>
        /// Not stored and parsed on each read with byte.Parse, so a module number over 255 throws
        /// OverflowException.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public List<byte> ScoreboardSingleLineModuleList => ParseList(ScoreboardSingleLineModuleListString, byte.Parse);

        private static List<T> ParseList<T>(string text, Func<string, T> parse)
        {
            // Null and empty give an empty list. Entries are trimmed and blank ones are dropped,
            // so " 1,,2 " gives [1, 2].
            return (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(parse).ToList();
        }

        private static ReadOnlyDictionary<int, int?> ParseLaneMapping(string text)
        {
            var lanes = new Dictionary<int, int?>();
            foreach (var pair in (text ?? string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                var parts = pair.Split('=');
                // A pair without '=' or with a non-number after it maps to null, the "not used"
                // value. Anything after a second '=' is ignored.
                lanes[int.Parse(parts[0])] = parts.Length > 1 && int.TryParse(parts[1], out var shown) ? shown : null;
            }

            return new ReadOnlyDictionary<int, int?>(lanes);
        }

        private static string FormatLaneMapping(IReadOnlyDictionary<int, int?> lanes)
        {
            // A null value formats as "lane=" with nothing after it, which the parser reads back
            // as null.
            return lanes == null ? null : string.Join(",", lanes.OrderBy(l => l.Key).Select(l => $"{l.Key}={l.Value}"));
        }
    }
}
