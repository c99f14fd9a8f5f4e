namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>Sent when a course's configuration changes; the description is shown in the status bar.</summary>
    public record CourseConfigInfo
    {
        public CourseConfigInfo()
        {
        }

        public CourseConfigInfo(int courseId, string courseDescription)
        {
            CourseId = courseId;
            CourseDescription = courseDescription;
        }

        public int CourseId { get; set; }

        public string CourseDescription { get; set; }
    }
}
