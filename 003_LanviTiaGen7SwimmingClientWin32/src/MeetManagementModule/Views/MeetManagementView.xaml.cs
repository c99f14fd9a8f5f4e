/*
 * Code-behind for a WPF user control: the parameterless constructor loads the XAML, and the other
 * one also sets the view model.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views
{
    /// <summary>
    /// Interaction logic for MeetManagementView.xaml
    /// </summary>
    public partial class MeetManagementView : UserControl
    {
        public MeetManagementView()
        {
            InitializeComponent();
        }

        public MeetManagementView(MeetManagementViewModel vm) : this()
        {
            // Child elements inherit this DataContext unless they set their own.
            DataContext = vm;
        }
    }
}
