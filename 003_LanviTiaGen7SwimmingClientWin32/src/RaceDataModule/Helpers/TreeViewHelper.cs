/*
 * Attached property that makes a TreeView's selected item bindable. Setting the property on a
 * TreeView hooks SelectedItemChanged, and that handler writes each new selection back into the
 * property. Every change of the property marks the new node view model as selected and collapses
 * top-level nodes that do not hold it. Selection therefore flows from the tree into bindings, and
 * a value set from a binding is shown through the node's IsSelected flag.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.ViewModels;
using LanviTia.WpfHelpers;

namespace LanviTia.Gen7.Swimming.ClientWin32.RaceDataModule.Helpers
{
    public class TreeViewHelper
    {
        public static readonly DependencyProperty TreeViewSelectedItemProperty =
            DependencyProperty.RegisterAttached("TreeViewSelectedItem", typeof(object), typeof(TreeViewHelper),
                new PropertyMetadata(new object(), new PropertyChangedCallback(TreeViewSelectedItemChanged)));

        public static object GetTreeViewSelectedItem(DependencyObject obj)
        {
            return obj.GetValue(TreeViewSelectedItemProperty);
        }

        public static void SetTreeViewSelectedItem(DependencyObject obj, object value)
        {
            obj.SetValue(TreeViewSelectedItemProperty, value);
        }

        private static void treeView_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Writing the property back runs TreeViewSelectedItemChanged again, which re-hooks the
            // handler and reapplies the collapse rules.
            SetTreeViewSelectedItem(sender as TreeView, e.NewValue);
        }

        private static void TreeViewSelectedItemChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            //do nothing if it is not a treeview
            if (!(sender is TreeView treeView))
            {
                return;
            }

            //unregister in case there is already a binding established
            treeView.SelectedItemChanged -= new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);

            //register selected item
            treeView.SelectedItemChanged += new RoutedPropertyChangedEventHandler<object>(treeView_SelectedItemChanged);

            //if the new selected item is TreeViewItemViewModel set it's IsSelected flag to true
            TreeViewItemViewModel selectedItemInTreeView = e.NewValue as TreeViewItemViewModel;
            if (selectedItemInTreeView != null)
            {
                // Values that are not TreeViewItemViewModel, including null, leave every
                // IsSelected flag unchanged.
                selectedItemInTreeView.IsSelected = true;
            }

            //collapse the top level nodes that do not hold the selected one
            {
                // Only top-level items are checked. Expansion deeper in the tree is left as it is.
                foreach (object item in treeView.Items)
                {
                    if (item is TreeViewItemViewModel node)
                    {
                        //if swimming event tree view node do not cascade down
                        if (selectedItemInTreeView is SwimmingEventTreeViewModel)
                        {
                            // When an event node is selected, every other top-level node collapses
                            // and the selected node keeps its state.
                            if (item != selectedItemInTreeView)
                            {
                                node.IsExpanded = false;
                            }
                        }
                        else
                        {
                            if (node != null && selectedItemInTreeView != null
                                && selectedItemInTreeView is SwimmingHeatTreeViewModel selectedItemInTreeViewHeatNode
                                && !node.Children.Contains(selectedItemInTreeViewHeatNode))
                            {
                                // A node collapses only when a heat is selected and is not one of
                                // that node's direct children. For example, with a heat under
                                // event B selected, event A collapses and B stays open. A null
                                // selection, or any other node type, collapses nothing.
                                node.IsExpanded = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
