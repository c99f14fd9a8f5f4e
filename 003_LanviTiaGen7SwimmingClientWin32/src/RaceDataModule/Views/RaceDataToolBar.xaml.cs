/*
 * Code-behind of the race data toolbar: it loads its XAML, takes an optional view model as
 * DataContext, and opens a button's context menu on a normal click, placed beside that button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public partial class RaceDataToolBar : UserControl
    {
        public RaceDataToolBar()
        {
            InitializeComponent();
        }

        public RaceDataToolBar(RaceDataToolBarViewModel vm)
            : this()
        {
            DataContext = vm;
        }

        private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
        {
            // The handler expects its sender to be a FlatButton that carries a ContextMenu.
            WpfHelpers.Controls.FlatButton btn = sender as WpfHelpers.Controls.FlatButton;
            btn.ContextMenu.PlacementTarget = btn;
            // With these values a 40×30 button gets a horizontal offset of 40 and a vertical
            // offset of 15.
            btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
            btn.ContextMenu.HorizontalOffset = btn.ActualWidth;
            btn.ContextMenu.VerticalOffset = btn.ActualHeight / 2;
            btn.ContextMenu.IsOpen = true;
            // Marking the click handled stops it from bubbling to parent elements.
            e.Handled = true;
        }
    }
}
