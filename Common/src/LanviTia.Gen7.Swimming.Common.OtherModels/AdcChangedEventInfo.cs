using LanviTia.Gen7.Swimming.Common.Enums;

namespace LanviTia.Gen7.Swimming.Common.OtherModels
{
    /// <summary>
    /// One input (ADC) reading streamed by the timer. The lane byte carries the end in bit 7
    /// (set for the far end); lane 0 is a start node and 127 the timer's start input. On a serial
    /// backplane Address is the node's bus address.
    /// </summary>
    public record AdcChangedEventInfo
    {
        public AdcChangedEventInfo()
        {
        }

        public AdcChangedEventInfo(int courseId, byte laneNumber, TimingEventType messageType, byte newValue,
                                   InputState state, int address)
        {
            CourseId = courseId;
            LaneNumber = laneNumber;
            MessageType = messageType;
            NewValue = newValue;
            State = state;
            Address = address;
        }

        public int CourseId { get; set; }

        public byte LaneNumber { get; set; }

        /// <summary>Which input of the lane the reading is for.</summary>
        public TimingEventType MessageType { get; set; }

        /// <summary>The raw reading, 0-255.</summary>
        public byte NewValue { get; set; }

        public InputState State { get; set; }

        public int Address { get; set; }
    }
}
