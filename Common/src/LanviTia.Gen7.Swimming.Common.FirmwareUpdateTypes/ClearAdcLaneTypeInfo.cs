using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes
{
    /// <summary>Clears the readings of one input type of one lane in the input diagnostics.</summary>
    public record ClearAdcLaneTypeInfo
    {
        public ClearAdcLaneTypeInfo()
        {
        }

        public ClearAdcLaneTypeInfo(int courseId, TimingEventEnd end, short lane, TimingEventType type)
        {
            CourseId = courseId;
            End = end;
            Lane = lane;
            Type = type;
        }

        public int CourseId { get; set; }

        public TimingEventEnd End { get; set; }

        public short Lane { get; set; }

        public TimingEventType Type { get; set; }
    }
}
