using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>The client connected (or reconnected) to the timer and has read what the timer tells about itself.</summary>
    public class TimerConnectedEvent : PubSubEvent
    {
    }
}
