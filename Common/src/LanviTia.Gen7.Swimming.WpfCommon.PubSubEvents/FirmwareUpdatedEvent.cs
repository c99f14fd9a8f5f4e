using LanviTia.Gen7.Swimming.Common.FirmwareUpdateTypes;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>A firmware update run ended.</summary>
    public class FirmwareUpdatedEvent : PubSubEvent<FirmwareUpdatedEventInfo>
    {
    }
}
