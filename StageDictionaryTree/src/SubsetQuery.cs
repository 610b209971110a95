/*
 * Keeps a subset of an origin list's items in the same relative order as the origin, by inserting
 * each item at a position found by binary search over origin indices. Add places an item, the two
 * FindNearest methods search that order for the closest subset item on either side of a given
 * origin item, and enumeration yields the subset in order. Every search depends on Subset staying
 * sorted by origin index, and within this class only Add inserts.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace StageDictionaryTree
{
  public class SubsetQuery<T, TSubset, TOrigin> : IEnumerable<T> where TSubset : IList<T>, new() where TOrigin : IReadOnlyListExtended<T>
  {
    /// <summary>
    /// Sorted by each item's index in the origin; inserting into it directly could break the binary
    /// searches.
    /// </summary>
    internal readonly TSubset Subset;
    readonly TOrigin _origin;

    public static SubsetQuery<T, TSubset, TOrigin> Create(TOrigin origin)
    {
      if (origin == null) throw new ArgumentNullException();
      return new SubsetQuery<T, TSubset, TOrigin>(origin);
    }
    protected SubsetQuery(TOrigin origin)
    {
      _origin = origin;
      Subset = new TSubset();
    }


    /// <summary>
    /// Returns the item itself if the subset holds it, otherwise the last subset item whose origin
    /// index is below the target's, or default(T) if none precedes it.
    /// </summary>
    public T FindNearestLower(T item)
    {
      int targetIndex = _origin.IndexOf(item);
      if (targetIndex == -1) throw new KeyNotFoundException($"item does not exist in _origin collection");
      if (Contains(item))
        return item;
      else
      {
        int lowerIndex = 0;
        int upperIndex = Subset.Count - 1;
        var nearestItem = default(T);
        while (lowerIndex <= upperIndex)
        {
          int midPoint = lowerIndex + (upperIndex - lowerIndex) / 2;
          T midPointItem = Subset[midPoint];
          if (targetIndex < _origin.IndexOf(midPointItem))
            upperIndex = midPoint - 1;
          else
          {
            nearestItem = midPointItem;
            lowerIndex = midPoint + 1;
          }
        }

        return nearestItem;
      }
    }
    /// <summary>
    /// Mirrors FindNearestLower: returns the first subset item whose origin index is above the
    /// target's, or default(T) if none follows.
    /// </summary>
    public T FindNearestUpper(T item)
    {
      int targetIndex = _origin.IndexOf(item);
      if (targetIndex == -1) throw new KeyNotFoundException($"item does not exist in _origin collection");
      if (Contains(item))
        return item;
      else
      {
        int lowerIndex = 0;
        int upperIndex = Subset.Count - 1;
        var nearestItem = default(T);
        while (lowerIndex <= upperIndex)
        {
          int midPoint = lowerIndex + (upperIndex - lowerIndex) / 2;
          T midPointItem = Subset[midPoint];
          if (targetIndex < _origin.IndexOf(midPointItem))
          {
            nearestItem = midPointItem;
            upperIndex = midPoint - 1;
          }
          else
            lowerIndex = midPoint + 1;
        }

        return nearestItem;
      }
    }

    public void Add(T item)
    {
      if (Subset.Contains(item))
      {
        throw new ArgumentException($"{item} already exists in {nameof(Subset)}");
      }
      Subset.Insert(SubsetIndexToInsertAt(item), item);
    }
    public void Remove(T item)
    {
      if (!_origin.Contains(item))
      {
        throw new KeyNotFoundException($"Cannot Remove an item that does not exist in the {nameof(_origin)} collection");
      }
      Subset.Remove(item);
    }
    public void Clear()
    {
      Subset.Clear();
    }
    public bool Contains(T item)
    {
      return Subset.Contains(item);
    }


    /// <summary>
    /// Finds the first subset position whose origin index exceeds the item's; with subset origin
    /// indices [1,4,7] and target 5 it returns 2, and on an empty subset it returns 0.
    /// </summary>
    internal int SubsetIndexToInsertAt(T item)
    {
      int targetIndex = _origin.IndexOf(item);
      if (targetIndex == -1) throw new KeyNotFoundException($"item does not exist in _origin collection");

      int lowerIndex = 0;
      int upperIndex = Subset.Count - 1;
      int nearestIndex = 0;

      while (lowerIndex <= upperIndex)
      {
        int midPoint = lowerIndex + (upperIndex - lowerIndex) / 2;
        if (targetIndex < _origin.IndexOf(Subset[midPoint]))
        {
          nearestIndex = midPoint;
          upperIndex = midPoint - 1;
        }
        else
          nearestIndex = lowerIndex = midPoint + 1;
      }

      return nearestIndex;
    }


    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    public IEnumerator<T> GetEnumerator()
    {
      foreach (T item in Subset)
        yield return item;
    }
  }
}
