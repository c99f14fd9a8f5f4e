using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Asks every open popup to close.</summary>
    public class ClosePopupsEvent : PubSubEvent
    {
    }
}
