/*
 * Code-behind for the Speedlight test results user control; it only loads its XAML and sets no
 * DataContext itself.
 */
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Views
{
    /// <summary>
    /// Interaction logic for SpeedlightTestResultsView.xaml
    /// </summary>
    public partial class SpeedlightTestResultsView : UserControl
    {
        public SpeedlightTestResultsView()
        {
            InitializeComponent();
        }
    }
}
