/*
 * Code-behind of a user control whose only logic moves keyboard focus to its time box once the
 * control has loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public partial class EditSplitTimeView : UserControl
    {
        public EditSplitTimeView()
        {
            InitializeComponent();
        }

        private void EditSplitTimeView_OnLoaded(object sender, RoutedEventArgs e)
        {
            // SetFocusedElement sets logical focus inside this control's focus scope.
            FocusManager.SetFocusedElement(this, TimeSpanTextBox);
        }
    }
}
