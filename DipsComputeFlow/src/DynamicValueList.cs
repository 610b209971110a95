using System.Collections;
using LORRAVIA.CommonCode;

namespace DipsComputeFlow;

/// <summary>
/// Observable container of <see cref="DynamicValue{TValue}"/> objects.  
/// Supports ordered insertion and removal.  
/// Notifies subscribers when any item value changes.  
/// Emits a new immutable LINQ enumerable on each change.
/// </summary>
/// <typeparam name="TComputeTask">Type implementing <see cref="DynamicValue{TValue}"/>.</typeparam>
/// <typeparam name="TValue">Underlying value type.</typeparam>
public class DynamicValueList<TValue, TComputeTask> :
    DynamicValue<IEnumerable<TValue>>,
    IReadOnlyList<TComputeTask>,
    IDisposable
    where TComputeTask : DynamicValue<TValue>
{
    /// <summary>
    /// Subscribed to every element's ValueChanged; Insert, RemoveAt, the setter and Dispose keep
    /// those subscriptions in step.
    /// </summary>
    private readonly List<TComputeTask> computeTaskList;

    /// <summary>
    /// Gets the current immutable LINQ enumerable 
    /// snapshot of all values in the list order.  
    /// A new enumerable object is created 
    /// on each query of this property.
    /// </summary>
    public new IEnumerable<TValue> Value =>
        computeTaskList.Select(x => x.Value);

    /// <summary>
    /// Invoked when any item value changes or the collection changes.  
    /// Emits a new immutable LINQ enumerable of all values.
    /// </summary>
    public new event Action<IEnumerable<TValue>>? ValueChanged;

    public DynamicValueList()
    {
        computeTaskList = [];
    }

    public DynamicValueList(IEnumerable<TComputeTask> inputList)
    {
        computeTaskList = [.. inputList];
        foreach (TComputeTask w in computeTaskList)
        {
            w.ValueChanged += OnElementValueChanged;
        }
    }

    private void OnElementValueChanged(TValue value)
    {
        // The emitted sequence is lazy over the live list, so a later insert or removal changes
        // what it yields when enumerated.
        ValueChanged?.Invoke(computeTaskList.Select(x => x.Value));
    }

    /// <summary>
    /// Gets or replaces the <see cref="DynamicValue{TValue}"/> at the specified index.
    /// </summary>
    /// <param name="index">Zero-based position.</param>
    /// <returns>The item at the given index.</returns>
    public TComputeTask this[int index]
    {
        get => computeTaskList[index];
        set
        {
            // Assigning an equal item does nothing, with no resubscription and no notification.
            if (!computeTaskList[index].Equals(value))
            {
                // The old handler is unhooked before replacing, so a replaced item no longer
                // raises changes here.
                computeTaskList[index].ValueChanged -= OnElementValueChanged;
                computeTaskList[index] = value;
                computeTaskList[index].ValueChanged += OnElementValueChanged;
                ValueChanged?.Invoke(computeTaskList.Select(x => x.Value));
            }
        }
    }

    /// <summary>
    /// Gets the number of items in the list.
    /// </summary>
    public int Count => computeTaskList.Count;

    /// <summary>
    /// Returns an enumerator that iterates through 
    /// the collection in order.
    /// </summary>
    /// <returns>An <see cref="IEnumerator{TComputeTask}"/>.</returns>
    public IEnumerator<TComputeTask> GetEnumerator() =>
        computeTaskList.GetEnumerator();

    /// <summary>
    /// Appends a new item at the end of the list.
    /// </summary>
    /// <param name="computeVal">
    /// The <see cref="DynamicValue{TValue}"/> to append.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="computeVal"/> is null.
    /// </exception>
    public void Append(TComputeTask computeVal) =>
        Insert(computeTaskList.Count, computeVal);

    /// <summary>
    /// Inserts an item at the specified index.  
    /// Subsequent items slide over by one position.
    /// </summary>
    /// <param name="index">Zero-based insertion position.</param>
    /// <param name="computeVal">
    /// The <see cref="DynamicValue{TValue}"/> to insert.
    /// </param>
    /// <exception cref="ArgumentNullException">
    /// Thrown if <paramref name="computeVal"/> is null.
    /// </exception>
    public void Insert(int index, TComputeTask computeVal)
    {
        // Null is rejected before the list is touched, so a failed insert leaves the list
        // unchanged.
        if (computeVal is null)
            throw new ArgumentNullException(nameof(computeVal));

        // List.Insert throws for an index below zero or above Count; Count itself appends.
        computeTaskList.Insert(index, computeVal);
        computeVal.ValueChanged += OnElementValueChanged;
        ValueChanged?.Invoke(computeTaskList.Select(x => x.Value));
    }

    /// <summary>
    /// Removes and returns the item at the specified index.
    /// </summary>
    /// <param name="index">Zero-based removal position.</param>
    /// <returns>
    /// The removed <see cref="DynamicValue{TValue}"/> instance.
    /// </returns>
    /// <exception cref="ArgumentOutOfRangeException">
    /// Thrown if <paramref name="index"/> is outside the valid range.
    /// </exception>
    public TComputeTask RemoveAt(int index)
    {
        // Checked up front so an invalid index throws before any handler is unhooked.
        if (index < 0 || index >= computeTaskList.Count)
            throw new ArgumentOutOfRangeException(nameof(index));

        var old = computeTaskList[index];
        // remove the change item handler
        old.ValueChanged -= OnElementValueChanged;
        computeTaskList.RemoveAt(index);
        ValueChanged?.Invoke(computeTaskList.Select(x => x.Value));
        return old;
    }

    /// <summary>
    /// Unsubscribes change handlers from all contained items.
    /// </summary>
    public void Dispose()
    {
        // Only handlers are removed; the items are not disposed and the list keeps them.
        foreach (TComputeTask w in computeTaskList)
        {
            w.ValueChanged -= OnElementValueChanged;
        }
    }

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
