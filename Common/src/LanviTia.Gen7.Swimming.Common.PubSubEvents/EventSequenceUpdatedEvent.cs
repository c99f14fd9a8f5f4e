using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>A session's event sequence changed on the timer.</summary>
    public class EventSequenceUpdatedEvent : PubSubEvent<EventSequenceUpdatedEventInfo>
    {
    }
}
