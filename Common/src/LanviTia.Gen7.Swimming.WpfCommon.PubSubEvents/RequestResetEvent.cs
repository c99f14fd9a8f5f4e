using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>The operator asked for a race reset (first press arms, second resets).</summary>
    public class RequestResetEvent : PubSubEvent
    {
    }
}
