using LORRAVIA.CommonCode;

namespace DipsComputeFlow;

/// <summary>
/// Base class for async computations that participate in reactive dependency chains.
/// Pure computation tasks have no input parameters; inputs are captured via closure.
/// </summary>
/// <typeparam name="TOutput">The type of the computed result.</typeparam>
public abstract class ComputeTask<TOutput> : DynamicValue<TOutput>, IDisposable
{
    /// <summary>
    /// Hides the base event; handlers attached through a DynamicValue&lt;TOutput&gt; reference do
    /// not receive these notifications.
    /// </summary>
    public new event Action<TOutput>? ValueChanged;

    /// <summary>
    /// Performs the computation using captured input values.
    /// Runs the task on a thread pool and returns its result.
    /// </summary>
    /// <returns>Output of computation.</returns>
    public Task<TOutput> ComputeAsync() =>
        Task.Run(
            () => ComputeSync()  // User subclass implements this with captured inputs
        );

    /// <summary>
    /// Subclass-implemented synchronous computation using captured inputs.
    /// </summary>
    /// <returns>The computed output.</returns>
    public abstract TOutput ComputeSync();

    /// <summary>
    /// Subclass can raise this if inputs change (upstream of this object).
    /// </summary>
    protected void NotifyInputsChanged()
    {
        // Passes the last stored Value, not a freshly computed one; subscribers treat this as a
        // change signal and recompute themselves.
        ValueChanged?.Invoke(Value);
    }

    public abstract void Dispose();

    /// <summary>
    /// Hides the base Value; it is only written by subclasses, and ComputeSync results are never
    /// stored here by this class.
    /// </summary>
    public new TOutput Value { 
        get; 
        protected set; 
    }

    protected ComputeTask() { }

}


/// <summary>
/// Base class for async computations that participate in reactive dependency chains.
/// Handles connecting one observable input to this compute task.
/// </summary>
/// <typeparam name="TInput1">Type of the first input value.</typeparam>
/// <typeparam name="TOutput">Type of the computed output.</typeparam>
public abstract class ComputeTask<TInput1, TOutput> : ComputeTask<TOutput>
{
    protected readonly DynamicValue<TInput1> _input1;
    /// <summary>
    /// Called on a pool thread with the input values read when the compute starts.
    /// </summary>
    protected abstract TOutput ComputeFunction(TInput1 input1);

    public ComputeTask(DynamicValue<TInput1> input1)
    {
        _input1 = input1;
        // Subscribes in the constructor, so the instance stays reachable from the input until
        // Dispose unhooks it.
        input1.ValueChanged += OnInput1Changed;
    }

    public override TOutput ComputeSync()
    {
        // Reads the input at compute time rather than caching it from the change event, so the
        // latest value is always used.
        return ComputeFunction(_input1.Value);
    }

    private void OnInput1Changed(TInput1 input1) =>
        NotifyInputsChanged();
    /// <summary>
    /// Only unhooks the input; it does not dispose the input itself.
    /// </summary>
    public override void Dispose() =>
        _input1.ValueChanged -= OnInput1Changed;
}


/// <summary>
/// Base class for async computations that participate in reactive dependency chains.
/// Handles connecting two observable inputs to this compute task.
/// </summary>
/// <typeparam name="TInput1">Type of the first input value.</typeparam>
/// <typeparam name="TInput2">Type of the second input value.</typeparam>
/// <typeparam name="TOutput">Type of the computed output.</typeparam>
public abstract class ComputeTask<TInput1, TInput2, TOutput> : ComputeTask<TOutput>
{
    protected readonly DynamicValue<TInput1> _input1;
    protected readonly DynamicValue<TInput2> _input2;
    /// <summary>
    /// Receives both inputs as read at the start of the compute; they are not read atomically
    /// together.
    /// </summary>
    protected abstract TOutput ComputeFunction(TInput1 input1, TInput2 input2);

    public ComputeTask(
        DynamicValue<TInput1> input1,
        DynamicValue<TInput2> input2)
    {
        _input1 = input1;
        _input2 = input2;
        input1.ValueChanged += OnInput1Changed;
        // A change to either input raises the same change notification.
        input2.ValueChanged += OnInput2Changed;
    }

    public override TOutput ComputeSync()
    {
        // Each input's Value is read separately, so an input changing mid-read can give a mixed
        // snapshot.
        return ComputeFunction(_input1.Value, _input2.Value);
    }

    private void OnInput1Changed(TInput1 input1) =>
        NotifyInputsChanged();
    private void OnInput2Changed(TInput2 input2) =>
        NotifyInputsChanged();
    public override void Dispose()
    {
        _input1.ValueChanged -= OnInput1Changed;
        _input2.ValueChanged -= OnInput2Changed;
    }
}


