/*
 * Code-behind whose constructor does nothing beyond building the meet view's XAML-defined layout.
 */
using System.Windows;
using System.Windows.Controls;


namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
    /// <summary>
    /// Interaction logic for CreateOrSelectMeetView.xaml
    /// </summary>
    public partial class CreateOrSelectMeetView
    {
        public CreateOrSelectMeetView()
        {
            InitializeComponent();
        }

    }
}
