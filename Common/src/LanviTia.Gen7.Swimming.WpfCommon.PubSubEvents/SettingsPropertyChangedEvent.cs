using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>A settings page reports whether it has unsaved changes.</summary>
    public class SettingsPropertyChangedEvent : PubSubEvent<SettingsPropertyChangedEventParameters>
    {
    }
}
