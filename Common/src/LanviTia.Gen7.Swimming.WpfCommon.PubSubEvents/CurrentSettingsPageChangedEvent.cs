using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Another settings page is shown; the payload is its header.</summary>
    public class CurrentSettingsPageChangedEvent : PubSubEvent<string>
    {
    }
}
