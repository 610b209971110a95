/*
 * List helpers for padding and overwriting. The InitializeUpToCapacity overloads append a value,
 * or the type's default, until Count reaches Capacity, so new List<int>(3) gains three entries and
 * a zero-capacity list stays empty. SetElementsUpToCount overwrites the existing entries without
 * changing Count.
 */
using System.Collections.Generic;

namespace LORRAVIA.ListExtension
{
    /// <summary>
    /// To help work around some WPFPropertyGrid sorting weirdness.
    /// </summary>
    public static class ListExtension
    {
        public static List<T> InitializeUpToCapacity<T>(this List<T> list, T value)
        {
            for(int i=list.Count;i< list.Capacity; i++)
            {
                list.Add(value);
            }
            return list;
        }

        public static List<T> InitializeUpToCapacity<T>(this List<T> list)
        {
            for (int i = list.Count; i < list.Capacity; i++)
            {
                list.Add(default(T));
            }
            return list;
        }

        public static List<T> SetElementsUpToCount<T>(this List<T> list, T value)
        {
            for (int i = 0; i < list.Count; i++)
            {
                list[i] = value;
            }
            return list;
        }

        /// <summary>
        /// Not an extension method; call it as ListExtension.Swap.
        /// </summary>
        public static void Swap<T>(IList<T> list, int indexA, int indexB)
        {
            T tmp = list[indexA];
            list[indexA] = list[indexB];
            list[indexB] = tmp;
        }
    }
}
