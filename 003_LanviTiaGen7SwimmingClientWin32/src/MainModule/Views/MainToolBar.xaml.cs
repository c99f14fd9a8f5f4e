/*
 * Toolbar code-behind; the view-model constructor chains to the parameterless one, so the controls
 * exist before DataContext is assigned.
 */
using System.Windows;
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;


namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
    /// <summary>
    /// Interaction logic for MainToolBar.xaml
    /// </summary>
    public partial class MainToolBar
    {
        public MainToolBar()
        {
            InitializeComponent();
        }

        public MainToolBar(MainToolBarViewModel vm):this()
        {
            // From here, bindings declared in the XAML resolve against vm.
            DataContext = vm;
        }
    }
}
