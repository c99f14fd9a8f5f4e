using Prism.Events;

namespace LanviTia.Gen7.Swimming.Common.PubSubEvents
{
    /// <summary>The course configuration of the timer changed.</summary>
    public class CourseConfigChangedEvent : PubSubEvent<CourseConfigInfo>
    {
    }
}
