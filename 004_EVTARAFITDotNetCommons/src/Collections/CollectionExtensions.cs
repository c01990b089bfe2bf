using System.Collections.Generic;

namespace EVTARA.FIT.DotNetCommons.Collections
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items to the collection, in order.
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
