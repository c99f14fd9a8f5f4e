/*
 * Code-behind for the diagnostics toolbar; the view-model constructor chains to the XAML-loading
 * one, then binds the view model.
 */
using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Views
{
    /// <summary>
    /// Interaction logic for DiagnosticsToolBar.xaml
    /// </summary>
    public partial class DiagnosticsToolBar
    {
        public DiagnosticsToolBar()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() loads the XAML before DataContext is assigned.
        /// </summary>
        public DiagnosticsToolBar(DiagnosticsToolBarViewModel vm) : this()
        {
            DataContext = vm;
        }
    }
}
