/*
 * Code-behind for a settings user control built from XAML; Prism's ViewSortHint "EEE" orders it
 * after the "DDD" view and before the "ZZZ" view.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for SessionSettingsView.xaml
	/// </summary>
	[ViewSortHint("EEE")]
	public partial class SessionSettingsView : UserControl
	{
		public SessionSettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before vm becomes the binding source.
		/// </summary>
		public SessionSettingsView(SessionSettingsViewModel vm) : this()
		{
			DataContext = vm;
		}
	}
}
