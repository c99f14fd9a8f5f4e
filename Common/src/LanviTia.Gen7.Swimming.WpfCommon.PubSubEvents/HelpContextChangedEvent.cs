using LanviTia.Gen7.Swimming.WpfCommon.Helpers;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>A screen's help texts came into view or left it.</summary>
    public class HelpContextChangedEvent : PubSubEvent<HelpContextChangedEventArgs>
    {
    }
}
