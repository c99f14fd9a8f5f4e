using LanviTia.CommonData.BaseClasses;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Extensions;

namespace LanviTia.Gen7.Swimming.Common.DatabaseModels
{
    /// <summary>A pace clock workout: groups of swimmers, each working through its sets.</summary>
    public class PaceClockWorkout : ModelBase
    {
        private string _description;
        private DateTime _workoutDate;

        public string Description { get => _description; set => SetProperty(ref _description, value); }

        /// <summary>When the workout starts.</summary>
        public DateTime WorkoutDate { get => _workoutDate; set => SetProperty(ref _workoutDate, value); }

        public NotifyingObservableCollection<PaceClockWorkoutGroup> Groups { get; set; } = new();
    }
}
