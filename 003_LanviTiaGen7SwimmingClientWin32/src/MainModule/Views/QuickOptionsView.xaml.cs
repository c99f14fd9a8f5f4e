/*
 * Code-behind for the quick options panel; it only loads its XAML and, when built with a
 * QuickOptionsViewModel, uses it as DataContext.
 */
using System.Windows.Controls;

using LanviTia.Gen7.Swimming.ClientWin32.MainModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
	/// <summary>
	/// Interaction logic for QuickOptionsView.xaml
	/// </summary>
	public partial class QuickOptionsView : UserControl
	{
		#region Constructors
		public QuickOptionsView()
		{
			InitializeComponent();
		}

		public QuickOptionsView(QuickOptionsViewModel vm) : this()
		{
			DataContext = vm;
		}
		#endregion
	}
}
