/*
 * Code-behind for a WPF user control whose only logic is loading the layout its XAML defines when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views
{
    /// <summary>
    /// Interaction logic for AddEditAthleteView.xaml
    /// </summary>
    public partial class AddEditAthleteView : UserControl
    {
        public AddEditAthleteView()
        {
            InitializeComponent();
        }
    }
}
