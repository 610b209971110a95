/*
 * Outcome states for a run; NotSet is zero and so is the default value.
 */
namespace LORRAVIA.CommonCode
{
    public enum ExitState { NotSet = 0, NotRun, Cancelled, Error, Completed, InvalidInput };
}
