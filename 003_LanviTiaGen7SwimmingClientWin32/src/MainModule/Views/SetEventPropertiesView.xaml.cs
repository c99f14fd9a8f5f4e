using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
	/// <summary>
	/// Interaction logic for SetEventPropertiesView.xaml
	/// </summary>
	public partial class SetEventPropertiesView : UserControl
	{
		public SetEventPropertiesView()
		{
			// Only loads the XAML; any DataContext comes from elsewhere.
			InitializeComponent();
		}
	}
}
