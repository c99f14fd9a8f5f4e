/*
 * Code-behind for a settings user control built from XAML; Prism's ViewSortHint "AAA" orders it
 * ahead of the "BBB" through "ZZZ" views.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for GeneralSettingsView.xaml
	/// </summary>
	[ViewSortHint("AAA")]
	public partial class GeneralSettingsView : UserControl
	{
		public GeneralSettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before vm becomes the binding source.
		/// </summary>
		public GeneralSettingsView(GeneralSettingsViewModel vm) : this()
		{
			DataContext = vm;
		}
	}
}
