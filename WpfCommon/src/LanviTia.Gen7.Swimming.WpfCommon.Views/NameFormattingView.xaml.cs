using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.WpfCommon.Views
{
    /// <summary>The view of NameFormattingViewModel: name order and letter case.</summary>
    public partial class NameFormattingView : UserControl
    {
        public NameFormattingView() => InitializeComponent();
    }
}
