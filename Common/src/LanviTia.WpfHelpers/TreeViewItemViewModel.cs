using LanviTia.CommonData.BaseClasses;
using Prism.Mvvm;

namespace LanviTia.WpfHelpers
{
    /// <summary>
    /// A tree view node whose children can be loaded lazily: such a node starts with one placeholder child (so the
    /// tree shows it as expandable) and calls LoadChildren the first time it is expanded or selected.
    /// </summary>
    public class TreeViewItemViewModel : BindableBase
    {
        private static readonly TreeViewItemViewModel Placeholder = new();

        private bool _isExpanded;
        private bool _isSelected;

        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            Parent = parent;
            if (lazyLoadChildren)
            {
                Children.Add(Placeholder);
            }
        }

        private TreeViewItemViewModel()
        {
        }

        /// <summary>Observable (the tree follows it) and with AddRange for loading the children at once.</summary>
        public NotifyingObservableCollection<TreeViewItemViewModel> Children { get; } = new();

        public TreeViewItemViewModel Parent { get; }

        /// <summary>Expanding a node also expands its parent; the first expansion loads the children.</summary>
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                if (SetProperty(ref _isExpanded, value) && value && Parent != null)
                {
                    Parent.IsExpanded = true;
                }

                if (value)
                {
                    LoadChildrenOnce();
                }
            }
        }

        /// <summary>Selecting a node loads its children too, so a node selected from code has them without a click.</summary>
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                SetProperty(ref _isSelected, value);
                if (value)
                {
                    LoadChildrenOnce();
                }
            }
        }

        /// <summary>Fills Children; called once, for nodes made with lazy loading.</summary>
        protected virtual void LoadChildren()
        {
        }

        private void LoadChildrenOnce()
        {
            if (Children.Count == 1 && Children[0] == Placeholder)
            {
                Children.Remove(Placeholder);
                LoadChildren();
            }
        }
    }
}
