namespace LORRAVIA.CommonCode;
/// <summary>
/// Tracks the single entity currently being edited, which need not be part of the data model.
/// </summary>
public interface ITempEntityTracker
{
    /// <summary> The Entity that is being edited. It is referenced this way because it may or may not exist in the data model. </summary>
    object ActiveTempEntity { get; }

    void SetActiveTempEntity(object entity);
}
