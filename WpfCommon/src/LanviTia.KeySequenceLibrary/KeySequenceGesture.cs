using System.Windows.Input;

namespace LanviTia.KeySequenceLibrary
{
    /// <summary>
    /// A gesture made of several keys pressed one after the other (e.g. Ctrl+K, then D), each within a short time
    /// of the previous one. It matches on the last key of the sequence.
    /// </summary>
    public class KeySequenceGesture : InputGesture
    {
        public static readonly TimeSpan MaxKeyInterval = TimeSpan.FromSeconds(2);

        private readonly Key[] _keys;
        private readonly ModifierKeys _modifiers;
        private int _matched;
        private DateTime _lastKeyTime;

        /// <param name="modifiers">The modifier keys held for every key of the sequence.</param>
        /// <param name="keys">The keys, in the order they are pressed.</param>
        public KeySequenceGesture(ModifierKeys modifiers, params Key[] keys)
        {
            if (keys == null || keys.Length == 0)
            {
                throw new ArgumentException("A key sequence needs at least one key.", nameof(keys));
            }

            _modifiers = modifiers;
            _keys = keys;
            var converter = new KeyConverter();
            var prefix = modifiers == ModifierKeys.None ? string.Empty : new ModifierKeysConverter().ConvertToString(modifiers) + "+";
            DisplayString = string.Join(", ", keys.Select(k => prefix + converter.ConvertToString(k)));
        }

        /// <summary>The sequence as shown to the user, e.g. "Ctrl+K, Ctrl+D".</summary>
        public string DisplayString { get; init; }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            if (inputEventArgs is not KeyEventArgs { IsDown: true } args)
            {
                return false;
            }

            var key = args.Key == Key.System ? args.SystemKey : args.Key;
            if (IsModifierKey(key))
            {
                return false;
            }

            var now = DateTime.UtcNow;
            if (_matched > 0 && now - _lastKeyTime > MaxKeyInterval)
            {
                _matched = 0;
            }

            _lastKeyTime = now;
            if (Keyboard.Modifiers != _modifiers || key != _keys[_matched])
            {
                // A wrong key restarts the sequence, and may itself be its first key.
                _matched = Keyboard.Modifiers == _modifiers && key == _keys[0] ? 1 : 0;
            }
            else
            {
                _matched++;
            }

            if (_matched < _keys.Length)
            {
                return false;
            }

            _matched = 0;
            return true;
        }

        private static bool IsModifierKey(Key key) =>
            key is Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt or Key.LeftShift or Key.RightShift
                or Key.LWin or Key.RWin;
    }
}
