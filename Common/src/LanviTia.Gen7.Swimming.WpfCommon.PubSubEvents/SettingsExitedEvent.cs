using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Settings were left (true) or entered (false).</summary>
    public class SettingsExitedEvent : PubSubEvent<bool>
    {
    }
}
