/*
 * Code-behind for the keyboard shortcuts control that only loads its XAML.
 */
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views
{
    public partial class KeyboardShortcutsView : UserControl
    {
        public KeyboardShortcutsView() => InitializeComponent();
    }
}
