using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Settings changed; the payload names what changed (e.g. "Theme") or is null for all.</summary>
    public class SettingsChangedEvent : PubSubEvent<string>
    {
    }
}
