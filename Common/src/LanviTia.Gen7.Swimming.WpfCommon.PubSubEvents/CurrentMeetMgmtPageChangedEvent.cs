using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Another meet-management page is shown; the payload is its header.</summary>
    public class CurrentMeetMgmtPageChangedEvent : PubSubEvent<string>
    {
    }
}
