namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>Shows the channel definitions on the scoreboard; an empty list stops showing them.</summary>
    public record ShowDefsOnScoreboardInfo
    {
        public ShowDefsOnScoreboardInfo()
        {
        }

        public ShowDefsOnScoreboardInfo(int courseId, IEnumerable<SessionSpecificScoreboardMapping> mappings)
        {
            CourseId = courseId;
            Mappings = mappings?.ToList() ?? new List<SessionSpecificScoreboardMapping>();
        }

        public int CourseId { get; set; }
        public List<SessionSpecificScoreboardMapping> Mappings { get; set; } = new();
    }
}
