using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.WpfCommon.Models
{
    /// <summary>A start signal the timer received while no race was armed; the operator may use it to start the race.</summary>
    public record UnexpectedStartInfo
    {
        public UnexpectedStartInfo()
        {
        }

        public UnexpectedStartInfo(int courseId, DateTime startTime, TimingEventEnd end)
        {
            CourseId = courseId;
            StartTime = startTime;
            End = end;
        }

        public int CourseId { get; set; }

        /// <summary>When the start signal arrived (time of day).</summary>
        public DateTime StartTime { get; set; }

        /// <summary>The pool end whose start input fired.</summary>
        public TimingEventEnd End { get; set; }

        public override string ToString() => $"{StartTime:HH:mm:ss.ff} ({End})";
    }
}
