/*
 * Empty action context that does nothing: appending another context yields that other context
 * unchanged, and renaming returns the same shared instance.
 */
namespace LORRAVIA.CommonCode
{
    public sealed class NoOpStateChangingActionContext : IStateChangingActionContext
    {
        public static NoOpStateChangingActionContext Instance { get; } = new();
        private NoOpStateChangingActionContext() {}
        public void Do(){ }
        public IStateChangingActionContext Append(IStateChangingActionContext other){ return other; }
        public IStateChangingActionContext Rename(string newNameForActionContext) { return this; }
    }
}
