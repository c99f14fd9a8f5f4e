namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>A set of a workout group: a number of repetitions on a send-off time, or a rest.</summary>
    public class PaceClockWorkoutSet
    {
        public int Id { get; set; }

        public int PaceClockWorkoutGroupId { get; set; }

        public int RepCount { get; set; }

        /// <summary>Send-off time of one repetition, or the length of the rest.</summary>
        public TimeSpan SetTime { get; set; }

        public bool IsRestSet { get; set; }
    }
}
