/*
 * Holds user-defined planes in one list. Each plane has display flags, a trend and plunge, and a
 * list of lineations.
 */
using System.Collections.Generic;
using System.Drawing;

namespace DipsLegacyFileReader.Data
{
    public struct UserPlaneData
    {
        public struct Lineation
        {
            // MU - Lineation angle
            public double LineationAngle;

            // MU - Lineation direction
            public bool IsLineationDirectionUp;
        }

        public int PlaneID = 0;
        public string PlaneName = null;
        public string Label = null;
        /// <summary>
        /// Has no initializer, so the color starts as default(Color), which is Color.Empty.
        /// </summary>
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
        public bool ShowLineations;
        /// <summary>
        /// Created by the constructor, so it is empty rather than null for new UserPlaneData(), but
        /// null under default(UserPlaneData).
        /// </summary>
        public List<Lineation> Lineations = new List<Lineation>();
        public double Trend;
        public double Plunge;

        public UserPlaneData()
        {

        }
    }

    public struct UserPlaneInfo
    {
        public List<UserPlaneData> UserPlanesList = new List<UserPlaneData>();

        public UserPlaneInfo()
        {
        }
    }
}
