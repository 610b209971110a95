using LORRAVIA.CommonCode;

namespace DipsComputeFlow;

/// <summary>
/// Wraps a <see cref="ComputeTask{TOutput}"/> and caches results with dirty flag.
/// Tracks changes when when the input observeable value has changed and ensures
/// that expensive computations are not re-run when the output has not changed.
/// <remarks>
///     The typical use case is to connect the input from an upstream compute and 
///     to connect the output to downstream computes and the called by the UI to 
///     materialize expensive computation into memory and deliver 
///     the value to the UI. In order to avoid excessive compute, the 
///     smarts to force a compute only occur when upstream input changes as 
///     tracked with a dirty flag.
/// </remarks>
/// </summary>
/// <typeparam name="TValue">The type of the computed result.</typeparam>
public class CachedComputeTask<TValue> : DynamicValue<TValue>, IDisposable
{
    /// <summary>
    /// Inner compute whose ValueChanged marks this cache dirty; the subscription lives until
    /// Dispose.
    /// </summary>
    private readonly ComputeTask<TValue> _computeTask;
    /// <summary>
    /// Bumped on every input change so a compute that overlaps a change can tell its result is
    /// already stale.
    /// </summary>
    private int _dirtyGeneration = 0;
    /// <summary>
    /// The generation the stored value was computed at: a compute that started before it was
    /// overtaken by a later one, and its result is stale.
    /// </summary>
    private int _valueGeneration = 0;

    public CachedComputeTask(ComputeTask<TValue> computeTask, TValue defaultValue, bool evaluateLazily = false)
    {
        // Value is set before subscribing, so an input change fired later marks dirty without
        // overwriting this default.
        Value = defaultValue;
        _computeTask = computeTask;
        _computeTask.ValueChanged += OnInputValueChanged;
        IsDirty = evaluateLazily;
    }

    public CachedComputeTask(ComputeTask<TValue> computeTask)
    {
        // Value stays at default(TValue) until the first ComputeAsync, which always runs because
        // IsDirty starts true.
        _computeTask = computeTask;
        _computeTask.ValueChanged += OnInputValueChanged;
        IsDirty = true; // always update at start to ensure valid cache.
    }

    /// <summary>
    /// Gets the cached value. Only valid when <see cref="IsDirty"/> is false.
    /// </summary>
    public TValue Value { get; private set; }
    

    /// <summary>
    /// Gets whether this task needs to be recomputed.
    /// </summary>
    public bool IsDirty { get; private set; }

    /// <summary>
    /// Raised when an input changes (after this object is marked dirty).
    /// </summary>
    public event Action<TValue>? InputsChanged;

    /// <summary>
    /// Raised when computation completes and a new value is available.
    /// </summary>
    public new event Action<TValue>? ValueChanged;

    /// <summary>
    /// Performs the computation if this task is dirty.
    /// Updates <see cref="Value"/> and clears the <see cref="IsDirty"/> flag.
    /// </summary>
    public async Task ComputeAsync()
    {
        if (!IsDirty)
            return;

        // Capture generation before starting computation
        int generationAtStart = _dirtyGeneration;

        // Inputs may change while this await is pending; the generation check below decides
        // whether the flag may clear.
        TValue value = await _computeTask.ComputeAsync();

        // Computes overlap: one that started before the stored value's ends last with older
        // inputs, and is dropped rather than put over the newer value.
        if (generationAtStart < _valueGeneration)
            return;
        _valueGeneration = generationAtStart;
        Value = value;

        // Only clear dirty flag if no inputs changed during this computation
        if (_dirtyGeneration == generationAtStart)
        {
            // If the generation moved during the compute, IsDirty stays true so the next
            // ComputeAsync runs again with the newer inputs.
            IsDirty = false;
        }

        // Always notify, even if we're still dirty (new value is valid)
        ValueChanged?.Invoke(Value);
    }

    private void OnInputValueChanged(TValue value)
    {
        // The flag is set before raising InputsChanged, so handlers already see this cache as
        // dirty.
        IsDirty = true;
        _dirtyGeneration++;
        InputsChanged?.Invoke(value);
    }

    public void Dispose()
    {
        // Unhooks only the inner task; the inner task's own input subscriptions are left for its
        // owner to dispose.
        _computeTask.ValueChanged -= OnInputValueChanged;
    }
}
