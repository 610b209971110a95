/*
 * Holds the drawing and analysis tools placed on views as one mixed list. Each tool kind is a
 * struct implementing ITool whose ToolType property returns a fixed eTool value, so a consumer
 * reads ToolType and then casts the element to the matching struct. Every tool carries ViewID,
 * Color and LineWidth. The remaining fields depend on the kind: screen-position tools use integer
 * coordinates, while orientation tools use trend and plunge values.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DipsLegacyFileReader.Data
{
    public struct ToolsInfo
    {
        /// <summary>
        /// Each of these twelve values is returned by exactly one struct below, so the tag maps
        /// one-to-one onto a type.
        /// </summary>
        public enum eTool
        {
            TEXT,
            ARROW,
            ELLIPSE,
            LINE_SEGMENT,
            RECTANGLE,
            POLYLINE,
            POLYGON,
            CONE,
            TREND_LINE,
            PITCH_GRID,
            FOLD_ANALYSIS,
            INTERSECTON_CALCULATOR
        }

        public struct TextData : ITool
        {
            public eTool ToolType => eTool.TEXT;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public int X;
            public int Y;
            public bool ShowFill;
            public bool ShowBorder;
            public double FillOpacity;
            public eHorizontalTextAlignment Alignment;
            /// <summary>
            /// Null until assigned, as with every list field of these tool structs, which have no
            /// constructors or initializers.
            /// </summary>
            public List<string> TextLines;
        }

        public struct ArrowData : ITool
        {
            public eTool ToolType => eTool.ARROW;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            /// <summary>
            /// The head is stored as a trend and plunge, while the tail uses integer X and Y
            /// coordinates.
            /// </summary>
            public double HeadTrend;
            public double HeadPlunge;
            public double X;
            public double Y;
            public int TailX;
            public int TailY;
        }

        public struct EllipseData : ITool
        {
            public eTool ToolType => eTool.ELLIPSE;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            /// <summary>
            /// Centre plus separate X and Y radii, so unequal radii describe a non-circular
            /// ellipse.
            /// </summary>
            public int CenterX;
            public int CenterY;
            public int RadiusX;
            public int RadiusY;
            public Color FillColor;
            public double FillOpacity;
        }

        public struct LineSegmentData : ITool
        {
            public eTool ToolType => eTool.LINE_SEGMENT;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public int X1;
            public int Y1;
            public int X2;
            public int Y2;
        }

        public struct RectangleData : ITool
        {
            public eTool ToolType => eTool.RECTANGLE;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            /// <summary>
            /// Position is given by the centre and the LengthX/LengthY sizes rather than by corner
            /// points.
            /// </summary>
            public int CenterX;
            public int CenterY;
            public int LengthX;
            public int LengthY;
            public Color FillColor;
            public double FillOpacity;
        }

        public struct PolylineData : ITool
        {
            public eTool ToolType => eTool.POLYLINE;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            /// <summary>
            /// Integer points in list order; PolygonData below uses the same point list plus fill
            /// settings.
            /// </summary>
            public List<(int x, int y)> Points;
        }

        public struct PolygonData : ITool
        {
            public eTool ToolType => eTool.POLYGON;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public List<(int x, int y)> Points;
            public Color FillColor;
            public double FillOpacity;
        }

        public struct ConeData : ITool
        {
            public eTool ToolType => eTool.CONE;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public double Trend;
            public double Plunge;
            public double ConeAngle;
        }

        public struct TrendLineData : ITool
        {
            public eTool ToolType => eTool.TREND_LINE;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public double Trend;
        }

        public struct PitchGridData : ITool
        {
            public eTool ToolType => eTool.PITCH_GRID;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public double Trend;
            public double Plunge;
        }

        public struct FoldAnalysisData : ITool
        {
            public eTool ToolType => eTool.FOLD_ANALYSIS;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public int FoldID;
            public bool ShowWindow;
            public List<(double Trend, double Plunge)> Points;
            /// <summary>
            /// Weighted and unweighted results are kept side by side, as SetData does for mean
            /// planes; both are value structs holding zeros and a null name until filled.
            /// </summary>
            public FoldAnalysisResults UnweightedFold;
            public FoldAnalysisResults WeightedFold;

            public struct FoldAnalysisResults
            {
                public int PlaneID;
                public string PlaneName;
                public double Trend;
                public double Plunge;
            }
        }

        public struct IntersectionCalculatorData : ITool
        {
            public eTool ToolType => eTool.INTERSECTON_CALCULATOR;

            /// <summary>
            /// Selects which of the two calculator modes the struct describes. The two input
            /// trend/plunge pairs and the calculated pair are stored the same way for both modes,
            /// and an unset Type defaults to LINE_FROM_TWO_PLANES, value 0.
            /// </summary>
            public eIntersectionCalculatorType Type;

            public string ViewID;
            public Color Color;
            public int LineWidth;
            public double Trend1;
            public double Plunge1;
            public double Trend2;
            public double Plunge2;
            public double CalculatedTrend;
            public double CalculatedPlunge;

            public enum eIntersectionCalculatorType
            {
                LINE_FROM_TWO_PLANES,
                PLANE_FROM_TWO_LINES
            }
        }

        public enum eHorizontalTextAlignment
        {
            Left,
            Center,
            Right
        }

        /// <summary>
        /// Storing the tool structs through this interface boxes them; an element cast back to its
        /// struct is a copy, so changes must be assigned back into ToolList.
        /// </summary>
        public interface ITool
        {
            eTool ToolType { get; }
        }

        /// <summary>
        /// Created only by the constructor; default(ToolsInfo) leaves it null.
        /// </summary>
        public List<ITool> ToolList = new List<ITool>();

        public ToolsInfo()
        {
        }
    }
}
