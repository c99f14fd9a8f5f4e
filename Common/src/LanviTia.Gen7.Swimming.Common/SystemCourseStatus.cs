namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>The courses (pools) of the timer system and how many can run at once.</summary>
    public record SystemCourseStatus
    {
        public List<CourseStatus> CourseStatus { get; set; } = new();
        public int MaxSimultaneousCourses { get; set; }
    }
}
