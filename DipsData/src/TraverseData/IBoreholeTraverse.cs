using DipsData.BearingData;

namespace DipsData.TraverseData;

/// <summary>
/// Distances are measured along the hole. minBiasAngle sets a limit on the angle between the pole
/// and the hole, and so on how large a weight correction can become.
/// </summary>
public interface IBoreholeTraverse {
    // use to get the weight for the pole bearing at a specified distance
    double GetWeight(TrendPlunge pole, double distance, double minBiasAngle);
    
    // given a distance along the borehole, return the cartesian location of the borehole
    Vector3D GetLocation(double distance);
    
    /// <summary>
    /// Returns the orientation data samples, as in the distinct orientation data from all surveys
    /// </summary>
    IEnumerable<TrendPlunge> GetDistinctSurveyOrientations();
    
    /// <summary>
    /// Returns trajectory points obtained from the well path data
    /// </summary>
    IEnumerable<Vector3D> GetPolyline();
    
    /// <summary>
    /// Returns trajectory points between [depth_start, depth_end]
    /// </summary>
    IReadOnlyList<Vector3D> GetPolylineBetweenDepths(double depthStart, double depthEnd);
}
