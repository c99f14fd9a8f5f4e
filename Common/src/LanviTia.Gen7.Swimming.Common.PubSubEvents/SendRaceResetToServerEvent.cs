using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>Asks the timer to reset the race.</summary>
    public class SendRaceResetToServerEvent : PubSubEvent<RaceResetEventInfo>
    {
    }
}
