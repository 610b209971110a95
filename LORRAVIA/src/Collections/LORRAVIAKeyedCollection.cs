using System.Collections.ObjectModel;

namespace LORRAVIA
{
    /// <summary>
    /// A list whose items are also found by a key taken from each item.
    /// </summary>
    public abstract class LORRAVIAKeyedCollection<TKey, TItem> : KeyedCollection<TKey, TItem> where TKey : notnull
    {
    }
}
