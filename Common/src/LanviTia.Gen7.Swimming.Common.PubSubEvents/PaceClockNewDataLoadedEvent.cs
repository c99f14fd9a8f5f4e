using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>New pace-clock workout data was loaded on the timer.</summary>
    public class PaceClockNewDataLoadedEvent : PubSubEvent<PaceClockNewDataInfo>
    {
    }
}
