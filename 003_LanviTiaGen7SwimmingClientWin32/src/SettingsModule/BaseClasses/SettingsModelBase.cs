using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using LanviTia.Gen7.Swimming.Common.BaseClasses;
using LanviTia.Gen7.Swimming.Common.Helpers;
using LanviTia.Gen7.Swimming.WpfCommon.PubSubEvents;
using MoreLinq.Extensions;
using Prism;
using Prism.Events;

namespace LanviTia.Gen7.Swimming.ClientWin32.SettingsModule.BaseClasses
{
    /// <summary>
    /// Records each tracked value's history under a string key. The page counts as changed while
    /// any key's latest value differs from its first one.
    /// </summary>
    public abstract class SettingsModelBase : ModelBase, IChangeTracking, IActiveAware
    {
        private bool _isActive;
        private bool _isChanged;

        protected IEventAggregator EventAggregator;

        internal Dictionary<string, List<object>> TrackedProperties;

        protected SettingsModelBase(IEventAggregator eventAggregator)
        {
            EventAggregator = eventAggregator;
            // Every flip of IsChanged is published, so listeners learn when the page gains or
            // loses unsaved changes.
            IsChangedChanged += OnIsChangedChanged;
        }

        public bool IsTrackingOn { get; set; } = true;

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (value == _isActive) return;

                _isActive = value;

                IsActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        public event EventHandler IsActiveChanged;

        public void AcceptChanges()
        {
            IsChanged = false;

            // Cleanup tracked items so we don't build up too many in the list
            TrackedProperties?.Where(t => t.Value.Count > 1).ForEach(tp => tp.Value.RemoveRange(0, tp.Value.Count - 1));
        }

