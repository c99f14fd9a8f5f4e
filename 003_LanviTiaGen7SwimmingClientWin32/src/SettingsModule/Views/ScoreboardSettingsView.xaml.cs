/*
 * Code-behind for a settings user control built from XAML; Prism's ViewSortHint "CCC" orders it
 * after the "BBB" view and before the "DDD" view.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for ScoreboardSettingsView.xaml
	/// </summary>
	[ViewSortHint("CCC")]
	public partial class ScoreboardSettingsView : UserControl
	{
		public ScoreboardSettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before vm becomes the binding source.
		/// </summary>
		public ScoreboardSettingsView(ScoreboardSettingsViewModel vm) : this()
		{
			DataContext = vm;
		}
	}
}
