namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>A race reset of a course: pushed by the timer, or asked of it (IsAutoReset false, RaceNumber 0 = current).</summary>
    public record RaceResetEventInfo
    {
        public RaceResetEventInfo()
        {
        }

        public RaceResetEventInfo(int courseId, bool isAutoReset, int raceNumber)
        {
            CourseId = courseId;
            IsAutoReset = isAutoReset;
            RaceNumber = raceNumber;
        }

        public int CourseId { get; set; }
        public bool IsAutoReset { get; set; }
        public int RaceNumber { get; set; }
    }
}
