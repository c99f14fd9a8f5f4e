namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>How a course's inputs are measured: course 0 is the test mode used while flashing firmware.</summary>
    public record MeasureModeInfo
    {
        public MeasureModeInfo()
        {
        }

        public MeasureModeInfo(int courseId, bool addTimesToTimeline, bool detectStarts, bool detectTouches)
        {
            CourseId = courseId;
            AddTimesToTimeline = addTimesToTimeline;
            DetectStarts = detectStarts;
            DetectTouches = detectTouches;
        }

        public int CourseId { get; set; }
        public bool AddTimesToTimeline { get; set; }
        public bool DetectStarts { get; set; }
        public bool DetectTouches { get; set; }
    }
}
