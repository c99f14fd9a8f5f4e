using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The operator asked for a manual start.</summary>
    public class ManualStartEvent : PubSubEvent<bool>
    {
    }
}
