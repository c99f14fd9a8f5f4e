using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The timer reset the race.</summary>
    public class RaceResetEvent : PubSubEvent<RaceResetEventInfo>
    {
    }
}
