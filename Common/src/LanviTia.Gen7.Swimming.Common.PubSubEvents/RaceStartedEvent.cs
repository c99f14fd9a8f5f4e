using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The timer started a race.</summary>
    public class RaceStartedEvent : PubSubEvent<RaceStartedEventInfo>
    {
    }
}
