/*
 * Code-behind for the node info view, which Prism's sort hint "BBB" places among sibling views in
 * a region; the view-model constructor loads the XAML, then binds.
 */
using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.ViewModels;
using LanviTia.Gen7.Swimming.Common.ViewModels;
using Prism.Regions;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Views
{
    /// <summary>
    /// Interaction logic for NodeInfoView.xaml
    /// </summary>
    [ViewSortHint("BBB")]
    public partial class NodeInfoView
    {
        private bool _isActive;

        public NodeInfoView()
        {
            InitializeComponent();
        }

        public NodeInfoView(NodeInfoViewModel vm) : this()
        {
            DataContext = vm;
        }
    }
}
