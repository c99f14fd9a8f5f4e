/*
 * Code-behind for a user control that, once it has loaded, puts keyboard focus in the home score
 * text box through ControlzEx's KeyboardNavigationEx.
 */
using ControlzEx;
using System.Windows;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
    /// <summary>
    /// Defines the interaction logic for SetTeamScoresView.xaml
    /// </summary>
    public partial class SetTeamScoresView : UserControl
    {
        public SetTeamScoresView()
        {
            InitializeComponent();

            Loaded += (o, e) =>
            {
                KeyboardNavigationEx.Focus(HomeScoreTextBox);
            };
        }
    }
}
