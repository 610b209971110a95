using CSharpFunctionalExtensions;
using DipsData.BearingData;
using DipsData.PoleData;
using MathNet.Numerics;
using System.Linq;

namespace DipsData.TraverseData
{
    /// <summary>
    /// Use to define input data between intersection check and display options for the particular type of distance based displays (i.e: core, televiewer, wirelins).
    /// Individual traverse type classes are wrapped in a traverse data where we collect together any additional details required to apply a particular distance discretization (e.g. oriented core has a top of core, televiewer has what arbitrary angle is supplied when the borehole is ran)
    /// </summary>
    public readonly struct OrientedCoreDiscontinuity
    {
        /// <summary>
        /// These are raw core angles. They are converted to a world pole only when processed
        /// against the traverse.
        /// </summary>
        public readonly AlphaBeta Bearing;

        public readonly double Distance;

        /// <summary>
        /// This is optional. The Pole is given the location computed from the traverse depth rather
        /// than this value.
        /// </summary>
        public readonly Maybe<Vector3D> Location;

        public readonly Maybe<double> Persistence;

        /// <summary>
        /// The count of identical features that this record stands for. It is carried to the Pole
        /// unchanged.
        /// </summary>
        public readonly double Quantity;

        public OrientedCoreDiscontinuity(AlphaBeta bearing, double quantity, double distance, Maybe<Vector3D> location, Maybe<double> persistence)
        {
            Bearing = bearing;
            Distance = distance;
            Location = location;
            Persistence = persistence;
            Quantity = quantity;
        }
    }

    /// <summary>
    /// Use to define input data between intersection check and display options for the particular type of distance based displays (i.e: core, televiewer, wirelins).
    /// Individual traverse type classes are wrapped in a traverse data where we collect together any additional details required to apply a particular distance discretization (e.g. oriented core has a top of core, televiewer has what arbitrary angle is supplied when the borehole is ran)
    /// </summary>
    public readonly struct TeleviewerDiscontinuity
    {
        public readonly TrendPlunge Bearing;

        public readonly double Distance;

        public readonly Maybe<Vector3D> Location;

        public readonly Maybe<double> Persistence;

        public readonly double Quantity;

        public TeleviewerDiscontinuity(TrendPlunge bearing, double quantity, double distance, Maybe<Vector3D> location, Maybe<double> persistence)
        {
            Bearing = bearing;
            Distance = distance;
            Location = location;
            Persistence = persistence;
            Quantity = quantity;
        }
    }

    /// <summary>
    /// Use to define input data between intersection check and display options for the particular type of distance based displays (i.e: core, televiewer, wirelins).
    /// Individual traverse type classes are wrapped in a traverse data where we collect together any additional details required to apply a particular distance discretization (e.g. oriented core has a top of core, televiewer has what arbitrary angle is supplied when the borehole is ran)
    /// </summary>
    public readonly struct SpotMappingDiscontinuity
    {
        public readonly TrendPlunge Bearing;

        /// <summary>
        /// Spot mapping has no depth. Any location comes only from this field.
        /// </summary>
        public readonly Maybe<Vector3D> Location;

        public readonly Maybe<double> Persistence;

        public readonly double Quantity;

        /// <summary>
        /// The distance along a linear scanline; None for spot and planar mapping.
        /// </summary>
        public readonly Maybe<double> Distance;

        public SpotMappingDiscontinuity(TrendPlunge bearing, double quantity, Maybe<Vector3D> location, Maybe<double> persistence, Maybe<double> distance = default)
        {
            Bearing = bearing;
            Distance = distance;
            Location = location;
            Persistence = persistence;
            Quantity = quantity;
        }
    }

    /// <summary>
    /// Use to define actual traverse which will map the argument of discontinuity to the actual traverse effect visible to the user/poler. 
    /// Traverse is a transformation of the read dip + direction to be relative to the supplied orientation of the traverse object. I.e we have dips + directions relative to the orientation line and need them in real world coordinates, hence want dip direction -> ^^^ dip direction.
    /// </summary>
    public class OrientedCoreTraverseData : ITraverseData<OrientedCoreDiscontinuity>, ITraverseData
    {
        private readonly IOrientedCoreTraverse _traverse;

        public OrientedCoreTraverseData(string name, IOrientedCoreTraverse traverse)
        {
            Name = name;
            _traverse = traverse;
        }

        public string Name { get; }

        /// <summary>
        /// Exposed as object so traverse data of different kinds can be held together.
        /// </summary>
        public object Traverse { get { return _traverse; } }

