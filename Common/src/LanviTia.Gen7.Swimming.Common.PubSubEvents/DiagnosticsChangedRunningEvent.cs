using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>A diagnostic run started (true) or ended (false).</summary>
    public class DiagnosticsChangedRunningEvent : PubSubEvent<bool>
    {
    }
}
