using LanviTia.Gen7.Swimming.Common.Helpers;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The stored results of a heat changed on the timer.</summary>
    public class SavedRaceUpdatedEvent : PubSubEvent<SavedRaceUpdatedEventInfo>
    {
    }
}
