/*
 * WPF toolbar code-behind that builds its XAML layout and, through the second constructor, binds a
 * supplied view model.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views
{
    /// <summary>
    /// Interaction logic for MeetManagementToolBar.xaml
    /// </summary>
    public partial class MeetManagementToolBar : UserControl
    {
        public MeetManagementToolBar()
        {
            InitializeComponent();
        }

        public MeetManagementToolBar(MeetManagementToolBarViewModel vm) : this()
        {
            // Bindings declared in the XAML resolve against this view model.
            DataContext = vm;
        }
    }
}
