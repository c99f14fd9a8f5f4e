using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Diagnostics were left (true) or entered (false).</summary>
    public class DiagnosticsExitedEvent : PubSubEvent<bool>
    {
    }
}
