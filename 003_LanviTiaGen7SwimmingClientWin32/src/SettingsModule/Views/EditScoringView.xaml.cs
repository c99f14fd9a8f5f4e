using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.Views
{
	/// <summary>
	/// Interaction logic for EditScoringView.xaml
	/// </summary>
	public partial class EditScoringView : UserControl
	{
		public EditScoringView()
		{
			// Only loads the layout; no view model is set by this constructor.
			InitializeComponent();
		}
	}
}
