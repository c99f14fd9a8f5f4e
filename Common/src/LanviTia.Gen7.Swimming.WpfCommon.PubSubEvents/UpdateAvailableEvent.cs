using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Whether a software update is available.</summary>
    public class UpdateAvailableEvent : PubSubEvent<bool>
    {
    }
}
