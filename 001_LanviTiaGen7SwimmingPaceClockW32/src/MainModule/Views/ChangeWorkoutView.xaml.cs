using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.PaceClockW32.MainModule.Views
{
    /// <summary>
    /// Interaction logic for ChangeWorkoutView.xaml
    /// </summary>
    public partial class ChangeWorkoutView : UserControl
    {
        /// <summary>
        /// This only loads the XAML; the dialog service sets ChangeWorkoutViewModel as its DataContext.
        /// </summary>
        public ChangeWorkoutView() => InitializeComponent();
    }
}
