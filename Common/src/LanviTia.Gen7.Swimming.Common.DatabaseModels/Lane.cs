using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>One lane of a heat: who swims it, its times and splits.</summary>
    public class Lane : ModelBase
    {
        private int? _athleteId;
        private TimeSpan? _backupATime;
        private TimeSpan? _backupBTime;
        private TimeSpan? _backupCTime;
        private bool _discardBackupATime;
        private bool _discardBackupBTime;
        private bool _discardBackupCTime;
        private bool _isActive;
        private bool _isTurnedOff;
        private int _laneNumber;
        private TimeSpan? _officialFinishTime;
        private int? _place;
        private PlaceAdjustmentFlags _placeAdjustments;
        private TimeSpan? _startReaction;

        public Lane()
        {
        }

        public Lane(int laneNumber)
        {
            _laneNumber = laneNumber;
        }

        public int SwimHeatId { get; set; }

        public int LaneNumber { get => _laneNumber; set => SetProperty(ref _laneNumber, value); }

        /// <summary>The lane is in use in this heat (within the pool's lanes).</summary>
        public bool IsActive { get => _isActive; set => SetProperty(ref _isActive, value); }

        /// <summary>The lane was switched off for this heat.</summary>
        public bool IsTurnedOff { get => _isTurnedOff; set => SetProperty(ref _isTurnedOff, value); }

        /// <summary>The distance this lane swims when it differs from the event's (null: the event's); its race finishes there.</summary>
        public int? RaceDistance { get; set; }

        public int? AthleteId { get => _athleteId; set => SetProperty(ref _athleteId, value); }

        public List<RelayAthlete> RelayAthletes { get; set; } = new();

        /// <summary>The athlete of AthleteId, as the timer sends the lane.</summary>
        public Athlete Athlete { get; set; }

        /// <summary>The team of the lane's athlete or relay (without its athletes), as the timer sends the lane.</summary>
        public Team Team { get; set; }

        public TimeSpan? StartReaction { get => _startReaction; set => SetProperty(ref _startReaction, value); }

        public TimeSpan? OfficialFinishTime { get => _officialFinishTime; set => SetProperty(ref _officialFinishTime, value); }

        public TimeSpan? BackupATime { get => _backupATime; set => SetBackup(ref _backupATime, value); }

        public TimeSpan? BackupBTime { get => _backupBTime; set => SetBackup(ref _backupBTime, value); }

        public TimeSpan? BackupCTime { get => _backupCTime; set => SetBackup(ref _backupCTime, value); }

        public bool DiscardBackupATime { get => _discardBackupATime; set => SetBackup(ref _discardBackupATime, value); }

        public bool DiscardBackupBTime { get => _discardBackupBTime; set => SetBackup(ref _discardBackupBTime, value); }

        public bool DiscardBackupCTime { get => _discardBackupCTime; set => SetBackup(ref _discardBackupCTime, value); }

        /// <summary>Place in the heat (null: not placed).</summary>
        public int? Place { get => _place; set => SetProperty(ref _place, value, () => RaisePropertyChanged(nameof(PlaceInHeatSortValue))); }

        public PlaceAdjustmentFlags PlaceAdjustments
        {
            get => _placeAdjustments;
            set => SetProperty(ref _placeAdjustments, value, () =>
            {
                RaisePropertyChanged(nameof(IsDisqualified));
                RaisePropertyChanged(nameof(IsNoShow));
                RaisePropertyChanged(nameof(IsExhibition));
            });
        }

        public List<SplitTime> SplitTimes { get; set; } = new();

        /// <summary>The heat, set by the client after loading.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public SwimHeat SwimHeat { get; set; }

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsDisqualified => PlaceAdjustments.HasFlag(PlaceAdjustmentFlags.Disqualify);

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsNoShow => PlaceAdjustments.HasFlag(PlaceAdjustmentFlags.NoShow);

        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsExhibition => PlaceAdjustments.HasFlag(PlaceAdjustmentFlags.Exhibition);

        /// <summary>Sorts placed lanes by place and unplaced lanes after them.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public int PlaceInHeatSortValue => Place ?? int.MaxValue;

        /// <summary>
        /// The finish time the backup buttons give, from the backup times not discarded: the middle
        /// of three, the mean of two, or the only one.
        /// </summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public TimeSpan? CalculatedBackupTime
        {
            get
            {
                var times = new[]
                    {
                        DiscardBackupATime ? null : BackupATime,
                        DiscardBackupBTime ? null : BackupBTime,
                        DiscardBackupCTime ? null : BackupCTime
                    }
                    .Where(t => t.HasValue).Select(t => t.Value).OrderBy(t => t).ToList();
                return times.Count switch
                {
                    3 => times[1],
                    2 => TimeSpan.FromTicks((times[0].Ticks + times[1].Ticks) / 2),
                    1 => times[0],
                    _ => null
                };
            }
        }

        /// <summary>Makes the views show the lane number again (e.g. after a display setting changed).</summary>
        public void RefreshLaneNumber()
        {
            RaisePropertyChanged(nameof(LaneNumber));
        }

        private void SetBackup<T>(ref T storage, T value, [System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            SetProperty(ref storage, value, () => RaisePropertyChanged(nameof(CalculatedBackupTime)), propertyName);
        }
    }
}
