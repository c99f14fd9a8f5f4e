using System.Windows.Input;

namespace LanviTia.KeySequenceLibrary
{
    /// <summary>
    /// An input binding that runs its command when its key sequence has been typed.
    /// </summary>
    public class KeySequenceBinding : InputBinding
    {
        public KeySequenceBinding(ICommand command, KeySequenceGesture gesture)
            : base(command, gesture)
        {
        }
    }
}
