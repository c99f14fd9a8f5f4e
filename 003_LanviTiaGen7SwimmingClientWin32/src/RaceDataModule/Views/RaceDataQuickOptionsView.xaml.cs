/*
 * Code-behind of a user control that loads its XAML and, when built with a view model, binds to it
 * through DataContext.
 */
using System.Windows.Controls;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    public partial class RaceDataQuickOptionsView : UserControl
    {
        public RaceDataQuickOptionsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chaining to this() runs InitializeComponent before DataContext is set.
        /// </summary>
        public RaceDataQuickOptionsView(RaceDataQuickOptionsViewModel vm)
            : this()
        {
            DataContext = vm;
        }
    }
}
