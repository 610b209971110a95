/*
 * Plain enums for analysis, charting, contouring, orientation, projection, statistics and unit
 * options. Some are used as arguments elsewhere, such as eIntersectionType, eVectorMode and
 * eContourType in the 3D stereonet service setters. None has explicit values or attributes, so
 * each member's integer is its zero-based position and each enum's default is its first member.
 */
namespace DipsAPI
{
    using System.Text.Json.Serialization;

    public enum eAnalysisType
    {
        Qualitative,
        Quantitative
    }

    public enum eAnchorCoordinateOption
    {
        Spherical,
        Logical
    }

    /// <summary>
    /// Eleven members, from Simple = 0 to Pentagon = 10. Inserting a member before Pentagon would
    /// shift its stored value.
    /// </summary>
    public enum eChartMarkerType
    {
        Simple,
        Cross,
        Polygon,
        Ring,
        Square,
        Star,
        Triangle,
        InvertedTriangle,
        Diamond,
        Plus,
        Pentagon
    }

    public enum eColorInterpolationMethod
    {
        HSLSaturated,
        HSLObtuse,
        HSLAcute,
        RGBLinear
    }

    public enum eContourColorTableMethod
    {
        Interpolate,
        Custom
    }

    /// <summary>
    /// Declared on one line but numbered the same way: Filled = 0, Lines = 1, FilledWithLines = 2.
    /// </summary>
    public enum eContourMode { Filled, Lines, FilledWithLines }

    public enum eContourType
    {
        PoleVectorDensity,
        IntersectionVectorDensity,
        QuantitativeContour
    }

    public enum eCriticalType
    {
        PercentCritical,
        NumberCritical
    }

    public enum eDeSurveryOption
    {
        LinearAtSegmentEnds,
        LinearAtMidPoints
    }

    public enum eDensityDistribution
    {
        Fisher,
        Schmidt
    }

    /// <summary>
    /// PlanarSliding is 0 and DirectToppling is 4, so a field of this type left at its default
    /// reads as PlanarSliding.
    /// </summary>
    public enum eFailureModeOption
    {
        PlanarSliding,
        PlanarSlidingNoLimits,
        WedgeSliding,
        FlexuralToppling,
        DirectToppling
    }

    public enum eFisherDistributionDefinition
    {
        StandardDeviation,
        FisherK
    }

    public enum eHemisphereDrawOption
    {
        Upper,
        Lower
    }

    /// <summary>
    /// With a single member, InverseDistance = 0 is also the default value of any field of this
    /// type.
    /// </summary>
    public enum eInterpolation
    {
        InverseDistance
    }

    /// <summary>
    /// Passed whole to SetIntersectionType. The six members run from AllPoleIntersections = 0 to
    /// MeanSetPlaneAndUserPlaneIntersections = 5.
    /// </summary>
    public enum eIntersectionType
    {
        AllPoleIntersections,
        AllSetVersusSetPoleIntersections,
        SetVersusSetPoleIntersections,
        MeanSetPlaneIntersections,
        UserPlaneIntersections,
        MeanSetPlaneAndUserPlaneIntersections
    }

    public enum eIntervalOption
    {
        Discrete,
        Moving
    }

    public enum eKinematicSensitivityChartType
    {
        CartesianChart,
        PolarChart
    }

    public enum eLineationDirection
    {
        Up,
        Down
    }

    /// <summary>
    /// Eight conventions numbered 0 to 7, with DipDipDirectionOrientation = 0 as the default and
    /// AlphaBetaOrientation = 7.
    /// </summary>
    public enum eOrientationConvention
    {
        DipDipDirectionOrientation,
        StrikeRightDipOrientation,
        StrikeLeftDipOrientation,
        TrendPlungeOrientation,
        Orient123Orientation,
        Orient1SurveyDataOrientation,
        SurveyDataOrientation,
        AlphaBetaOrientation
    }

    public enum eOrientationDataType
    {
        SpotMapping,
        LinearScanline,
        PlanarMapping,
        LinearBoreholeOrientedCore,
        LinearBoreholeTeleviewer,
        CurvedBoreholeOrientedCore,
        CurvedBoreholeTeleviewer,
        Clinorule
    }

    public enum ePoleMode
    {
        Vector,
        Symbolic,
        SymbolicBySet
    }

    public enum eProjectionMethodDrawOption
    {
        EqualAngle,
        EqualArea
    }

    public enum eQualitativeQuantitativeChartType
    {
        Bar,
        Line,
        Pie
    }

    public enum eSeriesType
    {
        ChartSeries,
        XYChartSeries,
        BarChartSeries
    }

    public enum eSetWindowType
    {
        Circular,
        Curved,
        WrappedFreehand,
        Cluster
    }

    public enum eSpacingOption
    {
        TrueSpacing,
        /// <summary>
        /// The semicolon after the closing brace, here and on the unit enums, is an empty
        /// declaration and changes nothing.
        /// </summary>
        ApparentSpacing
    };

    public enum eStatisticalDistributions
    {
        Normal,
        Uniform,
        Triangular,
        Beta,
        Exponential,
        Lognormal,
        Gamma
    }

    public enum eStereonetOverlayOption
    {
        Polar,
        Equatorial,
        CustomOverlay
    }

    public enum eStereonetTrendLabelMode
    {
        NSEW,
        North,
        Degrees,
        NoLabel
    }

    public enum eSymbolStyle
    {
        Square,
        Diamond,
        TriangleUp,
        TriangleDown,
        TriangleLeft,
        TriangleRight,
        CrossVertical,
        CrossDiagonal,
        Asterisk,
        Circle,
        /// <summary>
        /// NoSymbol comes last with value 10, not 0, so a default eSymbolStyle is Square rather
        /// than NoSymbol.
        /// </summary>
        NoSymbol
    }

    public enum eSyntheticJointError
    {
        Normal,
        Uniform,
        RoundOff
    }

    public enum eTextHorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum eUnitFormat
    {
        Numeric,
        Text,
        Currency,
        Date,
        Percentage
    };

    /// <summary>
    /// Metric = 0 is the value an unset field of this type takes.
    /// </summary>
    public enum eUnitSystem
    {
        Metric,
        Imperial
    };

    public enum eUnitType
    {
        Unitless,
        Length,
        Area,
        Volume,
        Force,
        Pressure,
        Angle
    };

    /// <summary>
    /// Passed to SetVectorMode, with Pole = 0 and Dip = 1.
    /// </summary>
    public enum eVectorMode
    {
        Pole,
        Dip
    }

    /// <summary>
    /// A single member, TerzaghiWeighting = 0, which is also the default.
    /// </summary>
    public enum eWeightingOption
    {
        TerzaghiWeighting
    }
}
