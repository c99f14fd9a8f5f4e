using System.Collections;
using System.Windows.Data;

namespace LanviTia.Gen7.Swimming.Common.Extensions
{
    public static class CollectionViewExtensions
    {
        /// <summary>A sortable, filterable view over the list that follows its changes (for an observable list).</summary>
        public static ListCollectionView ToListCollectionView(this IList list)
        {
            return new ListCollectionView(list);
        }
    }
}
