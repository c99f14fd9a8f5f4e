using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for SetAllEventsView.xaml
	/// </summary>
	public partial class SetAllEventsView : UserControl
	{
		public SetAllEventsView()
		{
			// Only loads the layout; DataContext is inherited or assigned by the creator.
			InitializeComponent();
		}
	}
}
