/*
 * Code-behind of the race data view. A left click on a lane border opens that border's context
 * menu, and the splits scroller turns the mouse wheel into horizontal scrolling. The sessions tree
 * keeps its horizontal scroll position when an item is brought into view. That works in two steps:
 * the bring-into-view request records the current horizontal offset and raises a flag, then the
 * next ScrollChanged of the tree's ScrollViewer restores that offset and clears the flag, so only
 * the vertical movement remains.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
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
    public partial class RaceDataView : UserControl
    {
        private double _treeViewHorizScrollPos;

        private bool _treeViewResetHorizScroll;

        /// <summary>
        /// Found on the first bring-into-view request by its part name in the tree's template;
        /// ScrollChanged is attached once, when it is first found.
        /// </summary>
        private ScrollViewer _treeViewScrollViewer;

        public RaceDataView()
        {
            InitializeComponent();
        }

        public RaceDataView(RaceDataViewModel viewModel)
            : this()
        {
            DataContext = viewModel;
        }

        private void LaneBorder_OnMouseDown(object sender, MouseButtonEventArgs e)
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

        /// <summary>
        /// Only the left button's mouse-up is marked handled, matching the mouse-down that opened
        /// the menu; other buttons pass through.
        /// </summary>
        private void LaneBorder_OnMouseUp(object sender, MouseButtonEventArgs e)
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
            // Subtracting Delta scrolls right when the wheel turns down: one notch down (Delta
            // -120) moves an offset of 200 to 320.
            scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - e.Delta);
            // Handling the preview event keeps the wheel from also scrolling vertically.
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
            // If no ScrollViewer was found, ScrollChanged is never attached, so this flag has no
            // effect.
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
            // Cleared after every scroll change, so only the first change after a request is
            // undone horizontally.
            _treeViewResetHorizScroll = false;
        }
    }
}
