using LanviTia.Gen7.Swimming.WpfCommon.Models;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The timer saw a start while the race was not reset.</summary>
    public class UnexpectedStartEvent : PubSubEvent<UnexpectedStartInfo>
    {
    }
}
