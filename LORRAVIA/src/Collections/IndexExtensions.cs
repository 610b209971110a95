using System.Collections.Generic;

namespace LORRAVIA
{
    public static class IndexExtensions
    {
        /// <summary>
        /// Whether index addresses an element of the list.
        /// </summary>
        public static bool ValidIndex<T>(this IList<T> list, int index) => list != null && index >= 0 && index < list.Count;
    }
}
