namespace LanviTia.Gen7.Swimming.Common.Settings
{
    /// <summary>Pushed by the timer when the settings of a session were changed.</summary>
    public record SessionSettingsChangedEventInfo
    {
        public SessionSettingsChangedEventInfo()
        {
        }

        public SessionSettingsChangedEventInfo(int courseId, int sessionId)
        {
            CourseId = courseId;
            SessionId = sessionId;
        }

        public int CourseId { get; set; }

        public int SessionId { get; set; }
    }
}
