using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public partial class EditSplitTimeView : UserControl
    {
        public EditSplitTimeView()
        {
            this.InitializeComponent();
        }

        private void EditSplitTimeView_OnLoaded(object sender, RoutedEventArgs e)
        {
            FocusManager.SetFocusedElement(this, TimeSpanTextBox);
        }
    }
}
