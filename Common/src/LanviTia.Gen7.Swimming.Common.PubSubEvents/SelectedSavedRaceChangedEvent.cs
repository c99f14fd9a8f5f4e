using LanviTia.Gen7.Swimming.Common.DatabaseModels;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Another saved heat (or none) was selected in the race data view.</summary>
    public class SelectedSavedRaceChangedEvent : PubSubEvent<SwimHeat>
    {
    }
}
