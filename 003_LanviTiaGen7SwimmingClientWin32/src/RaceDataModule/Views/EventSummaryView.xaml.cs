/*
 * Code-behind of a user control that only loads its XAML markup.
 */
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public partial class EventSummaryView : UserControl
    {
        public EventSummaryView()
        {
            InitializeComponent();
        }
    }
}
