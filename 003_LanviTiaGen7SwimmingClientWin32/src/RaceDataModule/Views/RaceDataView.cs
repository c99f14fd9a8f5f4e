using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using Binding = System.Windows.Data.Binding;
using Control = System.Windows.Controls.Control;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using MouseEventHandler = System.Windows.Input.MouseEventHandler;
using MouseWheelEventArgs = System.Windows.Input.MouseWheelEventArgs;
using StackPanel = System.Windows.Controls.StackPanel;
using Window = System.Windows.Window;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Views
{
    /// <summary>
    /// Interaction logic for RaceDataView.xaml
    /// </summary>
    public class RaceDataView : UserControl, IComponentConnector, IStyleConnector
    {
        private double _treeViewHorizScrollPos;

        private bool _treeViewResetHorizScroll;

        private ScrollViewer _treeViewScrollViewer;

        internal RaceDataView RaceDataViewControl;

        internal DockPanel SessionDetails;

        internal DockPanel LoadingDetails;

        internal DockPanel EventDetails;

        internal DockPanel RaceDetails;

        internal Grid Grid;

        internal Rectangle LaneArrowUp;

        internal Rectangle LaneArrowDown;

        internal TreeView SessionsTree;

        internal VisualStateGroup EventRaceStates;

        internal VisualState ShowEventDetails;

        internal VisualState ShowRaceDetails;

        internal VisualState ShowSessionDetails;

        internal VisualState NoDetails;

        internal VisualState ShowLoadingDetails;

        private bool _contentLoaded;

        public RaceDataView()
        {
            this.InitializeComponent();
        }

        public RaceDataView(RaceDataViewModel viewModel)
            : this()
        {
            this.DataContext = viewModel;
        }

        private void Border1_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }
            if (sender is Border border)
            {
                ContextMenu menu = border.ContextMenu;
                menu.PlacementTarget = border;
                menu.IsOpen = true;
                e.Handled = true;
            }
        }

        private void Border1_OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left)
            {
                return;
            }
            e.Handled = true;
        }

        private void SplitsScrollView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            e.Handled = true;
        }

        private void TreeViewItemRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            if (_treeViewScrollViewer == null)
            {
                _treeViewScrollViewer = SessionsTree.Template.FindName("_tv_scrollviewer_", SessionsTree) as ScrollViewer;
                if (_treeViewScrollViewer != null)
                {
                    _treeViewScrollViewer.ScrollChanged += TreeViewScrollViewerScrollChanged;
                }
            }
            _treeViewResetHorizScroll = true;
            if (_treeViewScrollViewer != null)
            {
                _treeViewHorizScrollPos = _treeViewScrollViewer.HorizontalOffset;
            }
        }

        private void TreeViewScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (_treeViewResetHorizScroll)
            {
                _treeViewScrollViewer.ScrollToHorizontalOffset(_treeViewHorizScrollPos);
            }
            _treeViewResetHorizScroll = false;
        }

        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        [DebuggerNonUserCode]
        public void InitializeComponent()
        {
            if (this._contentLoaded)
            {
                return;
            }
            this._contentLoaded = true;
            Uri resourceLocator = new Uri("/Gen7Swimming;component/modules/racedatamodule/views/racedataview.xaml", UriKind.Relative);
            Application.LoadComponent(this, resourceLocator);
        }

        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        [DebuggerNonUserCode]
        internal Delegate _CreateDelegate(Type delegateType, string handler)
        {
            return Delegate.CreateDelegate(delegateType, this, handler);
        }

        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        void IComponentConnector.Connect(int connectionId, object target)
        {
            switch (connectionId)
            {
            case 1:
                this.RaceDataViewControl = (RaceDataView)target;
                break;
            case 2:
                this.SessionDetails = (DockPanel)target;
                break;
            case 3:
                this.LoadingDetails = (DockPanel)target;
                break;
            case 4:
                this.EventDetails = (DockPanel)target;
                break;
            case 5:
                this.RaceDetails = (DockPanel)target;
                break;
            case 6:
                this.Grid = (Grid)target;
                break;
            case 7:
                this.LaneArrowUp = (Rectangle)target;
                break;
            case 8:
                this.LaneArrowDown = (Rectangle)target;
                break;
            case 10:
                ((ScrollViewer)target).PreviewMouseWheel += SplitsScrollView_PreviewMouseWheel;
                break;
            case 11:
                this.SessionsTree = (TreeView)target;
                break;
            case 12:
                this.EventRaceStates = (VisualStateGroup)target;
                break;
            case 13:
                this.ShowEventDetails = (VisualState)target;
                break;
            case 14:
                this.ShowRaceDetails = (VisualState)target;
                break;
            case 15:
                this.ShowSessionDetails = (VisualState)target;
                break;
            case 16:
                this.NoDetails = (VisualState)target;
                break;
            case 17:
                this.ShowLoadingDetails = (VisualState)target;
                break;
            default:
                this._contentLoaded = true;
                break;
            }
        }

        [GeneratedCode("PresentationBuildTasks", "9.0.18.0")]
        [DebuggerNonUserCode]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        void IStyleConnector.Connect(int connectionId, object target)
        {
            if (connectionId == 9)
            {
                ((Border)target).MouseDown += Border1_OnMouseDown;
                ((Border)target).MouseUp += Border1_OnMouseUp;
            }
        }
    }
}
