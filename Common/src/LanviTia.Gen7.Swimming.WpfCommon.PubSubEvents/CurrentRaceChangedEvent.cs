using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>The current race (heat) changed.</summary>
    public class CurrentRaceChangedEvent : PubSubEvent<SwimHeat>
    {
    }
}
