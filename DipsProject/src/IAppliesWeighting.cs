namespace DipsProject;

/// <summary>
/// A view whose results can be weighted; the weighting command toggles it.
/// </summary>
public interface IAppliesWeighting
{
    bool ApplyWeighting { get; set; }
}
