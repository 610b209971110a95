/*
 * Describes the settings of a list of views as plain public-field structs nested inside
 * ViewSettingsInfo. Each StereonetViewSettings entry holds a view type, an identifier string and a
 * filter number. It also holds one options struct each for display, rosette, vector contours,
 * intersection contours, symbols and kinematic analysis. Nothing here reads, checks or converts
 * data; the only behaviour is the parameterless constructors, which set starting values and
 * allocate the lists. Every container is a struct, so assigning one copies its fields, but the
 * List fields in the copy still refer to the same list objects.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DipsLegacyFileReader.Data
{
    /// <summary>
    /// A value type with a parameterless constructor: new ViewSettingsInfo() allocates the list,
    /// but default(ViewSettingsInfo), an unassigned field or a fresh array element skips the
    /// constructor and leaves StereonetViewList null, so calling Add on it then throws
    /// NullReferenceException.
    /// </summary>
    public struct ViewSettingsInfo
    {
        /// <summary>
        /// Holds one entry per view in the order they are added; nothing here sorts entries or
        /// rejects duplicates by GUID or type.
        /// </summary>
        public List<StereonetViewSettings> StereonetViewList;

        /// <summary>
        /// Parameterless struct constructors need C# 10 or later, and this one runs only for an
        /// explicit new expression, never for zero-filled values.
        /// </summary>
        public ViewSettingsInfo()
        {
            StereonetViewList = new List<StereonetViewSettings>();
        }

        /// <summary>
        /// Identifies the kind of view an entry describes; the values are 0, 1 and 2 in declaration
        /// order, and GRID_DATA_VIEW (0) is what both the constructor below and a zero-filled entry
        /// hold.
        /// </summary>
        public enum eViewType
        {
            GRID_DATA_VIEW = 0,
            STEREONET2D_PLOT_VIEW,
            STEREONET3D_PLOT_VIEW
        };

        /// <summary>
        /// Settings for one view. The option fields are structs, so copying view.Display into a
        /// local and changing the local leaves the entry untouched until it is assigned back. For
        /// an entry held in a List, list[i].Display.ShowLegend = true does not compile, because the
        /// indexer returns a copy, so the whole entry must be read, changed and stored back at
        /// index i.
        /// </summary>
        public struct StereonetViewSettings
        {
            /// <summary>
            /// Gives each options struct its own constructor defaults instead of zero-filling. The
            /// exception is RosettePlot, whose struct has no constructor, so new gives all zeros
            /// and false there.
            /// </summary>
            public StereonetViewSettings()
            {
                Type = eViewType.GRID_DATA_VIEW;
                // GUID starts null rather than empty, and it is a plain string with no format
                // check here.
                GUID = null;
                FilterID = 0;
                Display = new DisplayOptions();
                RosettePlot = new RosetteOptions();
                // ContourVector and ContourIntersection are separate values, each with its own
                // CustomColors list, so changing one leaves the other as it was.
                ContourVector = new ContourOptions();
                ContourIntersection = new ContourOptions();
                SymbolicPlot = new SymbolicOptions();
                Kinematic = new KinematicOptions();
            }
            public eViewType Type;
            public string GUID;
            public int FilterID;
            public DisplayOptions Display;
            public RosetteOptions RosettePlot;
            public ContourOptions ContourVector;
            public ContourOptions ContourIntersection;
            public SymbolicOptions SymbolicPlot;
            public KinematicOptions Kinematic;
            public struct DisplayOptions
            {
                /// <summary>
                /// Starts nearly everything off. Every Show flag except ShowFilterLabel is false,
                /// widths, tick spacing and overlay angles are 0, and most colours are new Color().
                /// The few non-zero starting values are grouped at the end of this constructor.
                /// </summary>
                public DisplayOptions()
                {
                    ShowVectors = false;
                    VectorType = eVector.VECTOR_POLE;
                    ShowContours = false;
                    ContourType = eContour.VECTOR;
                    ApplyTerzaghiWeighting = false;
                    ShowLegend = false;
                    ShowSymbolsLegend = false;
                    ShowContourLegend = false;
                    ShowKinematicLegend = false;
                    ShowMajorPlanesLegend = false;
                    ShowPropertiesLegend = false;
                    ShowIntersections = false;
                    ShowMajorPlanes = false;
                    ShowUserPlanes = false;
                    ShowMeanSetPlanes = false;
                    ShowGridDataPlanes = false;
                    ShowTools = false;
                    ShowArrow = false;
                    ShowCone = false;
                    ShowEllipse = false;
                    ShowFoldAnalysis = false;
                    ShowIntersectionCalculator = false;
                    ShowLineSegment = false;
                    ShowPitchGrid = false;
                    ShowPolygon = false;
                    ShowPolyline = false;
                    ShowRectangle = false;
                    ShowText = false;
                    ShowTrendLine = false;
                    ShowSetWindows = false;
                    ShowStereonetOverlay = false;
                    StereonetOverlayType = eOverlay.POLAR;
                    StereonetOverlayPlunge = 0.0;
                    StereonetOverlayTrend = 0.0;
                    ShowGlobalMean = false;
                    ShowGlobalBestFit = false;
                    ShowTraverses = false;
                    ShowTraverseAllPoints = false;
                    ShowTraverseLastPoint = false;
                    StereonetMode = eStereonetMode.ROSETTE;
                    ShowStereoGridCenterCross = false;
                    ShowStereoGridExteriorTicks = false;
                    ShowStereoGridCrossHairs = false;
                    ShowStereoGridPerimeterCircle = false;
                    StereonetInnerGridWidth = 0;
                    StereonetOuterGridWidth = 0;
                    StereonetOverlayWidth = 0;
                    StereonetLineWidth = 0;
                    StereonetTickSpacing = 0;
                    DirectionLabels = eDirectionLabels.NONE;
                    Projection = eProjection.EQUAL_ANGLE;
                    Hemisphere = eHemisphere.LOWER;
                    // new Color() equals Color.Empty: transparent black with IsEmpty true, unlike
                    // Color.FromArgb(0, 0, 0, 0), whose IsEmpty is false, so IsEmpty tells an
                    // unset colour from one set through FromArgb.
                    Stereonet2DColor = new Color();
                    BackgroundColor = new Color();
                    OuterGridColor = new Color();
                    InnerGridColor = new Color();
                    LabelTextColor = new Color();
                    OverlayColor = new Color();
                    GlobalMeanColor = new Color();
                    GlobalBestFitColor = new Color();
                    SetWindowColor = new Color();
                    UserPlaneColor = new Color();
                    MeanSetPlaneColor = new Color();
                    VariabilityConeColor = new Color();
                    ConfidenceConeColor = new Color();
                    ArrowColor = new Color();
                    ConeColor = new Color();
                    PitchGridColor = new Color();
                    TextColor = new Color();
                    TrendLineColor = new Color();
                    EllipseColor = new Color();
                    LineSegmentColor = new Color();
                    PolygonColor = new Color();
                    PolylineColor = new Color();
                    RectangleColor = new Color();
                    FoldAnalysisColor = new Color();
                    RosetteWedgeColor = new Color();
                    RosetteTextColor = new Color();
                    Stereonet3DShowAxis3D = false;
                    Stereonet3DShowStereonet2D = false;
                    Stereonet3DShowVectorLines = false;
                    Stereonet3DShowVectorProjection = false;
                    Stereonet3DShowPlaneProjection = false;

                    // ShowFilterLabel is the only display flag that starts true.
                    ShowFilterLabel = true;
                    // Starts at 3; as an int it holds whole sizes only, and no range is enforced
                    // here.
                    LabelTextSize = 3;

                    // The three-argument FromArgb sets alpha to 255, so this grey, 128 on each
                    // channel, is opaque; the same holds for the two 3D colours set below.
                    IntersectionCalculatorColor = Color.FromArgb(128, 128, 128);

                    // WIREFRAME is 1, so a constructed DisplayOptions differs here from a
                    // zero-filled one, which would hold HIDE.
                    Stereonet3DSphereType = eSphereType.WIREFRAME;
                    Stereonet3DColor = Color.FromArgb(192, 192, 192);
                    Stereonet3DPolePlaneColor = Color.FromArgb(192, 160, 50);
                }

                public bool ShowVectors;
                public eVector VectorType;
                public bool ShowContours;
                public eContour ContourType;
                public bool ApplyTerzaghiWeighting;
                public bool ShowLegend;
                public bool ShowSymbolsLegend;
                public bool ShowContourLegend;
                public bool ShowKinematicLegend;
                public bool ShowMajorPlanesLegend;
                public bool ShowPropertiesLegend;
                public bool ShowIntersections;
                public bool ShowMajorPlanes;
                public bool ShowUserPlanes;
                public bool ShowMeanSetPlanes;
                public bool ShowGridDataPlanes;
                public bool ShowTools;
                public bool ShowArrow;
                public bool ShowCone;
                public bool ShowEllipse;
                public bool ShowFoldAnalysis;
                public bool ShowIntersectionCalculator;
                public bool ShowLineSegment;
                public bool ShowPitchGrid;
                public bool ShowPolygon;
                public bool ShowPolyline;
                public bool ShowRectangle;
                public bool ShowText;
                public bool ShowTrendLine;
                public System.Drawing.Color Stereonet2DColor;
                public System.Drawing.Color BackgroundColor;
                public System.Drawing.Color OuterGridColor;
                public System.Drawing.Color InnerGridColor;
                public System.Drawing.Color LabelTextColor;
                public bool ShowSetWindows;
                public bool ShowStereonetOverlay;
                public eOverlay StereonetOverlayType;
                /// <summary>
                /// The overlay angles are doubles with no unit conversion or range check here; both
                /// start at 0.0.
                /// </summary>
                public double StereonetOverlayPlunge;
                public double StereonetOverlayTrend;
                public System.Drawing.Color OverlayColor;
                public bool ShowGlobalMean;
                public bool ShowGlobalBestFit;
                public System.Drawing.Color GlobalMeanColor;
                public System.Drawing.Color GlobalBestFitColor;
                public bool ShowTraverses;
                public bool ShowTraverseAllPoints;
                public bool ShowTraverseLastPoint;
                public System.Drawing.Color SetWindowColor;
                public System.Drawing.Color UserPlaneColor;
                public System.Drawing.Color MeanSetPlaneColor;
                public System.Drawing.Color VariabilityConeColor;
                public System.Drawing.Color ConfidenceConeColor;
                public System.Drawing.Color ArrowColor;
                public System.Drawing.Color ConeColor;
                public System.Drawing.Color PitchGridColor;
                public eStereonetMode StereonetMode;
                public bool ShowStereoGridCenterCross;
                public bool ShowStereoGridExteriorTicks;
                public bool ShowStereoGridCrossHairs;
                public bool ShowStereoGridPerimeterCircle;
                /// <summary>
                /// These widths and the tick spacing are ints that all start at 0; nothing here
                /// rejects negative values.
                /// </summary>
                public int StereonetInnerGridWidth;
                public int StereonetOuterGridWidth;
                public int StereonetOverlayWidth;
                public int StereonetLineWidth;
                public int StereonetTickSpacing;
                public System.Drawing.Color TextColor;
                public System.Drawing.Color TrendLineColor;
                public System.Drawing.Color EllipseColor;
                public System.Drawing.Color LineSegmentColor;
                public System.Drawing.Color PolygonColor;
                public System.Drawing.Color PolylineColor;
                public System.Drawing.Color RectangleColor;
                public bool ShowFilterLabel;
                public int LabelTextSize;
                public System.Drawing.Color IntersectionCalculatorColor;
                public System.Drawing.Color FoldAnalysisColor;
                public eDirectionLabels DirectionLabels;
                public eProjection Projection;
                public eHemisphere Hemisphere;
                public System.Drawing.Color RosetteWedgeColor;
                public System.Drawing.Color RosetteTextColor;
                public eSphereType Stereonet3DSphereType;
                public bool Stereonet3DShowAxis3D;
                public bool Stereonet3DShowStereonet2D;
                public bool Stereonet3DShowVectorLines;
                public bool Stereonet3DShowVectorProjection;
                public bool Stereonet3DShowPlaneProjection;
                public System.Drawing.Color Stereonet3DColor;
                public System.Drawing.Color Stereonet3DPolePlaneColor;

                /// <summary>
                /// Values are explicit, so casting the int 2 gives VECTOR_SCATTER; an int outside 0
                /// to 2 still casts without error but matches no named member.
                /// </summary>
                public enum eVector
                {
                    VECTOR_POLE = 0,
                    VECTOR_SYMBOLIC = 1,
                    VECTOR_SCATTER = 2
                };

                public enum eContour
                {
                    VECTOR = 0,
                    INTERSECTION = 1,
                    QUANTITATIVE = 2
                };

                public enum eOverlay
                {
                    POLAR = 0,
                    EQUATORIAL = 1,
                    CUSTOM = 2
                };

                /// <summary>
                /// Implicit numbering gives ROSETTE 0, POLE 1 and DIP 2, so inserting a member
                /// before DIP would change DIP's number.
                /// </summary>
                public enum eStereonetMode
                {
                    ROSETTE = 0,
                    POLE,
                    DIP
                };

                /// <summary>
                /// The numbers 0 to 3 are explicit, so reordering these lines keeps each member's
                /// value.
                /// </summary>
                public enum eDirectionLabels
                {
                    NONE = 0,
                    NORTH = 1,
                    NSEW = 2,
                    DEGREES = 3
                };

                public enum eProjection
                {
                    EQUAL_ANGLE = 0,
                    EQUAL_AREA = 1
                };

                public enum eHemisphere
                {
                    LOWER = 0,
                    UPPER = 1
                };

                /// <summary>
                /// HIDE is 0, so only a zero-filled DisplayOptions holds it for
                /// Stereonet3DSphereType; the constructor picks WIREFRAME.
                /// </summary>
                public enum eSphereType
                {
                    HIDE = 0,
                    WIREFRAME = 1,
                    FILL = 2
                };
            }
            /// <summary>
            /// Contour colouring options; StereonetViewSettings keeps two instances of it, one for
            /// vector contours and one for intersection contours.
            /// </summary>
            public struct ContourOptions
            {
                /// <summary>
                /// PresetName starts null, and FillMode, FillMethod and
                /// DensityCalculationDistribution start at the 0 member of their enums. The result
                /// matches a zero-filled ContourOptions except for CustomColors, which is an empty
                /// list here but null under default.
                /// </summary>
                public ContourOptions()
                {
                    PresetName = null;
                    AutoRange = false;
                    NumIntervals = 0;
                    FillMode = eFillMode.FILLED;
                    ColorMin = new Color();
                    ColorMax = new Color();
                    FillMethod = eFillMethod.HSL_SATURATED;
                    FillBelowMin = false;
                    FillAboveMax = false;
                    DensityCalculationDistribution = eDistribution.FISHER;
                    CountCircleSize = 0.0;
                    CustomMin = 0.0;
                    CustomMax = 0.0;
                    CustomColors = new List<System.Drawing.Color>();
                }
                public string PresetName;
                public bool AutoRange;
                public int NumIntervals;
                public enum eFillMode
                {
                    FILLED = 0,
                    LINES,
                    FILLED_WITH_LINES
                };
                public eFillMode FillMode;
                public System.Drawing.Color ColorMin;
                public System.Drawing.Color ColorMax;
                /// <summary>
                /// HSL_SATURATED through CUSTOM take the values 0 to 4 in declaration order.
                /// </summary>
                public enum eFillMethod
                {
                    HSL_SATURATED = 0,
                    HSL_OBTUSE,
                    HSL_ACUTE,
                    RGB_LINEAR,
                    CUSTOM
                };
                public eFillMethod FillMethod;
                public bool FillBelowMin;
                public bool FillAboveMax;
                /// <summary>
                /// FISHER is 0 and SCHMIDT is 1; the trailing comma is legal C# and adds no member.
                /// </summary>
                public enum eDistribution
                {
                    FISHER = 0,
                    SCHMIDT,
                };
                public eDistribution DensityCalculationDistribution;
                public double CountCircleSize;
                /// <summary>
                /// Starts empty, and nothing here ties its length to NumIntervals or to FillMethod
                /// being CUSTOM, so the two are not guaranteed to agree.
                /// </summary>
                public List<System.Drawing.Color> CustomColors;
                /// <summary>
                /// CustomMin and CustomMax both start at 0.0, and nothing here checks that the
                /// minimum is below the maximum.
                /// </summary>
                public double CustomMin;
                public double CustomMax;
            }
            /// <summary>
            /// Keeps the Symbolic settings, the Scatter settings and the IsScatterPlot flag side by
            /// side; changing the flag neither clears nor converts either group.
            /// </summary>
            public struct SymbolicOptions
            {
                /// <summary>
                /// Scatter comes from new ScatterSettings(), and that struct has no constructor, so
                /// its scales start at 0.0, Fill is false and every colour is empty.
                /// </summary>
                public SymbolicOptions()
                {
                    IsScatterPlot = false;
                    Symbolic = new SymbolicSettings();
                    Scatter = new ScatterSettings();
                    SymbolList = new List<Symbol>();
                }
                public SymbolicSettings Symbolic;
                public struct SymbolicSettings
                {
                    /// <summary>
                    /// DataType starts null, not empty, while Allocated gets an empty list, so an
                    /// unset data type is recognised by null.
                    /// </summary>
                    public SymbolicSettings()
                    {
                        DataType = null;
                        // Min and Max both start at 0, and nothing here checks their order or,
                        // with LogScale set, that they are above zero.
                        Min = 0;
                        Max = 0;
                        DefaultRange = false;
                        Qualitative = false;
                        LogScale = false;
                        NumQuantitativeIntervals = 0;
                        Allocated = new List<string>();
                    }
                    public string DataType;
                    public double Min;
                    public double Max;
                    public bool DefaultRange;
                    public bool Qualitative;
                    public bool LogScale;
                    public int NumQuantitativeIntervals;
                    public List<string> Allocated;
                };
                public ScatterSettings Scatter;
                /// <summary>
                /// Has no constructor, so new ScatterSettings() and default give the same zeros,
                /// false and empty colours; nothing checks FromScale against ToScale.
                /// </summary>
                public struct ScatterSettings
                {
                    public double FromScale;
                    public double ToScale;
                    public System.Drawing.Color FromBorderColor;
                    public System.Drawing.Color ToBorderColor;
                    public System.Drawing.Color FromFillColor;
                    public System.Drawing.Color ToFillColor;
                    public bool Fill;
                }
                public bool IsScatterPlot;
                public List<Symbol> SymbolList;
                /// <summary>
                /// Describes how one symbol is drawn. With no constructor, a new Symbol has Style
                /// SQAURE (0), Scale 0.0, LineWidth 0, Fill false and empty colours.
                /// </summary>
                public struct Symbol
                {
                    public enum eSymbolShape
                    {
                        SQAURE = 0,
                        TRIANGLE_DOWN,
                        TRIANGLE_UP,
                        TRIANGLE_LEFT,
                        TRIANGLE_RIGHT,
                        DIAMOND,
                        CROSS_VERTICAL,
                        CROSS_DIAGONAL,
                        ASTERISK,
                        CIRCLE,
                        /// <summary>
                        /// NONE takes 10, the last of eleven members numbered from 0.
                        /// </summary>
                        NONE
                    };
                    public eSymbolShape Style;
                    public double Scale;
                    public System.Drawing.Color LineColor;
                    public System.Drawing.Color FillColor;
                    public bool Fill;
                    public int LineWidth;
                }
            }
            public struct KinematicOptions
            {
                /// <summary>
                /// Most flags start false, but ShowSlopePlane starts true. SlopePlaneColor starts
                /// as opaque (255, 128, 64), because the three-argument FromArgb sets alpha to 255.
                /// TypeToShow and IntersectionType take the 0 member of their enums.
                /// </summary>
                public KinematicOptions()
                {
                    ShowInView = false;
                    TypeToShow = eKinematicAnalysisType.KA_PLANAR_POLE;
                    ShowConstructionLines = false;
                    ShowSlopePlane = true;
                    ShowHighlight = false;
                    ShowOutline = false;
                    HideIntersections = false;
                    ApplyDeclinationCorrection = false;
                    HighlightCriticalVectors = false;
                    SlopePlaneColor = Color.FromArgb(255, 128, 64);
                    ContructionLinesColor = new Color();
                    OutlineColor = new Color();
                    HighlightPrimaryColor = new Color();
                    HighlightSecondaryColor = new Color();
                    // HighlightTransparency starts at 0.0 and has no range check here.
                    HighlightTransparency = 0.0;
                    OutlineLineWidth = 0;
                    // SlopePlaneLineWidth starts at 60, while OutlineLineWidth starts at 0.
                    SlopePlaneLineWidth = 60;
                    SetVersusSetID1 = 0;
                    SetVersusSetID2 = 0;
                    IntersectionType = eIntersection.GRID_DATA_PLANES;
                }
                public bool ShowInView;
                /// <summary>
                /// The members run from 0 to 7, so KA_NUM_TYPES takes 8, the count of the members
                /// before it, and can serve as an exclusive upper bound when looping over the
                /// types.
                /// </summary>
                public enum eKinematicAnalysisType
                {
                    KA_PLANAR_POLE = 0,
                    KA_PLANAR_DIP,
                    KA_PLANAR_POLE_LIMIT,
                    KA_PLANAR_DIP_LIMIT,
                    KA_FLEX_POLE,
                    KA_FLEX_DIP,
                    KA_DIRECT,
                    KA_WEDGE,
                    KA_NUM_TYPES
                };
                public eKinematicAnalysisType TypeToShow;
                public bool ShowConstructionLines;
                public bool ShowSlopePlane;
                public bool ShowHighlight;
                public bool ShowOutline;
                public bool HideIntersections;
                public bool ApplyDeclinationCorrection;
                public bool HighlightCriticalVectors;
                public System.Drawing.Color ContructionLinesColor;
                public System.Drawing.Color SlopePlaneColor;
                public System.Drawing.Color OutlineColor;
                public System.Drawing.Color HighlightPrimaryColor;
                public System.Drawing.Color HighlightSecondaryColor;
                public double HighlightTransparency;
                public int OutlineLineWidth;
                public int SlopePlaneLineWidth;
                /// <summary>
                /// Both set IDs start at 0; nothing here checks that they differ or that they name
                /// existing sets.
                /// </summary>
                public int SetVersusSetID1;
                public int SetVersusSetID2;
                /// <summary>
                /// GRID_DATA_PLANES through MEAN_SET_PLANES take the values 0 to 5 in declaration
                /// order.
                /// </summary>
                public enum eIntersection
                {
                    GRID_DATA_PLANES = 0,
                    ALL_SET_PLANES,
                    SET_VS_SET_PLANES,
                    USER_AND_MEAN_SET_PLANES,
                    USER_PLANES,
                    MEAN_SET_PLANES
                };
                public eIntersection IntersectionType;
            }
            /// <summary>
            /// Has no constructor, and StereonetViewSettings creates it with new RosetteOptions(),
            /// so every field starts at zero or false, including BinSize 0.0 and both AngleMin and
            /// AngleMax 0.
            /// </summary>
            public struct RosetteOptions
            {
                public bool UserDefinedScale;
                public int NumPlanesPerCircleIncrementUnweighted;
                public int NumPlanesPerCircleIncrementWeighted;
                public bool Weighted;
                public double SightlineNormalPlunge;
                public double SightlineNormalTrend;
                public double BinStartAngle;
                public double BinSize;
                public int AngleMin;
                public int AngleMax;
            }
        }
    }
}
