/*
 * Maps project stages to values, and answers a lookup for any stage with the value of the nearest
 * stored stage at or before it, falling back to a default. Two structures are kept in step: the
 * _stageValues hashtable and an ordered StageQuery over the project's stage list. Update adds to
 * both, Remove takes from both, and the ordered enumerators index the hashtable with each stage
 * the query yields, so new keys must go through Add or Update rather than straight into
 * StageValues. ReferencedStageDictionary shares value objects between copies, while
 * StageDictionary clones them and stamps each value with its stage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StageDictionaryTree;

namespace LORRAVIA.StageFactors
{
    public class BaseStageDictionary<T>
    {
        private readonly StageQuery _stageQuery;
        private readonly Dictionary<Stage, T> _stageValues = new Dictionary<Stage, T>(); // 1 to 1 mapping with project dictionary
        private T _defaultValue;

        protected IReadOnlyListExtended<Stage> StageManager;

        protected BaseStageDictionary(IReadOnlyListExtended<Stage> stages, T initialValue)
        {
            _defaultValue = initialValue;
            // StageManager is assigned before the query is built from it; StageQuery.Create throws
            // ArgumentNullException when stages is null.
            _stageQuery = StageQuery.Create(StageManager = stages);
        }

        public T this[Stage s] => TryGetNearestStagedValueOrDefaults(s);

        public int Count => _stageValues.Count;

        public Stage FirstStage => _stageQuery.FirstStage;

        public Stage LastStage => _stageQuery.LastStage;

        public Dictionary<Stage, T> StageValues => _stageValues;

        public IEnumerable<KeyValuePair<Stage, T>> OrderedStageValues() => _stageQuery.Select(stage => new KeyValuePair<Stage, T>(stage, StageValues[stage]));

        public IEnumerable<T> OrderedValues() => _stageQuery.Select(stage => StageValues[stage]);

        public bool TryGetValue(Stage stage, out T stagedData) => _stageValues.TryGetValue(stage, out stagedData);

        public TDerivedType GetFirstOfType<TDerivedType>() where TDerivedType : T
        {
            // Returns the first value in stage order that is a TDerivedType, or default when there
            // is none.
            return (TDerivedType)OrderedValues().FirstOrDefault(prop => prop is TDerivedType);
        }

        public void SetDefaultValue(T val) { _defaultValue = val; }
        public T GetDefaultValue() { return _defaultValue; }

        /// <summary>
        /// Drops each stage whose value equals that of the stage just before it in order, so A=1,
        /// B=1, C=2, D=2 removes B and D. The first stage is always kept. Default equality uses
        /// Equals, so reference types without an override match only the same instance.
        /// </summary>
        public void Archive()
        {
            // Eagerly load/calculate query before modifying the contents
            var similar = new List<Stage>();

            // Loop through and find all stages with sibling values
            var i = 0;
            var prevValue = default(T);
            foreach (var stageValue in OrderedStageValues())
            {
                if (i > 0)
                {
                    // Values after the first set stage may be null, so compare through the default comparer.
                    if (EqualityComparer<T>.Default.Equals(stageValue.Value, prevValue)) similar.Add(stageValue.Key); // better chance of match for nontrivial types ?
                }
                prevValue = stageValue.Value;
                i++;
            }

            // Now remove all sibling stages
            foreach (var sim in similar)
            {
                    Remove(sim);
            }
        }

        public void AddRange(IEnumerable<(Stage stage, T stageValue)> stage_values)
        {

            foreach((Stage stage, T stageValue) in stage_values)
            {
                Add(stage, stageValue);
            }

        }

        /// <summary>
        /// The two sentinel stages are silently ignored, since lookups answer them from the default
        /// or from the last stored value.
        /// </summary>
        public void Add(Stage s, T stageValue)
        {
            // can't modify the defaults.
            if (s == Stage.BEFORE_FIRST || s == Stage.AFTER_LAST) return;
            Update(s, stageValue);
        }

        public void Remove(Stage s)
        {
            // Removing an absent stage is a no-op, so the query never loses a stage that the
            // hashtable still holds.
            if (!_stageValues.ContainsKey(s)) return;
            _stageQuery.Remove(s);
            _stageValues.Remove(s);
        }

        public void RemoveKeys(List<Stage> stages)
        {
            foreach (Stage stage in stages)
            {
                Remove(stage);
            }
        }

		// didn't require this is previous version, i.e. linked dictionaries flowed from start to finish.
		public void RemoveAfter(Stage s)
		{
            List<Stage> stages = new List<Stage>();
            // Collects every project stage after s, stored or not, then removes them; Remove skips
            // the stages that have no value.
            int i = StageManager.IndexOf(s) + 1;

            while(i < StageManager.Count)
            {
                Stage stage = StageManager[i++];
                stages.Add(stage);
            }
			foreach(var stage in stages)
			{
				Remove(stage);
			}
		}

		public bool ContainsKey(Stage s)
        {
            return _stageValues.ContainsKey(s);
        }

        public bool ProjectContainsStage(Stage s)
        {
            return StageManager.Contains(s);
        }

        public void Clear()
        {
            // Remove from hierarchy in proper order
            _stageQuery?.Clear();

            // Clear hashtable
            _stageValues?.Clear();
        }

        /// <summary>
        /// Copies only the default; the derived overrides clear and refill the stage values.
        /// </summary>
        public virtual void CopyFrom(BaseStageDictionary<T> copyObj)
        {
            _defaultValue = copyObj._defaultValue;
        }

        public virtual void Update(Stage s, T stageValue)
        {
            if (!_stageValues.ContainsKey(s))
            {
                // A new stage is added to the ordered query once; for an existing stage, only the
                // value is replaced.
                _stageQuery.Add(s);
            }

            _stageValues[s] = stageValue;
        }

        private T TryGetNearestStagedValueOrDefaults(Stage stage)
        {
            // if exactly at start stage, return initial value
            if (stage.Equals(Stage.BEFORE_FIRST)) return _defaultValue;

            // In the event that we are after the final stage of an object
            if (stage.Equals(Stage.AFTER_LAST))
            {
                // After the last stage, returns the value at the last stored stage, or the default
                // when nothing is stored.
                if (StageValues.Any() && StageValues.TryGetValue(_stageQuery.LastStage, out T final_result)) return final_result;
                return _defaultValue;
            }
            else // standard equality OR between stages.
            {
                // Find closest lower (or exact) match
                Stage lowerBound = _stageQuery.FindNearestLower(stage);

                // With values at S2 and S5, a lookup of S4 gets S2's value when FindNearestLower
                // yields S2; a null or unstored bound falls back to the default.
                if (lowerBound != null && StageValues.TryGetValue(lowerBound, out T result)) return result;
                return _defaultValue;
            }
        }
    }

    public class ReferencedStageDictionary<T> : BaseStageDictionary<T>
    {
        public ReferencedStageDictionary(IStagedProject proj, T initialValue) : base(proj.Stages, initialValue) { }

        public ReferencedStageDictionary(ReferencedStageDictionary<T> copyObj) : base(copyObj.StageManager, copyObj.GetDefaultValue())
        {
            CopyFrom(copyObj);
        }

        /// <summary>
        /// Values are added by reference, so the copy and copyObj share value objects.
        /// </summary>
        public sealed override void CopyFrom(BaseStageDictionary<T> copyObj)
        {
            base.CopyFrom(copyObj);
            Clear();
            foreach (KeyValuePair<Stage, T> stageValue in copyObj.StageValues)
            {
                Add(stageValue.Key, stageValue.Value);
            }
        }

        /// <summary>
        /// Sets s, then overwrites every later stage that already has an entry with the same value;
        /// stages without entries are not created. With S1=a, S3=b, S4=c, UpdateAndPropagate(S2, x)
        /// adds S2 and sets S3 and S4 to x, leaving S1 unchanged.
        /// </summary>
        public void UpdateAndPropagate(Stage s, T stageValue)
        {
            Update(s, stageValue);
            for (int StageIndex = StageManager.IndexOf(s); StageIndex < StageManager.Count; StageIndex++)
            {
                Stage stage = StageManager[StageIndex];
                if(StageValues.ContainsKey(stage)) StageValues[stage] = stageValue;
            }
        }

    }

    public class StageDictionary<T> : BaseStageDictionary<T> where T : ICloneable, IStageableValues
    {
        public StageDictionary(IStagedProject proj, T initialValue) : base(proj.Stages, initialValue) { }

        public StageDictionary(StageDictionary<T> copyObj) : base(copyObj.StageManager, copyObj.GetDefaultValue()) {CopyFrom(copyObj);}

        public sealed override void CopyFrom(BaseStageDictionary<T> copyObj)
        {
            base.CopyFrom(copyObj);
            Clear();
            foreach (KeyValuePair<Stage, T> stageValue in copyObj.StageValues)
            {
                // Each value is copied through Clone before being added, and Update then stamps
                // the copy with its stage.
                T clone = (T)stageValue.Value.Clone();
                Add(stageValue.Key, clone);
            }
        }

        public override void Update(Stage s, T stageValue)
        {
            base.Update(s, stageValue);
            // Null values are stored but not stamped with a stage.
            if (stageValue == null) return;
            stageValue.Stage = s;
        }
    }

    /// <summary>
    /// Ordered subset of the project's stages; FirstStage and LastStage are default when no stage
    /// is stored.
    /// </summary>
    class StageQuery : SubsetQuery<Stage, AugmentedAVLTree.Tree<Stage>, IReadOnlyListExtended<Stage>>
    {
        public static StageQuery Create(IReadOnlyListExtended<Stage> master) {
            if (master == null) { 
				throw new ArgumentNullException(); 
			}
            return new StageQuery(master); 
        }
        public Stage FirstStage => this.FirstOrDefault();
        public Stage LastStage => this.LastOrDefault();

        private StageQuery(IReadOnlyListExtended<Stage> master) : base(master) { }
    }
}
