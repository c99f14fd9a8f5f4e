using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Administrator functions were enabled or disabled.</summary>
    public class EnableAdminEvent : PubSubEvent<bool>
    {
    }
}
