namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>Marks a heat as a false start or clears the mark.</summary>
    public record SetFalseStartInfo
    {
        public SetFalseStartInfo()
        {
        }

        public SetFalseStartInfo(int courseId, int heatId, bool isFalseStart)
        {
            CourseId = courseId;
            HeatId = heatId;
            IsFalseStart = isFalseStart;
        }

        public int CourseId { get; set; }
        public int HeatId { get; set; }
        public bool IsFalseStart { get; set; }
    }
}
