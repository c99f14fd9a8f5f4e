using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Input (ADC) values streamed by the timer.</summary>
    public class AdcStreamValuesEvent : PubSubEvent<AdcStreamValuesEventInfo>
    {
    }
}
