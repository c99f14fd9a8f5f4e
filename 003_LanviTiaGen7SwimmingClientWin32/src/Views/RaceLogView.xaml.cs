/*
 * A code-behind window that only loads the race log view's XAML layout.
 */
using MahApps.Metro.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.Views;

public partial class RaceLogView : MetroWindow
{
    public RaceLogView()
    {
        InitializeComponent();
    }
}
