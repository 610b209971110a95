/*
 * A pair of values whose equality and hash ignore order, so (a,b) and (b,a) act as the same
 * dictionary key.
 */
using System;

namespace DipsData.IntersectionData
{
    public readonly struct OrderlessPair<T> : IEquatable<OrderlessPair<T>>
    {
        public readonly T Item1;
        public readonly T Item2;

        public OrderlessPair(T item1, T item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public bool IncludedInPair(T item)
        {
            return Item1.Equals(item) || Item2.Equals(item);
        }


        public bool Equals(OrderlessPair<T> other)
        {
            return (Item1.Equals(other.Item1) && Item2.Equals(other.Item2)) || (Item1.Equals(other.Item2) && Item2.Equals(other.Item1));
        }
        public override int GetHashCode()
        {
            int hashcode1 = Item1?.GetHashCode() ?? 0;
            int hashcode2 = Item2?.GetHashCode() ?? 0;

            // Ordering the two hashes before combining them makes the result independent of item
            // order. For example, hashes 5 and 2 both give 17·25·28 = 11900.
            if (hashcode2 < hashcode1)
            {
                (hashcode2, hashcode1) = (hashcode1, hashcode2);
            }
            return 17 * (23 + hashcode1) * (23 + hashcode2);
        }
    }
}
