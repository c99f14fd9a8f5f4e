/*
 * Code-behind for a settings user control built from XAML; Prism's ViewSortHint "ZZZ" orders it
 * after the views hinted "AAA" through "EEE".
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.ViewModels;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for FirmwareUpdateView.xaml
	/// </summary>
	[ViewSortHint("ZZZ")]
	public partial class FirmwareUpdateView : UserControl
	{
		public FirmwareUpdateView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Chaining to this() loads the XAML before vm becomes the binding source.
		/// </summary>
		public FirmwareUpdateView(FirmwareUpdateViewModel vm) : this()
		{
			DataContext = vm;
		}
	}
}
