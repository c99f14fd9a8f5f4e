using LanviTia.Gen7.Swimming.Common.Extensions;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The status of the current pace-clock workout and its groups changed.</summary>
    public class PaceClockWorkoutStatusChangedEvent : PubSubEvent<PaceClockWorkoutStatus>
    {
    }
}
