/*
 * Supplies poles with their extra data through one parameterless enumerable query.
 */
namespace DipsComputeFlow.Data;
public interface IPolesProvider
{
    public IEnumerable<PoleWithExtraData> GetAllPoles();
}
