using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The timer's current event and heat changed.</summary>
    public class CurrentEventHeatChangedEvent : PubSubEvent<CurrentEventHeatChangeEventInfo>
    {
    }
}
