/*
 * Turns each traverse into its own cached poles provider and merges them into one aggregate
 * provider for the rest of the flow. Every traverse task shares the same minimum bias angle input.
 * Traverses are added and removed by list position, and indexToCV turns that position into the
 * dictionary key. The aggregate marks itself dirty when a traverse is added or removed or when an
 * element task reports changed inputs; ComputeAsync then runs every element task and raises
 * ValueChanged with a freshly merged provider.
 */
using LORRAVIA.CommonCode;
using DipsData.BearingData;

namespace DipsComputeFlow.Data;

public class ComputeTraverses : IDisposable {
    private readonly DynamicValue<double> MinimumBiasAngle;
    
    public readonly AggregatePolesProviderCachedComputeTask<DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle>, CachedComputeTask<UnfilteredPolesProvider>> PolesProvider;

    /// <summary>
    /// Keeps traverses in caller order, since the aggregate's dictionary has no positions;
    /// RemoveTraverse relies on it to find the key.
    /// </summary>
    private readonly List<DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle>> indexToCV = new();
    
    public ComputeTraverses(DynamicValue<double> minimumBiasAngle) {
        MinimumBiasAngle = minimumBiasAngle;
        PolesProvider = new AggregatePolesProviderCachedComputeTask<DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle>, CachedComputeTask<UnfilteredPolesProvider>>();
    }
    
    /// <summary>
    /// The index only orders indexToCV, and adding the same traverse instance twice makes the
    /// aggregate's dictionary Add throw.
    /// </summary>
    public void AddTraverse(DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle> traverse, int index) {
        var task = new CachedComputeTask<UnfilteredPolesProvider>(new ComputeIndividualTraverse(traverse, MinimumBiasAngle));
        PolesProvider.Add(traverse, task);
        indexToCV.Insert(index, traverse);
    }
    
    public void RemoveTraverse(int index) {
        var traverse = indexToCV[index];
        // The task is disposed before removal, while it can still be looked up by its key.
        PolesProvider[traverse].Dispose();
        PolesProvider.Remove(traverse);
        indexToCV.RemoveAt(index);
    }
    
    public async Task ComputeAllTraversesAsync() {
        var tasks = new Task[] {
            PolesProvider.ComputeAsync(),
        };
        await Task.WhenAll(tasks);
    }

    public virtual void Dispose() {
        PolesProvider.Dispose();
    }

    public class ComputeIndividualTraverse : ComputeTask<ITraverseClosuredOverEverythingExceptBiasAngle, double, UnfilteredPolesProvider> {
        public ComputeIndividualTraverse(DynamicValue<ITraverseClosuredOverEverythingExceptBiasAngle> traverse, DynamicValue<double> minimumBiasAngle) : base(traverse, minimumBiasAngle) {}
        
        protected override UnfilteredPolesProvider ComputeFunction(ITraverseClosuredOverEverythingExceptBiasAngle traverse, double minimumBiasAngle) {
            var polesProvider = new UnfilteredPolesProvider();
            // Every pole is stored with its traverse and the full column list; the provider's hash
            // set keeps each column once, however many poles repeat it.
            var polesSet = traverse.GetPoles(minimumBiasAngle).ToList();
            for (var index = 0; index < polesSet.Count; index++) {
                polesProvider.Add(polesSet[index], traverse, traverse.GetColumns());
            }
            return polesProvider;
        }
    }

    /// <summary>
    /// Value, the indexer and both events are declared with new, so they apply only to callers
    /// holding this type; a reference typed as DynamicValue&lt;IPolesProvider&gt; reaches the base
    /// members instead.
    /// </summary>
    public class AggregatePolesProviderCachedComputeTask<TKey, TComputeValue> : DynamicValue<IPolesProvider>, IDisposable 
        where TComputeValue : CachedComputeTask<UnfilteredPolesProvider> {
        
        protected readonly Dictionary<TKey, TComputeValue> _valueDict = new();

        public new event Action? InputsChanged;

        public new event Action<IPolesProvider>? ValueChanged;

        public new IPolesProvider Value
        {
            get
            {
                // Each read builds a new merged provider from the element tasks and skips tasks
                // whose Value is null, so two reads return separate objects.
                UnfilteredPolesProvider unfilteredPolesProvider = new();
                foreach (TComputeValue task in _valueDict.Values)
                {
                    if (task.Value is not null)
                    {
                        unfilteredPolesProvider.AddRange(task.Value);
                    }
                }
                return unfilteredPolesProvider;
            }
        }

        public ICollection<TKey> Keys => _valueDict.Keys;
        public ICollection<TComputeValue> Values => _valueDict.Values;

        public int Count => _valueDict.Count;

        public new TComputeValue this[TKey key]
        {
            get => _valueDict[key];
            // Replacing an existing key moves the change subscription from the old task to the new
            // one, then raises ValueChanged with a merged provider.
            set
            {
                if (_valueDict.ContainsKey(key))
                {
                    _valueDict[key].InputsChanged -= OnElementInputsChanged;
                }
                _valueDict[key] = value;
                value.InputsChanged += OnElementInputsChanged;
                ValueChanged?.Invoke(Value);
            }
        }

        public void Add(TKey key, TComputeValue value)
        {
            if (key is null || value is null)
            {
                throw new ArgumentNullException();
            }
            _valueDict.Add(key, value);
            value.InputsChanged += OnElementInputsChanged;
            // Marks the aggregate dirty so that the next ComputeAsync runs instead of returning
            // early.
            IsDirty = true;
            InputsChanged?.Invoke();

        }

        public bool IsDirty { get; private set; } = false;

        private void OnElementInputsChanged(IPolesProvider obj)
        {
            IsDirty = true;
            InputsChanged?.Invoke();
        }

        public bool Remove(TKey key)
        {
            if (!_valueDict.ContainsKey(key))
            {
                return false;
            }

            // Unsubscribes first so that a removed task can no longer mark the aggregate dirty.
            _valueDict[key].InputsChanged -= OnElementInputsChanged;

            bool removalSuccessful = _valueDict.Remove(key);
            if (removalSuccessful)
            {
                IsDirty = true;
                InputsChanged?.Invoke();
            }
            return removalSuccessful;
        }

        public async Task ComputeAsync()
        {
            // A clean aggregate skips the element tasks and raises no ValueChanged.
            if (!IsDirty)
            {
                return;
            }

            // Cleared before the element tasks are awaited, so a change during the await marks
            // the aggregate dirty again; a failed compute leaves the aggregate dirty.
            IsDirty = false;
            try
            {
                await Task.WhenAll(Values.Select(x => x.ComputeAsync()));
            }
            catch
            {
                IsDirty = true;
                throw;
            }

            ValueChanged?.Invoke(Value);
        }

        public void Dispose()
        {
            // Only detaches the change handlers; the element tasks themselves are not disposed
            // here.
            foreach (var task in _valueDict.Values)
            {
                task.InputsChanged -= OnElementInputsChanged;
            }
        }
    }
}
