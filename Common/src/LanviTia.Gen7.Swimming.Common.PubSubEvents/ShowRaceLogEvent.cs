using LanviTia.Gen7.Swimming.WpfCommon.ViewModels;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Shows the log of a race.</summary>
    public class ShowRaceLogEvent : PubSubEvent<RaceLogViewModel>
    {
    }
}
