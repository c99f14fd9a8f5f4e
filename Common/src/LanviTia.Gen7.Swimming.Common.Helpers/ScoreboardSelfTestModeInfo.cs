namespace LanviTia.Gen7.Swimming.Common.Helpers
{
    /// <summary>Turns the scoreboard self-test of a course on or off.</summary>
    public record ScoreboardSelfTestModeInfo
    {
        public ScoreboardSelfTestModeInfo()
        {
        }

        public ScoreboardSelfTestModeInfo(int courseId, bool selfTestState)
        {
            CourseId = courseId;
            SelfTestState = selfTestState;
        }

        public int CourseId { get; set; }
        public bool SelfTestState { get; set; }
    }
}
