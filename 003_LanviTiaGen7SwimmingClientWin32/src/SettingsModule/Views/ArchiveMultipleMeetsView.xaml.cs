/*
 * Code-behind for a WPF user control; constructing it runs InitializeComponent, which builds the
 * control from its XAML markup.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.Common;
using Process = System.Diagnostics.Process;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for ArchiveMultipleMeetsView.xaml
	/// </summary>
	public partial class ArchiveMultipleMeetsView : UserControl
	{
		public ArchiveMultipleMeetsView()
		{
			InitializeComponent();
		}
	}
}
