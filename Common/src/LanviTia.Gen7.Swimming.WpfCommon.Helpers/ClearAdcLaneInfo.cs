/*
 * Carries a course, a pool end and a lane number as the single argument of
 * HubTimerClient.ClearAdcLaneAsync. It can be built with all three values, or built empty and
 * filled through its settable properties.
 */
using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>Clears the latched input values of one lane end.</summary>
    public record ClearAdcLaneInfo
    {
        public ClearAdcLaneInfo()
        {
        }

        public ClearAdcLaneInfo(int courseId, TimingEventEnd end, int laneNumber)
        {
            CourseId = courseId;
            End = end;
            LaneNumber = laneNumber;
        }

        public int CourseId { get; set; }
        public TimingEventEnd End { get; set; }
        public int LaneNumber { get; set; }
    }
}
