namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Posts a heat's results on the course's scoreboard in order of place.</summary>
    public record PostByPlaceForHeatInfo
    {
        public PostByPlaceForHeatInfo()
        {
        }

        public PostByPlaceForHeatInfo(int courseId, int heatId)
        {
            CourseId = courseId;
            HeatId = heatId;
        }

        public int CourseId { get; set; }
        public int HeatId { get; set; }
    }
}
