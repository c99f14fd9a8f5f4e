using System.Windows.Input;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Registers a key binding (or key sequence) with the shell window.</summary>
    public class KeySequenceRegistrationEvent : PubSubEvent<InputBinding>
    {
    }
}
