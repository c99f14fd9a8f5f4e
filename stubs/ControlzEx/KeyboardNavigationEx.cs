// Replacement for the unserved ControlzEx library: gives an element keyboard focus.
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace ControlzEx
{
    public static class KeyboardNavigationEx
    {
        /// <summary>
        /// Focuses the element at once, or, if it cannot take focus yet (not laid out or not
        /// visible), once more after layout.
        /// </summary>
        public static void Focus(UIElement element)
        {
            if (element == null || element.Focus())
            {
                return;
            }

            element.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() => Keyboard.Focus(element)));
        }
    }
}
