using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    /// <summary>
    /// What the timer detected on each input of one lane end during a step-response test (e.g. a
    /// pad, a button, or Clear when nothing is plugged in).
    /// </summary>
    public class LaneInputDetectionStatus
    {
        public int LaneNumber { get; set; }

        public TimingEventEnd End { get; set; }

        public TimingEventType DetectedPadInputType { get; set; }

        public TimingEventType DetectedButtonAInputType { get; set; }

        public TimingEventType DetectedButtonBInputType { get; set; }

        public TimingEventType DetectedButtonCInputType { get; set; }

        public TimingEventType DetectedRelayInputType { get; set; }

        public TimingEventType DetectedStartInputType { get; set; }
    }
}
