using LanviTia.Gen7.Swimming.Common.OtherModels;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>A batch of input (ADC) value changes streamed by the timer.</summary>
    public record AdcStreamValuesEventInfo
    {
        public AdcStreamValuesEventInfo()
        {
        }

        public AdcStreamValuesEventInfo(int courseId, List<AdcChangedEventInfo> events)
        {
            CourseId = courseId;
            Events = events ?? new List<AdcChangedEventInfo>();
        }

        public int CourseId { get; set; }
        public List<AdcChangedEventInfo> Events { get; set; } = new();
    }
}
