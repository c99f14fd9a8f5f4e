/*
 * Toolbar control built from XAML whose click handler opens a button's context menu beside that
 * button.
 */
using System.Windows;
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for SettingsToolBar.xaml
	/// </summary>
	public partial class SettingsToolBar : UserControl
	{
		public SettingsToolBar()
		{
			InitializeComponent();
		}

		public SettingsToolBar(SettingsToolBarViewModel vm) : this()
		{
			DataContext = vm;
		}

		/// <summary>
		/// Relies on sender being a FlatButton with a ContextMenu; e.g. a 40x30 button opens its
		/// menu 40 px left and 18 px below its top-left corner.
		/// </summary>
		private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
		{
			LanviTia.WpfHelpers.Controls.FlatButton btn = sender as LanviTia.WpfHelpers.Controls.FlatButton;
			// With Relative placement the offsets below are measured from the button's top-left
			// corner.
			btn.ContextMenu.PlacementTarget = btn;
			btn.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Relative;
			btn.ContextMenu.HorizontalOffset = -btn.ActualWidth;
			btn.ContextMenu.VerticalOffset = btn.ActualHeight * .6;
			btn.ContextMenu.IsOpen = true;
			// Marking the event handled stops the routed click from bubbling to parent elements.
			e.Handled = true;
		}
	}
}