/// <summary>
/// Base class for async computations that participate in reactive dependency chains.
/// Handles connecting three observable inputs to this compute task.
/// </summary>
/// <typeparam name="TInput1">Type of the first input value.</typeparam>
/// <typeparam name="TInput2">Type of the second input value.</typeparam>
/// <typeparam name="TInput3">Type of the third input value.</typeparam>
/// <typeparam name="TOutput">Type of the computed output.</typeparam>
public abstract class ComputeTask<TInput1, TInput2, TInput3, TOutput>
    : ComputeTask<TOutput>
{
    protected readonly DynamicValue<TInput1> _input1;
    protected readonly DynamicValue<TInput2> _input2;
    protected readonly DynamicValue<TInput3> _input3;
    /// <summary>
    /// Receives all three inputs as read when the compute starts.
    /// </summary>
    protected abstract TOutput ComputeFunction(TInput1 input1, TInput2 input2, TInput3 input3);

    public ComputeTask(
        DynamicValue<TInput1> input1,
        DynamicValue<TInput2> input2,
        DynamicValue<TInput3> input3)
    {
        _input1 = input1;
        _input2 = input2;
        _input3 = input3;
        input1.ValueChanged += OnInput1Changed;
        input2.ValueChanged += OnInput2Changed;
        // Any of the three inputs changing raises one undifferentiated change notification.
        input3.ValueChanged += OnInput3Changed;
    }

    public override TOutput ComputeSync()
    {
        // The three values are read in order and not as one atomic snapshot.
        return ComputeFunction(
            _input1.Value, _input2.Value, _input3.Value);
    }


    private void OnInput1Changed(TInput1 input1) =>
        NotifyInputsChanged();
    private void OnInput2Changed(TInput2 input2) =>
        NotifyInputsChanged();
    private void OnInput3Changed(TInput3 input3) =>
        NotifyInputsChanged();

    public override void Dispose()
    {
        _input1.ValueChanged -= OnInput1Changed;
        _input2.ValueChanged -= OnInput2Changed;
        _input3.ValueChanged -= OnInput3Changed;
    }
}

/// <summary>
/// Base class for async computations that participate in reactive dependency chains.
/// Handles connecting four observable inputs to this compute task.
/// </summary>
/// <typeparam name="TInput1">Type of the first input value.</typeparam>
/// <typeparam name="TInput2">Type of the second input value.</typeparam>
/// <typeparam name="TInput3">Type of the third input value.</typeparam>
/// <typeparam name="TInput4">Type of the fourth input value.</typeparam>
/// <typeparam name="TOutput">Type of the computed output.</typeparam>
public abstract class ComputeTask<TInput1, TInput2, TInput3, TInput4, TOutput>
    : ComputeTask<TOutput>
{
    protected readonly DynamicValue<TInput1> _input1;
    protected readonly DynamicValue<TInput2> _input2;
    protected readonly DynamicValue<TInput3> _input3;
    protected readonly DynamicValue<TInput4> _input4;
    /// <summary>
    /// Receives all four inputs as read when the compute starts.
    /// </summary>
    protected abstract TOutput ComputeFunction(
        TInput1 input1, TInput2 input2, TInput3 input3, TInput4 input4);

    public ComputeTask(
        DynamicValue<TInput1> input1,
        DynamicValue<TInput2> input2,
        DynamicValue<TInput3> input3,
        DynamicValue<TInput4> input4)
    {
        _input1 = input1;
        _input2 = input2;
        _input3 = input3;
        _input4 = input4;
        input1.ValueChanged += OnInput1Changed;
        input2.ValueChanged += OnInput2Changed;
        input3.ValueChanged += OnInput3Changed;
        // Any of the four inputs changing raises the same change notification.
        input4.ValueChanged += OnInput4Changed;
    }

    public override TOutput ComputeSync()
    {
        // The four values are read in order and not as one atomic snapshot.
        return ComputeFunction(
            _input1.Value, _input2.Value, _input3.Value, _input4.Value);
    }

    private void OnInput1Changed(TInput1 input1) =>
        NotifyInputsChanged();

    private void OnInput2Changed(TInput2 input2) =>
        NotifyInputsChanged();

    private void OnInput3Changed(TInput3 input3) =>
        NotifyInputsChanged();

    private void OnInput4Changed(TInput4 input4) =>
        NotifyInputsChanged();

    public override void Dispose()
    {
        _input1.ValueChanged -= OnInput1Changed;
        _input2.ValueChanged -= OnInput2Changed;
        _input3.ValueChanged -= OnInput3Changed;
        _input4.ValueChanged -= OnInput4Changed;
    }
}
