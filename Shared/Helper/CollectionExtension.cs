using System.Collections.Generic;

namespace Thorlabs.FW102C.Shared.Helper
{
    public static class CollectionExtension
    {
        /// <summary>
        /// Adds the items one by one, so the collection raises a change for each.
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
