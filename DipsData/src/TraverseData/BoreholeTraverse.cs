/*
 * Borehole traverses hold a survey and turn measurements taken along the hole into absolute poles,
 * weights and positions. The oriented-core variant reads the downhole direction at a distance from
 * the survey and passes it, with the stored angle from top of core, into the alpha/beta transform.
 * The televiewer variant only normalizes a bearing that is already given as trend/plunge. Both
 * weight poles against the survey segment direction at the same distance, and both answer location
 * and polyline queries directly from the survey.
 */
using DipsData.BearingData;
using MathNet.Numerics;
using System.Collections.Generic;
using System.Linq;

namespace DipsData.TraverseData
{
    /// <summary>
    /// Differs from the televiewer traverse with the use of angle from top of core.
    /// </summary>
    public class BoreholeOrientedCoreTraverse : IOrientedCoreTraverse, IBoreholeTraverse
    {
        private SurveyData _survey;
        /// <summary>
        /// Passed to every alpha/beta conversion as the reference for beta around the core.
        /// </summary>
        private double _angleFromTopOfCore;

        public BoreholeOrientedCoreTraverse(SurveyData survey, double angleFromTopOfCore)
        {
            _survey = survey;
            _angleFromTopOfCore = angleFromTopOfCore;
        }

        /// <summary>
        /// Builds a straight hole from two survey points with the same orientation, one at distance
        /// 0 and one at length, joined by linear endpoint desurveying.
        /// </summary>
        public BoreholeOrientedCoreTraverse(Linear traverseOrientation, Vector3D collarLocation, double length, double angleFromTopOfCore)
        {
            _survey = new SurveyData(SurveyData.eDesurveyOption.LINEAR_ENDPOINTS, collarLocation, new List<SurveyData.SurveyDataPoint>() {
                new SurveyData.SurveyDataPoint(traverseOrientation, 0),
                new SurveyData.SurveyDataPoint(traverseOrientation, length)
            });

            _angleFromTopOfCore = angleFromTopOfCore;
        }

        /// <summary>
        /// The survey direction is looked up at the discontinuity's own distance, because a curved
        /// hole changes direction along its length. The result is then normalized with negative
        /// plunge not allowed.
        /// </summary>
        public TrendPlunge GetProcessedPole(AlphaBeta alphaBeta, double distance)
        {
            Linear downholeDirection = _survey.GetSegmentTrendPlunge(distance);
            TrendPlunge pole = alphaBeta.GetTrendPlunge(_angleFromTopOfCore, downholeDirection);
            return pole.EnsureBearingValidRange(false);
        }

        /// <summary>
        /// The weight depends on the pole and the hole segment direction at this distance;
        /// minBiasAngle is passed straight to the Terzaghi weighting.
        /// </summary>
        public double GetWeight(TrendPlunge pole, double distance, double minBiasAngle)
        {
            Linear downholeDirection = _survey.GetSegmentTrendPlunge(distance);
            return TerzaghiWeighting.ComputeWeightLinear(minBiasAngle, downholeDirection, pole);
        }

        public Vector3D GetLocation(double distance)
        {
            return _survey.ComputeLocation(distance);
        }

        /// <summary>
        /// Repeated survey bearings are collapsed using the bearing type's equality.
        /// </summary>
        public IEnumerable<TrendPlunge> GetDistinctSurveyOrientations()
        {
            return _survey.SurveyFile.Select((point) => point.Bearing).Distinct();
        }

        public IEnumerable<Vector3D> GetPolyline()
        {
            return _survey.DesurveyTraversePath.Select((p)=>p.Location);
        }

        public IReadOnlyList<Vector3D> GetPolylineBetweenDepths(double depthStart, double depthEnd)
        {
            return _survey.GetPolylineBetweenDistances(depthStart, depthEnd);
        }
    } 

    /// <summary>
    /// Differs from the oriented core traverse with the absence of top of core.
    /// </summary>
    public class BoreholeTeleviewerTraverse : ITeleviewerTraverse, IBoreholeTraverse
    {
        private SurveyData _survey;

        public BoreholeTeleviewerTraverse(SurveyData survey)
        {
            _survey = survey;
        }

        /// <summary>
        /// Same straight two-point survey as the oriented-core constructor, with no top-of-core
        /// angle.
        /// </summary>
        public BoreholeTeleviewerTraverse(Linear traverseOrientation, Vector3D collarLocation, double length)
        {
            _survey = new SurveyData(SurveyData.eDesurveyOption.LINEAR_ENDPOINTS, collarLocation, new List<SurveyData.SurveyDataPoint>() {
                new SurveyData.SurveyDataPoint(traverseOrientation, 0d),
                new SurveyData.SurveyDataPoint(traverseOrientation, length)
            });
        }

        /// <summary>
        /// Televiewer bearings are already in world coordinates, so distance is not used here and
        /// only the range is normalized.
        /// </summary>
        public TrendPlunge GetProcessedPole(TrendPlunge bearing, double distance)
        {
            return bearing.EnsureBearingValidRange(false);
        }

        public double GetWeight(TrendPlunge pole, double distance, double minBiasAngle)
        {
            Linear downholeDirection = _survey.GetSegmentTrendPlunge(distance);
            return TerzaghiWeighting.ComputeWeightLinear(minBiasAngle, downholeDirection, pole);
        }

        public Vector3D GetLocation(double distance)
        {
            return _survey.ComputeLocation(distance);
        }

        public IEnumerable<TrendPlunge> GetDistinctSurveyOrientations()
        {
            return _survey.SurveyFile.Select((point) => point.Bearing).Distinct();
        }

        public IEnumerable<Vector3D> GetPolyline()
        {
            return _survey.DesurveyTraversePath.Select((p) => p.Location);
        }

        public IReadOnlyList<Vector3D> GetPolylineBetweenDepths(double depthStart, double depthEnd)
        {
            return _survey.GetPolylineBetweenDistances(depthStart, depthEnd);
        }
    }
}
