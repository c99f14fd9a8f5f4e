using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views;
/// <summary>
/// Interaction logic for ReplayLogView.xaml
/// </summary>
public partial class ReplayLogView : UserControl
{
	#region Constructors
	public ReplayLogView()
	{
		// Has no view-model constructor, so its DataContext comes from elsewhere.
		InitializeComponent();
	}
	#endregion
}
