/*
 * Code-behind whose constructor only builds the session view's XAML-defined controls, adding no
 * logic of its own.
 */
using System.Windows.Controls;


namespace LanviTia.Gen7.Swimming.ClientWin32.MainModule.Views
{
    /// <summary>
    /// Interaction logic for CreateOrSelectSessionView.xaml
    /// </summary>
    public partial class CreateOrSelectSessionView
    {
        public CreateOrSelectSessionView()
        {
            InitializeComponent();
        }

    }
}
