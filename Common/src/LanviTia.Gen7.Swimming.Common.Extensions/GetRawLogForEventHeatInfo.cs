namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    /// <summary>Asks for the raw timing log of a race of a course.</summary>
    public record GetRawLogForEventHeatInfo
    {
        public GetRawLogForEventHeatInfo()
        {
        }

        public GetRawLogForEventHeatInfo(int courseId, int raceNumber)
        {
            CourseId = courseId;
            RaceNumber = raceNumber;
        }

        public int CourseId { get; set; }
        public int RaceNumber { get; set; }
    }
}
