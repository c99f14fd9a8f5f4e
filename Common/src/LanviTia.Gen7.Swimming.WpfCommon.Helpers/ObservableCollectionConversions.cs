using System.Collections.ObjectModel;

namespace LanviTia.Gen7.Swimming.WpfCommon.Helpers
{
    public static class ObservableCollectionConversions
    {
        /// <summary>A new observable collection holding the items in their order.</summary>
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items ?? Enumerable.Empty<T>());
        }
    }
}
