/*
 * Code-behind for a settings user control built from XAML; Prism's ViewSortHint "BBB" orders it
 * after the "AAA" view and before the "CCC" view.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for TimingSettingsView.xaml
	/// </summary>
	[ViewSortHint("BBB")]
	public partial class TimingSettingsView : UserControl
	{
		public TimingSettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before vm becomes the binding source.
		/// </summary>
		public TimingSettingsView(TimingSettingsViewModel vm) : this()
		{
			DataContext = vm;
		}
	}
}
