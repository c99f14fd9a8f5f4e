namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>Posts a heat's results on the course's scoreboard in lane order.</summary>
    public record PostByLaneForHeatInfo
    {
        public PostByLaneForHeatInfo()
        {
        }

        public PostByLaneForHeatInfo(int courseId, int heatId)
        {
            CourseId = courseId;
            HeatId = heatId;
        }

        public int CourseId { get; set; }
        public int HeatId { get; set; }
    }
}
