using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The timer cleared the latched input values.</summary>
    public class AdcClearValuesEvent : PubSubEvent<AdcClearValuesEventInfo>
    {
    }
}
