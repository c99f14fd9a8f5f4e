using LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.ViewModels;
using Prism;
using Prism.Regions;
using System;
using System.Windows.Controls;

namespace LanviTia.Gen7.Swimming.ClientWin32.DiagnosticsModule.Views
{
    /// <summary>
    /// Interaction logic for InputStatusView.xaml
    /// </summary>
    [ViewSortHint("AAA")]
    public partial class InputStatusView : UserControl, IActiveAware
    {
        private bool _isActive;

        /// <summary>
        /// ViewSortHint "AAA" sorts this tab ahead of views with higher hints in its region.
        /// </summary>
        public InputStatusView()
        {
            InitializeComponent();
        }

        public InputStatusView(InputStatusViewModel vm) : this()
        {
            DataContext = vm;
        }

        /// <summary>
        /// Starts with an empty handler so raising it needs no null check.
        /// </summary>
        public event EventHandler IsActiveChanged = (a, b) => { };

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                // Activation is forwarded to the view model only when the DataContext is also
                // IActiveAware, then the change is raised.
                _isActive = value;
                var activeAware = DataContext as IActiveAware;
                if (activeAware != null) activeAware.IsActive = value;
                IsActiveChanged(this, EventArgs.Empty);
            }
        }
    }
}
