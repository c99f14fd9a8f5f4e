/*
 * Code-behind for a WPF user control whose constructor just builds it from XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for EditLaneMappingsView.xaml
	/// </summary>
	public partial class EditLaneMappingsView : UserControl
	{

		public EditLaneMappingsView()
		{
			InitializeComponent();
		}
	}
}
