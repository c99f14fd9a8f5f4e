using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>A firmware update run is starting.</summary>
    public class FirmwareUpdatingEvent : PubSubEvent
    {
    }
}
