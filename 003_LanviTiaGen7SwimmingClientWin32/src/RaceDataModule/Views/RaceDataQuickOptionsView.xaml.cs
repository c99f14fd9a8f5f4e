using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public partial class RaceDataQuickOptionsView : UserControl
    {
        public RaceDataQuickOptionsView()
        {
            this.InitializeComponent();
        }

        public RaceDataQuickOptionsView(RaceDataQuickOptionsViewModel vm)
            : this()
        {
            this.DataContext = vm;
        }
    }
}
