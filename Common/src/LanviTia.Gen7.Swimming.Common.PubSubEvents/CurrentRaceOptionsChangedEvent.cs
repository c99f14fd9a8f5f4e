using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The race options in force on the timer changed.</summary>
    public class CurrentRaceOptionsChangedEvent : PubSubEvent<CurrentRaceOptionsChangedEventInfo>
    {
    }
}
