/*
 * Adds index lookup and membership testing to a read-only indexed list.
 */
using System.Collections.Generic;

namespace StageDictionaryTree
{
  public interface IReadOnlyListExtended<T> : IReadOnlyList<T>
  {
    int IndexOf(T item);
    bool Contains(T item);
  }
}
