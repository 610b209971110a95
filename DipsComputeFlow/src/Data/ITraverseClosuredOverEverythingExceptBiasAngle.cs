/*
 * Gives a traverse, its columns, and poles queried with a caller-supplied minimum bias angle.
 */
using DipsData.TraverseData;
namespace DipsComputeFlow.Data
{
    public interface ITraverseClosuredOverEverythingExceptBiasAngle
    {
        IEnumerable<PoleWithExtraData> GetPoles(double minBiasAngle);
        IEnumerable<object> GetColumns();
        ITraverseData Traverse { get; }
    }
}
