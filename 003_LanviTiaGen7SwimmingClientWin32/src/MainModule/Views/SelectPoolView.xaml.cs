using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
	/// <summary>
	/// Interaction logic for SelectPoolView.xaml
	/// </summary>
	public partial class SelectPoolView : UserControl
	{
		public SelectPoolView()
		{
			// Only the XAML is loaded here, with no DataContext set.
			InitializeComponent();
		}
	}
}
