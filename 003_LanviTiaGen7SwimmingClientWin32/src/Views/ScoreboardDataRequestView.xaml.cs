/*
 * Code-behind for the scoreboard data request view. The second constructor loads the XAML first
 * and then sets the given ScoreboardDataRequestViewModel as its DataContext.
 */
using System.Windows.Controls;

using LanviTia.Gen7.Swimming.ClientWin32.ViewModels;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views
{
    /// <summary>
    /// Interaction logic for ScoreboardDataRequestView.xaml
    /// </summary>
    public partial class ScoreboardDataRequestView
    {
        public ScoreboardDataRequestView() => InitializeComponent();

        public ScoreboardDataRequestView(ScoreboardDataRequestViewModel vm) : this() => DataContext = vm;
    }
}
