/*
 * Code-behind for a settings user control built from XAML; Prism's ViewSortHint "DDD" orders it
 * after the "CCC" view and before the "EEE" view.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for PrintingSettingsView.xaml
	/// </summary>
	[ViewSortHint("DDD")]
	public partial class PrintingSettingsView : UserControl
	{
		public PrintingSettingsView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before vm becomes the binding source.
		/// </summary>
		public PrintingSettingsView(PrintingSettingsViewModel vm) : this()
		{
			DataContext = vm;
		}
	}
}
