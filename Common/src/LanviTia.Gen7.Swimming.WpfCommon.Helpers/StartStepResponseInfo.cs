namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>Starts (or stops) the step response that detects the input types of a course.</summary>
    public record StartStepResponseInfo
    {
        public StartStepResponseInfo()
        {
        }

        public StartStepResponseInfo(int courseId, bool start)
        {
            CourseId = courseId;
            Start = start;
        }

        public int CourseId { get; set; }
        public bool Start { get; set; }
    }
}
