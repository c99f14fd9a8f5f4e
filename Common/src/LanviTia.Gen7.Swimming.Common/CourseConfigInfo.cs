namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Sent when a course's configuration changes; the description is shown in the status bar.</summary>
    public record CourseConfigInfo
    {
        public string CourseDescription { get; set; }
    }
}
