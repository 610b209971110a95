/*
 * Describes one stereonet set: its ID, the windows that bound it, and weighted and unweighted
 * mean-plane statistics. Windows of three shapes share ISetWindow, whose WindowType lets a reader
 * switch on the shape before casting to the concrete struct.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DipsLegacyFileReader.Data
{
    public struct SetData
    {
        /// <summary>
        /// A class, not a struct, so copies of SetData share the same two statistics objects
        /// instead of copying their values.
        /// </summary>
        public class MeanSetPlaneStatistics
        {
            public int PlaneID;
            public string PlaneName;
            public string Label;
            public Color Color;
            public int LineWidth;
            public bool ShowDaylightEnvelope;
            public bool ShowPole;
            public bool ShowPoleID;
            public bool ShowPoleLabel;
            public bool ShowPlane;
            public bool ShowPlaneID;
            public bool ShowPlaneLabel;
            public bool ShowMarkerTicks;
            public double Trend;
            public double Plunge;
            public bool ShowConfidenceCone;
            public bool ShowConfidenceCone1StandardDeviation;
            public bool ShowConfidenceCone2StandardDeviation;
            public bool ShowConfidenceCone3StandardDeviation;
            public bool ShowConfidenceConeCustomInterval;
            public bool ShowVariabilityCone;
            public Color ConfidenceConeColor;
            public Color VariabilityConeColor;
            public double FisherK;
        }

        /// <summary>
        /// Each value is returned by exactly one window struct below, so the tag identifies the
        /// concrete type.
        /// </summary>
        public enum eWindowType
        {
            CURVED_WINDOW,
            CIRCULAR_WINDOW,
            FREEHAND_WINDOW
        }

        /// <summary>
        /// Storing these structs in a List&lt;ISetWindow&gt; boxes them; casting an element back
        /// yields a copy, so edits must be written back into the list.
        /// </summary>
        public interface ISetWindow
        {
            eWindowType WindowType { get; }
        }

        public struct CurvedSetWindow : ISetWindow
        {
            public eWindowType WindowType => eWindowType.CURVED_WINDOW;

            public Color Color;
            public int LineWidth;
            public bool Wrapped;
            public double Trend1;
            public double Trend2;
            public double Plunge1;
            public double Plunge2;
        }

        public struct CircularSetWindow : ISetWindow
        {
            public eWindowType WindowType => eWindowType.CIRCULAR_WINDOW;

            public Color Color;
            public int LineWidth;
            public bool Wrapped;
            public double Plunge;
        }

        public struct FreehandSetWindow : ISetWindow
        {
            public eWindowType WindowType => eWindowType.FREEHAND_WINDOW;

            public Color Color;
            public int LineWidth;
            /// <summary>
            /// Points below has no initializer, so it is null until assigned; each entry is a trend
            /// and plunge pair.
            /// </summary>
            public bool Wrapped;
            
            // List of trend, plunge
            public List<(double trend, double plunge)> Points;
            public bool IsFromClusterAnalysis;
        }

        public int SetID = 0;
        public bool ShowWindowOutline = false;
        /// <summary>
        /// Like the two statistics objects, this list is created only by the constructor;
        /// default(SetData) leaves all three null.
        /// </summary>
        public List<ISetWindow> SetWindows = new List<ISetWindow>();
        public MeanSetPlaneStatistics MeanSetPlaneStatisticsWeighted = new MeanSetPlaneStatistics();
        public MeanSetPlaneStatistics MeanSetPlaneStatisticsUnweighted = new MeanSetPlaneStatistics();

        public SetData()
        {
        }
    }
}
