/*
 * Code-behind for the settings user control; it builds itself from XAML and, when given a
 * SettingsViewModel, binds to it.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for SettingsView.xaml
	/// </summary>
	public partial class SettingsView : UserControl
	{

		public SettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before viewModel becomes DataContext.
		/// </summary>
		public SettingsView(SettingsViewModel viewModel) : this()
		{
			DataContext = viewModel;
		}
	}
}
