/*
 * Defines the protobuf-net data contracts and the list of service interfaces for a remote API.
 * GetDef gathers the service interface types into an APIDefinition, along with one
 * Color-to-ColorSurrogate pair. AABB gets its surrogate differently: it is registered on the
 * default protobuf-net runtime model, and a double-checked lock makes that happen once. Most other
 * classes are plain data carriers whose ProtoMember numbers form the wire format. ProtoInclude
 * tags let ChartOptions and SeriesOptions carry their XY subclasses. Surrogates use implicit
 * operators to turn library types into flat primitive fields and back.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using System.Runtime;
using System.Runtime.CompilerServices;

using Tasks = System.Threading.Tasks;
using IO = System.IO;
using Reflection = System.Reflection;

using ProtoBuf;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;

using AppAPI;
using DipsAPI.DipsModel;
using DipsAPI.CoreTypes;

using LDViewport;
using System.Drawing;

namespace DipsAPI
{
    /// <summary>
    /// Registers LDViewport.AABB with AABBSurrogate on the process-wide RuntimeTypeModel.Default.
    /// The lock and the flag make the registration run at most once, even when several threads call
    /// at the same time.
    /// </summary>
    internal static class AabbProtobufRegistration
    {
        /// <summary>
        /// Private lock object, so no outside code can take the same lock and stall registration.
        /// </summary>
        private static readonly object Gate = new object();
        /// <summary>
        /// Set only inside the lock, and only after Add and SetSurrogate have returned. If either
        /// of them throws, the flag stays false and the next call tries again.
        /// </summary>
        private static bool _done;

        internal static void EnsureRegistered()
        {
            // Fast path taken after the first successful registration, so no lock is needed.
            if (_done) return;
            lock (Gate)
            {
                // Second check: two threads can both pass the first check. The one that enters the
                // lock second returns here instead of adding AABB to the model a second time.
                if (_done) return;
                // Passing false to Add tells protobuf-net not to infer AABB's members itself.
                // SetSurrogate then makes each AABB travel as AABBSurrogate's six floats, using
                // that class's implicit conversions.
                ProtoBuf.Meta.RuntimeTypeModel.Default
                    .Add(typeof(LDViewport.AABB), false)
                    .SetSurrogate(typeof(AABBSurrogate));
                // Marks completion last, so the flag is never seen as set while registration is
                // still half done.
                _done = true;
            }
        }
    }
    public static class APIDef
    {
        /// <summary>
        /// Public entry point for the AABB registration. Call it before AABB values are serialized
        /// with the default model. After the first success, repeated calls return at once.
        /// </summary>
        public static void EnsureGeometryProtobufSurrogates() => AabbProtobufRegistration.EnsureRegistered();

        /// <summary>
        /// Builds a new APIDefinition on every call. The surrogate array holds only the Color pair;
        /// AABB is not in it and is handled by EnsureGeometryProtobufSurrogates instead. The order
        /// of the service types is the order they are handed to APIDefinition.
        /// </summary>
        public static APIDefinition GetDef()
        {
            // Construct the custom surrogate approvals
            (Type, Type) colorSurrogatePair = (typeof(Color), typeof(ColorSurrogate)); // Here we specify the original type and the surrogate type
            (Type, Type)[] customSurrogates = new (Type, Type)[] { colorSurrogatePair };

            // Construct the APIDefinition and return it.
            return new APIDefinition(
                new System.Type[]
                {
                    typeof(InSameModuleReferenceAccessor),
                    typeof(IProjStubService),
                    typeof(IProcessedDataManager),
                    typeof(IStereonet2DServices),
                    typeof(IStereonet3DServices),
                    typeof(IRosetteServices),
                    typeof(IHistogramChartServices),
                    typeof(IScatterChartServices),
                    typeof(ICumulativeChartServices),
                    typeof(IQualitativeQuantitativeChartServices),
                    typeof(IJointSpacingChartServices),
                    typeof(IJointFrequencyChartServices),
                    typeof(IRQDAnalysisChartServices),
                    typeof(IKinematicSensitivityChartServices),
                    typeof(ITraverseServices),
                    typeof(IDataFilterServices),
                    typeof(ISetServices),
                    typeof(IUserPlaneServices),
                    typeof(IFoldServices),
                    typeof(IAppService),
                    typeof(IDefaultProviderServices)
                },
                        customSurrogates
                        );

        }

        /// <summary>
        /// Listed first in GetDef's service array. Its one method takes a ReferenceID and returns
        /// an AnyHelper asynchronously.
        /// </summary>
        [Service] // This attribute makes this an API service with all the methods being available over the API
        public interface InSameModuleReferenceAccessor : IReferenceAccessor
        {
            ValueTask<AnyHelper> GetValue(ReferenceID ID);
        }
    }
    /// <summary>
    /// Holds a direction as two AngleData values. The two factories build the same object and
    /// differ only in the AngleData constructor they call for each angle.
    /// </summary>
    [ProtoContract]
    public class TrendPlunge
    {
        [ProtoMember(1)] public CoreTypes.AngleData Trend;
        [ProtoMember(2)] public CoreTypes.AngleData Plunge;

        /// <summary>
        /// Both arguments go through AngleData.FromRadians. Calling FromDegreeTrendPlunge with the
        /// same numbers would read them as degrees, so choose the factory that matches the unit of
        /// the inputs.
        /// </summary>
        public static TrendPlunge FromRadianTrendPlunge(double TrendRadians, double PlungeRadians)
        {
            return new TrendPlunge()
            {
                Trend = CoreTypes.AngleData.FromRadians(TrendRadians),
                Plunge = CoreTypes.AngleData.FromRadians(PlungeRadians)
            };
        }

        public static TrendPlunge FromDegreeTrendPlunge(double TrendDegrees, double PlungeDegrees)
        {
            return new TrendPlunge()
            {
                Trend = CoreTypes.AngleData.FromDegrees(TrendDegrees),
                Plunge = CoreTypes.AngleData.FromDegrees(PlungeDegrees)
            };
        }
    }
    /// <summary>
    /// Wire form of LDViewport.AABB: tags 1–3 hold the minimum corner and tags 4–6 the maximum
    /// corner. Renumbering them changes the wire format and breaks previously serialized data.
    /// </summary>
    [ProtoContract]
    public sealed class AABBSurrogate
    {
        [ProtoMember(1)] public float MinX { get; set; }
        [ProtoMember(2)] public float MinY { get; set; }
        [ProtoMember(3)] public float MinZ { get; set; }
        [ProtoMember(4)] public float MaxX { get; set; }
        [ProtoMember(5)] public float MaxY { get; set; }
        [ProtoMember(6)] public float MaxZ { get; set; }

        /// <summary>
        /// A null surrogate yields default(AABB) rather than throwing while a Vector3 is built.
        /// Otherwise the Min* fields build the first Vector3 and the Max* fields the second.
        /// </summary>
        public static implicit operator LDViewport.AABB(AABBSurrogate s)
        {
            if (s == null) return default;
            return new LDViewport.AABB(
                new LDViewport.Vector3(s.MinX, s.MinY, s.MinZ),
                new LDViewport.Vector3(s.MaxX, s.MaxY, s.MaxZ));
        }

        /// <summary>
        /// Copies each component of a.Min and a.Max into the matching float property. This is the
        /// inverse of the conversion above, so a round trip rebuilds the same corners.
        /// </summary>
        public static implicit operator AABBSurrogate(LDViewport.AABB a)
        {
            return new AABBSurrogate
            {
                MinX = a.Min.X,
                MinY = a.Min.Y,
                MinZ = a.Min.Z,
                MaxX = a.Max.X,
                MaxY = a.Max.Y,
                MaxZ = a.Max.Z
            };
        }
    }
    /// <summary>
    /// Settings passed to automatic clustering. Several properties get non-zero values from their
    /// initializers, so a freshly constructed instance already carries usable defaults.
    /// </summary>
    [ProtoContract]
    public class AutomaticClusterAnalysisSettings
    {
        [ProtoMember(1)]
        public bool IsWeighted { get; set; }
        [ProtoMember(2)]
        public int MinNumClusters { get; set; }
        [ProtoMember(3)]
        public int MaxNumClusters { get; set; }
        [ProtoMember(4)]
        public double MinimumMembershipDegreePercent { get; set; }
        [ProtoMember(5)]
        public double ConfidenceInterval { get; set; }
        /// <summary>
        /// The initializers give 10 runs, a convergence tolerance of 0.0001, 100 iterations and a
        /// fuzziness of 2.0, before any caller or deserializer sets them.
        /// </summary>
        [ProtoMember(6)]
        public int NumberOfRuns { get; set; } = 10;
        [ProtoMember(7)]
        public double ConvergenceTolerance { get; set; } = 0.0001;
        [ProtoMember(8)]
        public int MaxIterations { get; set; } = 100;
        [ProtoMember(9)]
        public int RandomSeed { get; set; }
        [ProtoMember(10)]
        public double FuzzinessParameter { get; set; } = 2.0;
        /// <summary>
        /// Starts as an empty list, so callers can add headers without a null check. protobuf-net
        /// appends incoming items to an existing list, so after deserialization the list holds just
        /// the items on the wire.
        /// </summary>
        [ProtoMember(11)]
        public List<string> ExtraColumnHeaders { get; set; } = new List<string>();
    }
    /// <summary>
    /// ProtoInclude tag 100 lets a ChartOptions reference be deserialized as an XYChartOptions when
    /// the sender had one. Tag 100 must stay clear of the member tags 1–10 used here.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(100, typeof(XYChartOptions))]
    public class ChartOptions
    {
        [ProtoMember(1)]
        public bool ShowLegend { get; set; }
        [ProtoMember(2)]
        public bool ShowCrosshair { get; set; }
        [ProtoMember(3)]
        public bool HighlightPoints { get; set; }
        [ProtoMember(4)]
        public string ChartTitle { get; set; }
        [ProtoMember(5)]
        public string ChartFooter { get; set; }
        [ProtoMember(6)]
        public bool ChartTitleVisible { get; set; }
        [ProtoMember(7)]
        public bool ChartFooterVisible { get; set; }
        [ProtoMember(8)]
        public FontOptions TitleFont { get; set; }
        [ProtoMember(9)]
        public FontOptions FooterFont { get; set; }
        [ProtoMember(10)]
        public List<SeriesOptions> SeriesOptionsList { get; set; }
    }
    /// <summary>
    /// Reuses member numbers 1–4 even though the base class also uses them. protobuf-net writes
    /// subclass fields in a nested message under the base's include tag 100, so the numbers do not
    /// collide.
    /// </summary>
    [ProtoContract]
    public class XYChartOptions : ChartOptions
    {
        [ProtoMember(1)]
        public bool SwapAxes { get; set; }
        [ProtoMember(2)]
        public double SideMargins { get; set; }
        [ProtoMember(3)]
        public AxisOptions XAxis { get; set; }
        [ProtoMember(4)]
        public AxisOptions YAxis { get; set; }
    }
    /// <summary>
    /// Min and Max are nullable. A null value is not written, so it still reads back as null rather
    /// than 0.
    /// </summary>
    [ProtoContract]
    public class AxisOptions
    {
        [ProtoMember(1)]
        public double? Min { get; set; } = null;
        [ProtoMember(2)]
        public double? Max { get; set; } = null;
        [ProtoMember(3)]
        public bool GridLinesVisible { get; set; }
        [ProtoMember(4)]
        public bool Interlaced { get; set; }
        [ProtoMember(5)]
        public bool Logarithmic { get; set; }
        /// <summary>
        /// The DefaultValue(true) matches the initializer. protobuf-net skips values equal to the
        /// declared default, so true is omitted and false is written. Without the attribute, false
        /// would be treated as the default and omitted, and the initializer would turn it back into
        /// true on read.
        /// </summary>
        [ProtoMember(6), System.ComponentModel.DefaultValue(true)]
        public bool IsVisible { get; set; } = true;
        [ProtoMember(7)]
        public bool Reverse { get; set; }
        [ProtoMember(8)]
        public string Title { get; set; }
        [ProtoMember(9)]
        public FontOptions TitleFont { get; set; }
    }
    [ProtoContract]
    public class FontOptions
    {
        [ProtoMember(1)]
        public bool Italic { get; set; }
        [ProtoMember(2)]
        public bool Bold { get; set; }
        [ProtoMember(3)]
        public bool Underlined { get; set; }
        [ProtoMember(4)]
        public double FontSize { get; set; }
        [ProtoMember(5)]
        public string FontName { get; set; }
    }
    /// <summary>
    /// ProtoInclude tag 101 carries XYSeriesOptions through a SeriesOptions reference, in the same
    /// way ChartOptions uses tag 100.
    /// </summary>
    [ProtoContract]
    [ProtoInclude(101, typeof(XYSeriesOptions))]
    public class SeriesOptions
    {
        [ProtoMember(1)]
        public string SeriesName { get; set; }
        /// <summary>
        /// System.Drawing.Color travels through ColorSurrogate, using the surrogate pair that
        /// GetDef supplies.
        /// </summary>
        [ProtoMember(2)]
        public Color Color { get; set; }
        [ProtoMember(3)]
        public bool ShowLabels { get; set; }
        [ProtoMember(4)]
        public bool ShowInLegend { get; set; }
        [ProtoMember(5)]
        public eSeriesType SeriesType { get; set; }
    }

    [ProtoContract]
    public class XYSeriesOptions : SeriesOptions
    {
        [ProtoMember(1)]
        public bool ShowMarkers { get; set; }
        [ProtoMember(2)]
        public eChartMarkerType MarkerType { get; set; }
        [ProtoMember(3)]
        public double MarkerSize { get; set; }
        /// <summary>
        /// Same DefaultValue pattern as AxisOptions.IsVisible: it keeps an explicit false from
        /// reverting to the true initializer after a round trip.
        /// </summary>
        [ProtoMember(4), System.ComponentModel.DefaultValue(true)]
        public bool CrosshairEnabled { get; set; } = true;
    }

    /// <summary>
    /// Stores a Color as four bytes in tag order A, R, G, B. For example, Color.FromArgb(128, 255,
    /// 0, 0) becomes A=128, R=255, G=0, B=0 and converts back through Color.FromArgb. Named colors
    /// come back as plain ARGB values, so Color.Red read back is not == Color.Red, although its
    /// ToArgb() result is equal.
    /// </summary>
    [ProtoContract]
    public struct ColorSurrogate
    {
        /// <summary>
        /// The fields are private, but ProtoMember still lets protobuf-net read and write them;
        /// code outside the struct sets them only through the implicit conversions.
        /// </summary>
        [ProtoMember(1)] private byte A;
        [ProtoMember(2)] private byte R;
        [ProtoMember(3)] private byte G;
        [ProtoMember(4)] private byte B;

        public static implicit operator Color(ColorSurrogate myClass)
        {
            return Color.FromArgb(myClass.A, myClass.R, myClass.G, myClass.B);
        }

        public static implicit operator ColorSurrogate(Color color)
        {
            return new ColorSurrogate { A = color.A, R = color.R, G = color.G, B = color.B };
        }
    }

    [ProtoContract]
    public class ConeToolEntityInfo
    {
        [ProtoMember(1)]
        public bool IsVisible { get; set; }
        [ProtoMember(2)]
        public string Name { get; set; }
        [ProtoMember(3)]
        public Color Color { get; set; }
        [ProtoMember(4)]
        public Cone Cone { get; set; }
    }

    /// <summary>
    /// Describes a cone by its axis direction, as a trend and plunge, together with an AngleData
    /// for the cone angle.
    /// </summary>
    [ProtoContract]
    public class Cone
    {
        [ProtoMember(1)]
        public TrendPlunge Center { get; set; }
        [ProtoMember(2)]
        public AngleData ConeAngle { get; set; }
    }

    /// <summary>
    /// Carries three independent ContourOptions objects along with ContourType; each one serializes
    /// on its own tag, whichever type is selected.
    /// </summary>
    [ProtoContract]
    public class ContourEntityVisibility
    {
        [ProtoMember(1)]
        public bool IsVisible { get; set; }
        [ProtoMember(2)]
        public eContourType ContourType { get; set; }
        [ProtoMember(3)]
        public ContourOptions PoleVectorDensityContourOptions { get; set; }
        [ProtoMember(4)]
        public ContourOptions IntersectionVectorDensityContourOptions { get; set; }
        [ProtoMember(5)]
        public ContourOptions QuantitativeContourOptions { get; set; }
    }

    [ProtoContract]
    public class VectorDensityContourSettings
    {
        [ProtoMember(1)]
        public eDensityDistribution DensityDistribution { get; set; }
        [ProtoMember(2)]
        public double CountCircleSizePercent { get; set; }
    }

    [ProtoContract]
    public class QuantitativeContourSettings
    {
        [ProtoMember(1)]
        public eInterpolation Interpolation { get; set; }
        [ProtoMember(2)]
        public AngleData LocalAngle { get; set; }
        /// <summary>
        /// Nullable struct: when no column is selected the field is null and is not written.
        /// </summary>
        [ProtoMember(3)]
        public DataDescriptor? SelectedColumn { get; set; }
    }

    [ProtoContract]
    public class ContourOptions
    {
        [ProtoMember(1)]
        public CustomRange CustomRange { get; set; }
        [ProtoMember(2)]
        public int Intervals { get; set; }
        [ProtoMember(3)]
        public eContourMode ContourMode { get; set; }
        [ProtoMember(4)]
        public Color MinColor { get; set; }
        [ProtoMember(5)]
        public Color MaxColor { get; set; }
        [ProtoMember(6)]
        public eColorInterpolationMethod ColorInterpolationMethod { get; set; }
        [ProtoMember(7)]
        public bool FillBelowMinimum { get; set; }
        [ProtoMember(8)]
        public bool FillAboveMaximum { get; set; }
        /// <summary>
        /// Starts as an empty list, so CustomColors is not null after construction, and
        /// deserialized colors are appended to it.
        /// </summary>
        [ProtoMember(9)]
        public List<Color> CustomColors { get; set; } = new List<Color>();
        [ProtoMember(10)]
        public eContourColorTableMethod ContourColorTableMethod { get; set; }
    }

    [ProtoContract]
    public class CumulativePlotSettings
    {
        [ProtoMember(1)]
        public DataDescriptor? SelectedColumn { get; set; }
        [ProtoMember(2)]
        public int NumBins { get; set; }
        [ProtoMember(3)]
        public bool IsWeighted { get; set; }
    }

    /// <summary>
    /// Immutable wrapper around a column name. The implicit conversions let a string be passed
    /// wherever a DataIdentifier is expected, and the reverse. For example, DataIdentifier id =
    /// "Dip"; string s = id; gives back "Dip". The explicit parameterless constructor sets an empty
    /// string, but default(DataIdentifier) and array elements skip it and hold a null DataName.
    /// </summary>
    [ProtoContract]
    public readonly struct DataIdentifier
    {
        [ProtoMember(1)] public readonly string DataName;
        public DataIdentifier() { DataName = string.Empty; }
        public DataIdentifier(string DataName)
        {
            this.DataName = DataName;
        }

        public static implicit operator DataIdentifier(string DataName)
        {
            return new DataIdentifier(DataName);
        }

        public static implicit operator string(DataIdentifier column)
        {
            return column.DataName;
        }
    }

    /// <summary>
    /// Same shape as DataIdentifier, but with no implicit conversions, so a format string must be
    /// wrapped explicitly with new DataFormatter(...).
    /// </summary>
    [ProtoContract]
    public readonly struct DataFormatter
    {
        [ProtoMember(1)] public readonly string DataFormat;
        public DataFormatter() { DataFormat = string.Empty; }

        public DataFormatter(string DataFormat)
        {
            this.DataFormat = DataFormat;
        }
    }

    /// <summary>
    /// Pairs a column identifier with its type. Because DataIdentifier converts from string, new
    /// DataDescriptor("Dip", type) compiles directly.
    /// </summary>
    [ProtoContract]
    public readonly struct DataDescriptor
    {
        [ProtoMember(1)] public readonly DataIdentifier DataName;
        [ProtoMember(2)] public readonly eDataType DataType;

        public DataDescriptor(DataIdentifier DataName, eDataType DataType)
        {
            this.DataName = DataName;
            this.DataType = DataType;
        }
    }

    [ProtoContract]
    public class FullDataFormat
    {
        [ProtoMember(1)] public DataDescriptor Descriptor;
        [ProtoMember(2)] public DataFormatter Format;
    }

    /// <summary>
    /// The constructor creates the list, so CustomColumns is non-null on new instances.
    /// </summary>
    [ProtoContract]
    public class CustomColumnCollection
    {
        [ProtoMember(1)] public List<FullDataFormat> CustomColumns;
        public CustomColumnCollection() { CustomColumns = new List<FullDataFormat>(); }
    }

    /// <summary>
    /// Maps integer keys to raw string values. The constructor creates an empty dictionary, so
    /// RawData starts non-null.
    /// </summary>
    [ProtoContract]
    public class CustomRowRawData
    {
        [ProtoMember(1)] public Dictionary<int, string> RawData;
        public CustomRowRawData() { RawData = new(); }
    }

    /// <summary>
    /// Both strings start empty rather than null.
    /// </summary>
    [ProtoContract]
    public class DataFilter
    {
        [ProtoMember(1)]
        public string Name { get; set; } = String.Empty;
        [ProtoMember(2)]
        public string FilterString { get; set; } = String.Empty;
    }

    /// <summary>
    /// Stores dip and dip direction as plain doubles, not as AngleData as TrendPlunge does.
    /// </summary>
    [ProtoContract]
    public class DipDipDirection
    {
        [ProtoMember(1)] public double Dip;
        [ProtoMember(2)] public double DipDirection;
    }
    /// <summary>
    /// The nullable fields (Distance, X, Y, Z, Persistence) stay null when not set and are then
    /// left off the wire, so they read back as null rather than 0.
    /// </summary>
    [ProtoContract]
    public class DipDipDirectionPole
    {
        [ProtoMember(1)] public DipDipDirection Plane;
        [ProtoMember(2)] public double Quantity;
        [ProtoMember(3)] public double Weight;
        [ProtoMember(4)] public string Traverse;
        [ProtoMember(5)] public double? Distance;
        [ProtoMember(6)] public string Set;
        [ProtoMember(7)] public double? X;
        [ProtoMember(8)] public double? Y;
        [ProtoMember(9)] public double? Z;
        [ProtoMember(10)] public double? Persistence;
    }

    [ProtoContract]
    public class UserPlane
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public Color Color;
        [ProtoMember(3)] public DipDipDirection Plane;
    }

    /// <summary>
    /// The polyline uses CoreTypes.Vector3, not the LDViewport.Vector3 used by AABB.
    /// </summary>
    [ProtoContract]
    public class Traverse
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public eOrientationDataType Type;
        [ProtoMember(3)] public List<CoreTypes.Vector3> Polyline;
    }

    /// <summary>
    /// Keeps unweighted and weighted results side by side. The Fisher K values are nullable, so a
    /// missing value can be told apart from zero.
    /// </summary>
    [ProtoContract]
    public class SetStatistics
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public Color Color;

        [ProtoMember(3)] public DipDipDirection MeanPlane;
        [ProtoMember(4)] public double? FisherK;

        [ProtoMember(5)] public DipDipDirection MeanPlaneWeighted;
        [ProtoMember(6)] public double? FisherKWeighted;
    }

    [ProtoContract]
    public class StatisticalDistribution
    {
        [ProtoMember(1)] public eStatisticalDistributions DistributionFit;
        [ProtoMember(2)] public double Mean;
        [ProtoMember(3)] public double Minimum;
        [ProtoMember(4)] public double Maximum;
        [ProtoMember(5)] public double StandardDeviation;
        [ProtoMember(6)] public double Variance;
    }

    /// <summary>
    /// KolmogorovSmirnovD uses tag 7 and tags 2–6 are unused. Changing the number would change the
    /// wire format and break existing data.
    /// </summary>
    [ProtoContract]
    public class StatisticalDistributionFit
    {
        [ProtoMember(1)] public StatisticalDistribution Distribution;
        [ProtoMember(7)] public double KolmogorovSmirnovD;
    }

    [ProtoContract]
    public class SpacingStatistics
    {
        [ProtoMember(1)] public string Traverse;
        [ProtoMember(2)] public string Set;
        [ProtoMember(3)] public List<StatisticalDistributionFit> TrueSpacingDistributionFits;
        [ProtoMember(4)] public List<StatisticalDistributionFit> ApparentSpacingDistributionFits;
    }

    [ProtoContract]
    public class PersistenceStatistics
    {
        [ProtoMember(1)] public string Traverse;
        [ProtoMember(2)] public string Set;
        [ProtoMember(3)] public List<StatisticalDistributionFit> PersistenceDistributionFits;
    }

    /// <summary>
    /// Has no ProtoContract attributes, so protobuf-net does not treat it as a contract through
    /// these members. Every list starts empty rather than null.
    /// </summary>
    public class DipsResults
    {
        /// <summary>
        /// The extension of an exported results file, without the dot.
        /// </summary>
        public const string fileExtension = "resultsdips";
        public List<DipDipDirectionPole> Poles { get; set; } = new();
        public List<UserPlane> UserPlanes { get; set; } = new();
        public List<SetStatistics> Sets { get; set; } = new();
        public List<Traverse> Traverses { get; set; } = new();
        public bool IsMetric { get; set; }
        public List<SpacingStatistics> SpacingStatistics { get; set; } = new();
        public List<PersistenceStatistics> PersistenceStatistics { get; set; } = new();
    }

    [ProtoContract]
    public class DFNRealizationTemplateEntityVisibility
    {
        /// <summary>
        /// DefaultValue(true) matches the initializer, so an explicit false survives a round trip
        /// instead of reverting to true.
        /// </summary>
        [ProtoMember(1), System.ComponentModel.DefaultValue(true)] public bool IsVisible { get; set; } = true;
        [ProtoMember(2)] public ProtoReference<DFNRealizationTemplate> DFNRealizationTemplateReference { get; set; }
        [ProtoMember(3)] public List<DFNSetRealizationTemplateEntityVisibility> DFNSetRealizationTemplateEntityVisibilities { get; set; } = new();
        [ProtoMember(4)] public int TransparencyPercent { get; set; }
    }

    [ProtoContract]
    public class FractureIntensity
    {
        [ProtoMember(1)] public IntensityMeasure IntensityMeasure;
        /// <summary>
        /// The DefaultValue matches the Average initializer, so only non-Average modes are written.
        /// Tag 3 is unused in this class.
        /// </summary>
        [ProtoMember(2), System.ComponentModel.DefaultValue(StopMode.Average)] public StopMode StopMode = StopMode.Average;
        [ProtoMember(4)] public double P32Target;
        [ProtoMember(5)] public double Gen_TotalFractureArea = 0;
        [ProtoMember(6)] public int Gen_RealizedFractureCount = 0;
    }

    [ProtoContract]
    public class Orientation
    {
        [ProtoMember(1)] public OrientationDistribution Distribution;
        [ProtoMember(3)] public double DipDeg;
        [ProtoMember(4)] public double DirectionDeg;
        [ProtoMember(5)] public double K1;
        [ProtoMember(6)] public double K2;
        [ProtoMember(7)] public double Noise;

        /// <summary>
        /// Maps each listed enum value to its display name. Any other value, such as an integer
        /// cast to the enum, gives an empty string.
        /// </summary>
        static public string Distribution2String(OrientationDistribution distribution)
        {
            return distribution switch
            {
                OrientationDistribution.Constant => "Constant",
                OrientationDistribution.Fisher => "Fisher",
                OrientationDistribution.Bootstrap => "Bootstrap",
                _ => "",
            };
        }
    }
    /// <summary>
    /// Size distribution parameters. Mean and Maximum start at 1.0 and Minimum at 0.1; only Minimum
    /// declares a matching DefaultValue.
    /// </summary>
    [ProtoContract]
    public class ShapeSize
    {
        [ProtoMember(1)] public SizeDistribution Distribution;
        [ProtoMember(2)] public double Mean = 1.0;
        [ProtoMember(3)] public double StandardDeviation;
        [ProtoMember(4), System.ComponentModel.DefaultValue(0.1)] public double Minimum = 0.1;
        [ProtoMember(5)] public double Maximum = 1.0;
        /// <summary>
        /// Covers seven distributions by name. Any other value falls through to an empty string.
        /// </summary>
        static public string Distribution2String(SizeDistribution size)
        {
            return size switch
            {
                SizeDistribution.Constant => "Constant",
                SizeDistribution.Normal => "Normal",
                SizeDistribution.Triangular => "Triangular",
                SizeDistribution.Lognormal => "Lognormal",
                SizeDistribution.Exponential => "Exponential",
                SizeDistribution.Gamma => "Gamma",
                SizeDistribution.Beta => "Beta",
                _ => "",
            };
        }
    }

    [ProtoContract]
    public class Elongation
    {
        [ProtoMember(1)] public ShapeDistribution Distribution;
        [ProtoMember(2)] public double Mean = 1.0;
        [ProtoMember(3)] public double Minimum = 0.1;
        [ProtoMember(4)] public double Maximum = 1.0;
        [ProtoMember(5)] public double AngleDeg;
        /// <summary>
        /// Names only Constant and Uniform. Any other ShapeDistribution value returns an empty
        /// string.
        /// </summary>
        static public string Distribution2String(ShapeDistribution dist)
        {
            return dist switch
            {
                ShapeDistribution.Constant => "Constant",
                ShapeDistribution.Uniform => "Uniform",
                _ => "",
            };
        }
    }

    [ProtoContract]
    public class Rotation
    {
        [ProtoMember(1)] public ShapeDistribution Distribution;
        [ProtoMember(2)] public double MeanDeg;
        [ProtoMember(3)] public double MinimumDeg;
        /// <summary>
        /// DefaultValue(360.0) matches the initializer, so 360 is omitted on the wire and any other
        /// value, including 0, is written and kept.
        /// </summary>
        [ProtoMember(4), System.ComponentModel.DefaultValue(360.0)] public double MaximumDeg = 360.0;
    }

    /// <summary>
    /// Starts with three sides and with non-null Elongation and Rotation objects, so callers can
    /// set their fields directly.
    /// </summary>
    [ProtoContract]
    public class ShapeOptions
    {
        [ProtoMember(1)] public int Sides = 3;
        [ProtoMember(2)] public Elongation Elongation = new Elongation();
        [ProtoMember(3)] public Rotation Rotation = new Rotation();
    }
}
