using LanviTia.Gen7.Swimming.Common.Settings;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The settings of a session changed on the timer.</summary>
    public class SessionSettingsChangedEvent : PubSubEvent<SessionSettingsChangedEventInfo>
    {
    }
}
