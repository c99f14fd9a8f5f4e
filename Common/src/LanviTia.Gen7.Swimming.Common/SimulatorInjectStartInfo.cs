/*
 * Carries one simulated start to the timer as a plain record: the start end, the StartSignal flag,
 * the mm clock time and the target course, set by the four-argument constructor or by object
 * initializers.
 */
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>A start signal injected by the simulator, with its mm clock time.</summary>
    public record SimulatorInjectStartInfo
    {
        public SimulatorInjectStartInfo()
        {
        }

        public SimulatorInjectStartInfo(TimingEventEnd startEnd, bool startSignal, TimeSpan mmClockTime, int courseId)
        {
            StartEnd = startEnd;
            StartSignal = startSignal;
            MmClockTime = mmClockTime;
            CourseId = courseId;
        }

        public TimingEventEnd StartEnd { get; set; }
        public bool StartSignal { get; set; }
        public TimeSpan MmClockTime { get; set; }
        public int CourseId { get; set; }
    }
}
