/*
 * Code-behind for a WPF user control that only builds its XAML layout, so no data context is
 * assigned here.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views
{
    /// <summary>
    /// Interaction logic for AddEditTeamView.xaml
    /// </summary>
    public partial class AddEditTeamView : UserControl
    {
        public AddEditTeamView()
        {
            InitializeComponent();
        }
    }
}
