using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for ReleaseNotesView.xaml
	/// </summary>
	public partial class ReleaseNotesView : UserControl
	{
		public ReleaseNotesView()
		{
			// Only loads the layout; no view model is set by this constructor.
			InitializeComponent();
		}
	}
}
