using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>The licence (its features) changed.</summary>
    public class LicenseChangedEvent : PubSubEvent
    {
    }
}