        /// <summary>
        /// Because distance may do into amost any subtype of traverse we just use IBoreholeTraverse and provide access to 
        /// the common methods to the traverse system
        /// </summary>
        /// <param name="minBiasAngle"></param>
        /// <param name="poleInput"></param>
        /// <returns>Containts all pole data within respective quantities to show direct properties of the pole or view the pole out.</returns>
        public Pole ProcessPoleBearing(double minBiasAngle, OrientedCoreDiscontinuity poleInput)
        {
            TrendPlunge bearing;
            double weight;
            Vector3D location;
            // The bearing, weight and location are all computed together from the same depth.
            Pole.ProcessOrientedCoreBoreholeTraverseData(_traverse, minBiasAngle, poleInput.Bearing, poleInput.Distance, out bearing, out weight, out location);
            return new Pole(
                bearing,
                poleInput.Quantity,
                weight,
                poleInput.Distance,
                location,
                poleInput.Persistence );
        }
    }

    /// <summary>
    /// Use for televiewer and similar, when processing uses an angle from top of core - this angle being abitrary since the core orientation from the borehole policy (down or up) in the televiewer is arbitrary.
    /// Use to define actual traverse which will map the argument of discontinuity to the actual traverse effect visible to the user/poler. 
    /// Traverse is a transformation of the read dip + direction to be relative to the supplied orientation of the traverse object. I.e we have dips + directions relative to the orientation line and need them in real world coordinates, hence want dip direction -> ^^^ dip direction.
    /// </summary>
    public class TeleviewerTraverseData : ITraverseData<TeleviewerDiscontinuity>, ITraverseData
    {
        private readonly ITeleviewerTraverse _traverse;
        /// <summary>
        /// Applied during processing to turn measured bearings into the grid reference. The
        /// traverse itself never sees it.
        /// </summary>
        private readonly TrendBearing _declinationCorrection;

        public TeleviewerTraverseData(string name, ITeleviewerTraverse traverse, TrendBearing declinationCorrection)
        {
            Name = name;
            _traverse = traverse;
            _declinationCorrection = declinationCorrection;
        }

        public string Name { get; }

        public object Traverse { get { return _traverse; } }

        /// <summary>
        /// Because distance may do into amost any subtype of traverse we just use IBoreholeTraverse and provide access to 
        /// the common methods to the traverse system
        /// </summary>
        /// <param name="minBiasAngle"></param>
        /// <param name="poleInput"></param>
        /// <returns>Containts all pole data within respective quantities to show direct properties of the pole or view the pole out.</returns>
        public Pole ProcessPoleBearing(double minBiasAngle, TeleviewerDiscontinuity poleInput)
        {
            TrendPlunge bearing;
            double weight;
            Vector3D location;
            Pole.ProcessTeleviewerBoreholeTraverseData(_traverse, minBiasAngle, _declinationCorrection, poleInput.Bearing, poleInput.Distance, out bearing, out weight, out location);
            return new Pole(
                bearing,
                poleInput.Quantity,
                weight,
                poleInput.Distance,
                location,
                poleInput.Persistence);
        }
    }

    /// <summary>
    /// Use for spot mapping whereby distance based margins have no effect.
    /// </summary>
    public class SpotMappingTraverseData : ITraverseData<SpotMappingDiscontinuity>, ITraverseData
    {
        private readonly ISpotMappingTraverse _traverse;
        private readonly TrendBearing _declinationCorrection;

        public SpotMappingTraverseData(string name, ISpotMappingTraverse traverse, TrendBearing declinationCorrection)
        {
            Name = name;
            _traverse = traverse;
            _declinationCorrection = declinationCorrection;
        }

        public string Name { get; }

        public object Traverse { get { return _traverse; } }

        /// <summary>
        /// Because distance may do into amost any subtype of traverse we just use IBoreholeTraverse and provide access to 
        /// the common methods to the traverse system
        /// </summary>
        /// <param name="minBiasAngle"></param>
        /// <param name="poleInput"></param>
        /// <returns>Containts all pole data within respective quantities to show direct properties of the pole or view the pole out.</returns>
        public Pole ProcessPoleBearing(double minBiasAngle, SpotMappingDiscontinuity poleInput)
        {
            TrendPlunge bearing;
            double weight;
            Pole.ProcessSpotMappingTraverseData(_traverse, minBiasAngle, _declinationCorrection, poleInput.Bearing, out bearing, out weight);
            return new Pole(
                bearing,
                poleInput.Quantity,
                weight,
                poleInput.Distance,
                poleInput.Location,
                poleInput.Persistence);
        }
    }   
}
