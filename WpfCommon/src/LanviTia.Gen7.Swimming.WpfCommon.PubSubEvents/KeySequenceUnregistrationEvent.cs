using System.Windows.Input;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents
{
    /// <summary>Removes a key binding (or key sequence) from the shell window.</summary>
    public class KeySequenceUnregistrationEvent : PubSubEvent<InputBinding>
    {
    }
}
