/*
 * Code-behind for the unexpected-start resolution control. Its constructor only loads the XAML
 * layout.
 */
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views
{
    /// <summary>
    /// Interaction logic for ResolveUnexpectedStartView.xaml
    /// </summary>
    public partial class ResolveUnexpectedStartView : UserControl
    {
        public ResolveUnexpectedStartView() => InitializeComponent();
    }
}
