/*
 * Keeps a PropertyChanged subscription on the items in the collection by overriding the four
 * ObservableCollection hooks. Inserts attach, removals detach, replacements detach the old item
 * and attach the new one, and clearing detaches every item before the base clears the list. The
 * constructor that takes items attaches them itself, because base(items) fills the list without
 * going through InsertItem. Items that do not implement INotifyPropertyChanged are stored but
 * never reported.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LanviTia.CommonData.BaseClasses
{
    /// <summary>
    /// An observable collection that also follows its items: when an item raises PropertyChanged,
    /// ItemChanged is raised with the item as sender, the property name and the item's index.
    /// </summary>
    public class NotifyingObservableCollection<T> : ObservableCollection<T>
    {
        public NotifyingObservableCollection()
        {
        }

        public NotifyingObservableCollection(IEnumerable<T> items) : base(items)
        {
            foreach (var item in this)
            {
                Attach(item);
            }
        }

        public event EventHandler<ItemChangedEventArgs> ItemChanged;

        /// <summary>
        /// Each item goes through Add, so each one raises its own CollectionChanged and gets
        /// attached.
        /// </summary>
        public void AddRange(IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attach(item);
        }

        protected override void SetItem(int index, T item)
        {
            // Detach runs before the base replaces the item, while this[index] still holds the old
            // one.
            Detach(this[index]);
            base.SetItem(index, item);
            Attach(item);
        }

        protected override void RemoveItem(int index)
        {
            Detach(this[index]);
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            foreach (var item in this)
            {
                Detach(item);
            }

            base.ClearItems();
        }

        private void Attach(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged += OnItemPropertyChanged;
            }
        }

        private void Detach(T item)
        {
            if (item is INotifyPropertyChanged notifying)
            {
                notifying.PropertyChanged -= OnItemPropertyChanged;
            }
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The index comes from IndexOf, which finds the first equal item. An item held twice
            // is subscribed twice, so both handlers fire and both report that first index.
            ItemChanged?.Invoke(sender, new ItemChangedEventArgs(e.PropertyName, IndexOf((T)sender)));
        }
    }
}
