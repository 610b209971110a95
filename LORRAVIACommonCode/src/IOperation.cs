/*
 * An operation identified by a text description.
 */
namespace LORRAVIA.CommonCode
{
    public interface IOperation
    {
        string operationDescription { get; }
    }
}
