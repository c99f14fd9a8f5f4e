using LanviTia.CommonData.Enums;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;
using LanviTia.Gen7.Swimming.Common.Extensions;
using LanviTia.Gen7.Swimming.Common.Properties;
using LanviTia.Gen7.Swimming.WpfCommon.Services.ClientOptions;
using LanviTia.ReportingData;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>A heat (race) of an event, with the race set-up it was swum with and its lanes.</summary>
    public class SwimHeat : ModelBase
    {
        private TimeSpan _backupComparisonInterval;
        private bool _falseStart;
        private TimingEventEnd _finishEnd;
        private FirstLane _firstLane;
        private int _heatNumber;
        private bool _isFinished;
        private bool _isRelay;
        private int _lengths;
        private int _poolLength;
        private PoolUnit _poolUnit;
        private RaceOptions _raceOptions;
        private int _raceNumber;
        private TimingEventEnd _startEnd;
        private DateTime? _startTime;
        private SwimEvent _swimEvent;
        private int _swimEventId;
        private TimingResolution _timingResolution;

        public int SwimEventId { get => _swimEventId; set => SetProperty(ref _swimEventId, value); }

        public int HeatNumber { get => _heatNumber; set => SetProperty(ref _heatNumber, value); }

        /// <summary>Running number of the race on the timer.</summary>
        public int RaceNumber { get => _raceNumber; set => SetProperty(ref _raceNumber, value); }

        public bool IsRelay { get => _isRelay; set => SetProperty(ref _isRelay, value); }

        /// <summary>Number of lengths of the race.</summary>
        public int Lengths { get => _lengths; set => SetProperty(ref _lengths, value); }

        public int PoolLength { get => _poolLength; set => SetProperty(ref _poolLength, value); }

        public PoolUnit PoolUnit { get => _poolUnit; set => SetProperty(ref _poolUnit, value); }

        public TimingEventEnd StartEnd { get => _startEnd; set => SetProperty(ref _startEnd, value); }

        public TimingEventEnd FinishEnd { get => _finishEnd; set => SetProperty(ref _finishEnd, value); }

        public RaceOptions RaceOptions { get => _raceOptions; set => SetProperty(ref _raceOptions, value); }

        public TimingResolution TimingResolution { get => _timingResolution; set => SetProperty(ref _timingResolution, value); }

        public FirstLane FirstLane { get => _firstLane; set => SetProperty(ref _firstLane, value); }

        /// <summary>A lane whose finish and backup times differ by this much or more is flagged; zero turns the check off.</summary>
        public TimeSpan BackupComparisonInterval { get => _backupComparisonInterval; set => SetProperty(ref _backupComparisonInterval, value); }

        public bool FalseStart { get => _falseStart; set => SetProperty(ref _falseStart, value); }

        public bool IsFinished { get => _isFinished; set => SetProperty(ref _isFinished, value); }

        /// <summary>Time of day the race started.</summary>
        public DateTime? StartTime { get => _startTime; set => SetProperty(ref _startTime, value); }

        /// <summary>The event, when requested with the heat (include "SwimEvent"); its Heats are then not filled.</summary>
        public SwimEvent SwimEvent
        {
            get => _swimEvent;
            set => SetProperty(ref _swimEvent, value, () => RaisePropertyChanged(nameof(DescriptionAndRound)));
        }

        public List<Lane> Lanes { get; set; } = new();

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string DescriptionAndRound => SwimEvent?.EventDescriptionAndRound ?? string.Empty;

        /// <summary>
        /// One race summary report row per lane that is active and not turned off, in lane order,
        /// with times at the heat's resolution. Meet and event come from SwimEvent (and its
        /// Session.SwimMeet) when they are set; the name is the lane's athlete's, or the family names of the relay
        /// swimmers, the team the lane's.
        /// </summary>
        public List<RaceSummaryData> GetRaceSummaryData()
        {
            string Time(TimeSpan? time) => time.HasValue ? TimeSpanFormatter.TimeSpanToString(time.Value, TimingResolution) : string.Empty;

            return Lanes.Where(l => l.IsActive && !l.IsTurnedOff).OrderBy(l => l.LaneNumber).Select(l => new RaceSummaryData
            {
                MeetTitle = SwimEvent?.Session?.SwimMeet?.Title,
                EventNumber = SwimEvent?.EventNumber ?? 0,
                EventDescription = DescriptionAndRound,
                HeatNumber = HeatNumber,
                RaceNumber = RaceNumber,
                RaceStartTime = StartTime,
                LaneNumber = FirstLane == FirstLane.One ? l.LaneNumber - 1 : l.LaneNumber,
                Place = l.IsDisqualified ? Resources.DQ
                    : l.IsNoShow ? Resources.NoShowAbbrev
                    : l.IsExhibition ? Resources.ExhibitionAbbrev
                    : l.Place?.ToString() ?? string.Empty,
                Name = l.Athlete?.FormattedName ?? string.Join(", ", l.RelayAthletes.Where(r => r.Athlete != null).Select(r => r.Athlete.FamilyName)),
                Team = l.Team?.Abbreviation,
                FinalTime = Time(l.OfficialFinishTime),
                BackupTimes = string.Join(" / ", new[] { l.BackupATime, l.BackupBTime, l.BackupCTime }.Where(t => t.HasValue).Select(Time)),
                Splits = string.Join(" ", l.SplitTimes.Where(s => !s.DisregardThisSplit && s.Length != int.MaxValue)
                    .OrderBy(s => s.Length).Select(s => Time(s.PadTime))),
                StartReaction = Time(l.StartReaction)
            }).ToList();
        }
    }
}
