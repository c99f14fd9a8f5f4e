using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>The course this client works on changed.</summary>
    public class CourseIdChangedEvent : PubSubEvent<int>
    {
    }
}
