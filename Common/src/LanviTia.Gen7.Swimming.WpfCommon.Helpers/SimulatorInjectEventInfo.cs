using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>An input change (touch, button, relay) injected by the simulator, with its mm clock time.</summary>
    public record SimulatorInjectEventInfo
    {
        public SimulatorInjectEventInfo()
        {
        }

        public SimulatorInjectEventInfo(int laneNumber, TimingEventEnd end, TimingEventType eventType, bool sensorState, TimeSpan mmClockTime, int courseId)
        {
            LaneNumber = laneNumber;
            End = end;
            EventType = eventType;
            SensorState = sensorState;
            MmClockTime = mmClockTime;
            CourseId = courseId;
        }

        public int LaneNumber { get; set; }
        public TimingEventEnd End { get; set; }
        public TimingEventType EventType { get; set; }
        public bool SensorState { get; set; }
        public TimeSpan MmClockTime { get; set; }
        public int CourseId { get; set; }
    }
}
