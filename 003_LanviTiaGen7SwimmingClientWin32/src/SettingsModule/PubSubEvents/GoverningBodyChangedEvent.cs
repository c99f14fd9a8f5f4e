using LanviTia.Gen7.Swimming.Common.Enums;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.PubSubEvents
{
    /// <summary>
    /// Fires when the user selects their preferred governing body
    /// </summary>
    public class GoverningBodyChangedEvent : PubSubEvent<GoverningBody>
    {
    }
}
