using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.WpfCommon.Views
{
    /// <summary>The view of CustomInputViewModel: the prompt and a text box, focused when shown.</summary>
    public partial class CustomInputView : UserControl
    {
        public CustomInputView()
        {
            InitializeComponent();
            Loaded += (_, _) =>
            {
                InputBox.Focus();
                InputBox.SelectAll();
            };
        }
    }
}
