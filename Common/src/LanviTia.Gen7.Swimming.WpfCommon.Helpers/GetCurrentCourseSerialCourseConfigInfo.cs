/*
 * Wraps a course id as the single argument of HubTimerClient.GetCurrentSerialCourseConfigAsync,
 * whose answer from the timer is an int.
 */
namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>Asks which serial course configuration a course uses.</summary>
    public record GetCurrentCourseSerialCourseConfigInfo
    {
        public GetCurrentCourseSerialCourseConfigInfo()
        {
        }

        public GetCurrentCourseSerialCourseConfigInfo(int courseId)
        {
            CourseId = courseId;
        }

        public int CourseId { get; set; }
    }
}
