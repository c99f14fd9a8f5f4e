using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>A group of a pace clock workout: its sets and where it stands in them.</summary>
    public class PaceClockWorkoutGroup : ModelBase
    {
        private int? _currentRepCount;
        private PaceClockWorkoutSet _currentSet;
        private int? _currentSetId;
        private TimeSpan? _currentSetMaxTime;
        private TimeSpan _currentSetTime;
        private int? _currentSetTotalReps;
        private string _description;
        private PaceClockWorkoutGroupState _workoutGroupState;

        public int PaceClockWorkoutId { get; set; }

        public string Description { get => _description; set => SetProperty(ref _description, value); }

        public PaceClockWorkoutGroupState WorkoutGroupState { get => _workoutGroupState; set => SetProperty(ref _workoutGroupState, value); }

        /// <summary>The sets in the order they are swum.</summary>
        public List<PaceClockWorkoutSet> Sets { get; set; } = new();

        public int? CurrentSetId { get => _currentSetId; set => SetProperty(ref _currentSetId, value); }

        /// <summary>The set of Sets with CurrentSetId, found by the client.</summary>
        [System.Text.Json.Serialization.JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public PaceClockWorkoutSet CurrentSet { get => _currentSet; set => SetProperty(ref _currentSet, value); }

        /// <summary>Repetition of the current set now being swum (null for a rest set).</summary>
        public int? CurrentRepCount { get => _currentRepCount; set => SetProperty(ref _currentRepCount, value); }

        public int? CurrentSetTotalReps { get => _currentSetTotalReps; set => SetProperty(ref _currentSetTotalReps, value); }

        /// <summary>Time run in the current repetition.</summary>
        public TimeSpan CurrentSetTime { get => _currentSetTime; set => SetProperty(ref _currentSetTime, value); }

        /// <summary>Send-off time of the current set's repetitions (null for a rest set).</summary>
        public TimeSpan? CurrentSetMaxTime { get => _currentSetMaxTime; set => SetProperty(ref _currentSetMaxTime, value); }
    }
}
