using StageDictionaryTree;

namespace LORRAVIA
{
    /// <summary>
    /// One stage of a staged project. Stages are compared by identity. BEFORE_FIRST and AFTER_LAST
    /// are the two sentinels around the project's own stages: staged values read there give the
    /// default and the last set value.
    /// </summary>
    public class Stage
    {
        public static readonly Stage BEFORE_FIRST = new Stage();
        public static readonly Stage AFTER_LAST = new Stage();
    }

    /// <summary>
    /// A project whose values may change from stage to stage. Stages is in stage order.
    /// </summary>
    public interface IStagedProject
    {
        IReadOnlyListExtended<Stage> Stages { get; }
    }

    /// <summary>
    /// A value kept per stage that knows the stage it is stored at.
    /// </summary>
    public interface IStageableValues
    {
        Stage Stage { get; set; }
    }
}
