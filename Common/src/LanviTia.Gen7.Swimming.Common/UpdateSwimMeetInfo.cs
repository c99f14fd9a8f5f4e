using LanviTia.Gen7.Swimming.Common.DatabaseModels;

namespace LanviTia.Gen7.Swimming.Common
{
    /// <summary>A meet whose title, dates, governing body or archive flag were edited.</summary>
    public record UpdateSwimMeetInfo
    {
        public UpdateSwimMeetInfo()
        {
        }

        public UpdateSwimMeetInfo(int courseId, SwimMeet swimMeet)
        {
            CourseId = courseId;
            SwimMeet = swimMeet;
        }

        public int CourseId { get; set; }
        public SwimMeet SwimMeet { get; set; }
    }
}