        public bool IsChanged
        {
            get { return _isChanged; }
            set
            {
                if (value == _isChanged) return;

                _isChanged = value;

                // Raise the event that our changed event has changed.
                IsChangedChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected virtual void ConfigureTrackedCollection(object trackedObject)
        {
            // Only observable collections are hooked. Anything else is ignored.
            if (!(trackedObject is INotifyCollectionChanged))
                return;

            // Remove and add handlers
            ((INotifyCollectionChanged)trackedObject).CollectionChanged -= TrackedCollectionOnCollectionChanged;
            ((INotifyCollectionChanged)trackedObject).CollectionChanged += TrackedCollectionOnCollectionChanged;

            // On startup we need to populate our tracked properties dictionary with our starting values
            if (!(trackedObject is ICollection collection))
                return;

            foreach (object item in collection)
            {
                // Records each existing item's starting property values and then follows its later
                // edits.
                TrackedObjectChanged(item);
                if (!(item is INotifyPropertyChanged notifyingItem))
                    continue;
                notifyingItem.PropertyChanged -= OnNotifyingObjectChanged;
                notifyingItem.PropertyChanged += OnNotifyingObjectChanged;
            }

        }

        protected virtual void ConfigureTrackedCollections(params object[] trackedObjects)
        {
            trackedObjects.ForEach(ConfigureTrackedCollection);
            // Each collection's starting count is recorded under the key a reset (Clear) updates.
            trackedObjects.OfType<ICollection>().ForEach(c => TrackedPropertyChanged(c.Count, c.GetType().GetGenericArguments().FirstOrDefault()?.Name ?? ""));
            // Accepting straight after setup makes the recorded starting values the baseline, so
            // setup alone never marks the page changed.
            AcceptChanges();
        }

        protected virtual void ConfigureTrackedNotifyingObjects(params object[] trackedObjects)
        {
            trackedObjects.ForEach(obj =>
            {
                if (!(obj is INotifyPropertyChanged notifyPropertyChangedObj))
                    return;

                TrackedObjectChanged(notifyPropertyChangedObj);
                notifyPropertyChangedObj.PropertyChanged -= OnNotifyingObjectChanged;
                notifyPropertyChangedObj.PropertyChanged += OnNotifyingObjectChanged;
            });
            AcceptChanges();
        }

        /// <summary>
        /// Returns a formatted string for a collection item
        /// </summary>
        /// <param name="subItem"></param>
        /// <returns></returns>
        public static string GetCollectionItemString(object subItem)
        {
            // The key depends on GetHashCode, so an item whose hash changes while tracked gets a
            // new key.
            return $"[{subItem?.GetType().FullName}][{subItem?.GetHashCode()}]";
        }

        public event EventHandler IsChangedChanged;

        protected virtual void OnIsChangedChanged(object sender, EventArgs e)
        {
            EventAggregator.GetEvent<SettingsPropertyChangedEvent>()
                .Publish(new SettingsPropertyChangedEventParameters()
                {
                    IsChanged = IsChanged,
                    PageName = GetType().FullName
                });
        }

        protected void OnNotifyingObjectChanged(object sender, PropertyChangedEventArgs e)
        {
            TrackedObjectChanged(sender);
        }

        /// <summary>
        /// Sets a tracked property to the value.  Raises property changed if the property has changed.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="storage"></param>
        /// <param name="value"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        protected virtual bool SetTrackedProperty<T>(ref T storage, T value,
            [CallerMemberName] string propertyName = null)
        {
            // Check for and update our tracked properties
            TrackedPropertyChanged(value, propertyName);

            // If the property value hasn't changed, then return false
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return (false);

            storage = value;
            RaisePropertyChanged(propertyName);

            return (true);
        }

        protected virtual void TrackedCollectionOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (!(sender is IList collection))
                return;

            // Single throws unless the collection type has exactly one generic argument. A fresh
            // default instance of that type stands in for an item that is absent.
            var type = collection.GetType().GetGenericArguments().Single();
            var item = Activator.CreateInstance(type);
            switch (e.Action)
            {
                // When a new item is added update our tracked properties dictionary with it's initial values
                case NotifyCollectionChangedAction.Add:
                {
                    var newItem = e.NewItems?[0];
                    // On add, the default instance is recorded first, so it becomes the baseline,
                    // and the new item's values follow. An item that differs from a default object
                    // marks the page changed.
                    TrackedObjectChanged(item, GetCollectionItemString(newItem));
                    TrackedObjectChanged(newItem, GetCollectionItemString(newItem));
                    return;
                }
                // When an item is removed there could have been changes to it that dirtied the collection.  So remove those
                // changes from the tracked properties.
                // This will check ALL properties of the objects for changes
                case NotifyCollectionChangedAction.Remove:
                {
                    var removedItem = e.OldItems?[0];
                    // On remove, the removed item's current values are recorded, then the
                    // defaults. A key goes back to clean only if its first value was the default.
                    TrackedObjectChanged(removedItem, GetCollectionItemString(removedItem));

                    // We need to tell our tracked properties that the collection changed so that any items removed are updated
                    TrackedObjectChanged(item, GetCollectionItemString(removedItem));
                    // Only the first new or removed item is handled for these actions.
                    return;
                }
                case NotifyCollectionChangedAction.Reset:
                    break;
                default:
                    // Replace and Move are not tracked.
                    return;
            }
            // Collections are initially tracked with their initial count (this means they have to changed for the WHOLE collection to be tracked)
            TrackedPropertyChanged(collection.Count, type?.Name ?? "");
        }

        public void TrackedObjectChanged(object source, string propertyName = null)
        {
            // Get the settable properties of our collection
            source.GetType().GetProperties()
                .Where(p => p.CanWrite && p.PropertyType.GetInterface("ICollection") == null)
                .ToArray().ForEach(pi =>
                {
                    TrackedPropertyChanged(pi.GetValue(source, null), (propertyName ?? GetCollectionItemString(source)) + "[" + pi.Name + "]");
                });
        }

        protected virtual void TrackedPropertyChanged<T>(T value, string propertyName)
        {
            // While tracking is off, values are neither recorded nor used to recompute IsChanged.
            if (!IsTrackingOn)
                return;

            // Ensure our tracked properties dictionary is not null
            if (TrackedProperties == null)
            {
                TrackedProperties = new Dictionary<string, List<object>>();
            }

            // If the property has been set...
            if (propertyName != null && TrackedProperties.TryGetValue(propertyName, out var property))
            {
                // ... and the value has changed...
                if (!Equals(property.Last(), value))
                {
                    // ... then add the new value to the end of the history
                    property.Add(value);
                    TrackedProperties.AddOrUpdate(propertyName, property);
                }
            }
            else
            {
                // Otherwise, this is our initial value so add the property to the dictionary
                TrackedProperties.AddOrUpdate(propertyName, new List<object> { value });
            }

            // Compares only first and last, so a value edited and then restored counts as
            // unchanged.
            var changedProperties = TrackedProperties.Where(x => x.Value.Count > 1 && !Equals(x.Value[x.Value.Count - 1], x.Value[0])).ToList();

            IsChanged = changedProperties.Count > 0;
        }
    }
}
