/*
 * A visibility object that exposes a delete command and a delete action context.
 */
namespace LORRAVIA.CommonCode
{
    public interface IDeletableVisibilityObject : IVisibilityObject
    {
        CommunityToolkit.Mvvm.Input.IRelayCommand DeleteCommand { get; }

        IStateChangingActionContext GetDeleteAction();
    }
}
