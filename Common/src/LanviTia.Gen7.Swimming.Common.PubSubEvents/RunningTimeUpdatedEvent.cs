using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The timer sent the running time of the race.</summary>
    public class RunningTimeUpdatedEvent : PubSubEvent<RunningTimeUpdatedEventInfo>
    {
    }
}
