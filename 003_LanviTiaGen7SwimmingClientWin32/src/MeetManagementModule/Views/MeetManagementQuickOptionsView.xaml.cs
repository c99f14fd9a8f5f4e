/*
 * WPF control code-behind that builds its XAML layout and can optionally take a view model as its
 * DataContext.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.MeetManagementModule.Views
{
    /// <summary>
    /// Interaction logic for MeetManagementQuickOptionsView.xaml
    /// </summary>
    public partial class MeetManagementQuickOptionsView : UserControl
    {
        public MeetManagementQuickOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to this() so InitializeComponent runs before DataContext is assigned to vm.
        /// </summary>
        public MeetManagementQuickOptionsView(MeetManagementQuickOptionsViewModel vm) : this()
        {
            DataContext = vm;
        }
    }
}
