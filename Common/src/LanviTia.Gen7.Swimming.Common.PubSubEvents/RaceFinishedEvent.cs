using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The race finished (or went back to running).</summary>
    public class RaceFinishedEvent : PubSubEvent<RaceFinishedEventInfo>
    {
    }
}
