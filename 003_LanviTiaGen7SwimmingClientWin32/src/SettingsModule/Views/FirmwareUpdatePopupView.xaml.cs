/*
 * Code-behind for a WPF user control whose constructor only builds it from XAML; no view model is
 * attached here.
 */
namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	using System.Windows.Controls;
	using Prism.Regions;

	/// <summary>
	/// Interaction logic for FirmwareUpdatePopupView.xaml
	/// </summary>
	public partial class FirmwareUpdatePopupView : UserControl 
	{
		public FirmwareUpdatePopupView()
		{
			InitializeComponent();
		}
	}
}
