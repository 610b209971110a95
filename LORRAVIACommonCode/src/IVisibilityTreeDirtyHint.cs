namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// This interface serves as a signal for a possible schism between the Visibility and Actual state.  
    /// 
    /// Usage:  Visibility trees are usually set lazily, when the state of the UI calls for it.
    /// However, it is capable of "dirtying" its visibility state when this IVisibilityTreeDirtyHint
    /// returns true even when the UI hasn't asked for a new Visibility state.  By itself,
    /// under this condition, the UI will not respond to such a change.  To force the UI to respond,
    /// use an isolated ICollectionViewSource object and bind its view to the Source property.  This bypasses
    /// the normal complications introduced by the IL backend and collections in general.
    /// </summary>
    public interface IVisibilityTreeDirtyHint
    {
        /// <summary>
        /// returns the dirty state of the visibility tree.  This is meant as a signal only
        /// </summary>
        bool IsDirty { get; }
    }
}
