/*
 * Main window of the pace clock client: it receives its view model through the constructor and
 * makes it the data context once the XAML has loaded.
 */
using LanviTia.Gen7.Swimming.PaceClockW32.ViewModels;
using MahApps.Metro.Controls;

namespace LanviTia.Gen7.Swimming.PaceClockW32.Views
{
    /// <summary>
    /// Interaction logic for ShellWindow.xaml
    /// </summary>
    public partial class ShellWindow : MetroWindow
    {
        public ShellWindow(ShellWindowViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
