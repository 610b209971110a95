/*
 * Holds the traverses of a project together with separate collar and survey lists. Each record
 * carries its own TraverseID string and traverse type rather than a reference to a traverse.
 */
using System.Collections.Generic;

namespace DipsLegacyFileReader.Data
{
    public struct TraverseInfo
    {
        /// <summary>
        /// Int-backed in declaration order, from TRAVERSE_LINEAR = 0 through TRAVERSE_CBH_TV = 6,
        /// so stored numbers map straight to these names.
        /// </summary>
        public enum eTraverseType : int
        {
            // In 3.1 and earlier, same as TRAVERSE_LBH_OC
            TRAVERSE_LINEAR,

            // Same as TRAVERSE_LBH_OC
            TRAVERSE_PLANAR,

            // LBH (Orientation Core)
            TRAVERSE_LBH_OC,
            // Clinorule

            // In 3.1 and earlier, same as TRAVERSE_LBH_TV
            TRAVERSE_CLINORULE,

            // Same as TRAVERSE_LBH_TV
            TRAVERSE_LBH_TV,

            // CBH (Orientation Core)
            TRAVERSE_CBH_OC,

            // CBH (True Vertical)
            TRAVERSE_CBH_TV
        }

        public struct TraverseData
        {
            public string TraverseID = null;
            public eTraverseType TraverseType = eTraverseType.TRAVERSE_LINEAR;
            public ProjectSettingsInfo.eDipsConvention Orientation = ProjectSettingsInfo.eDipsConvention.CONVENTION_DIP_DIPDIRECTION;
            public double Coord1 = 0;
            public double Coord2 = 0;
            public double Coord3 = 0;
            public string Comment = null;

            public TraverseData()
            {
            }
        }

        public struct CollarData
        {
            public string TraverseID = null;
            public eTraverseType TraverseType = eTraverseType.TRAVERSE_LINEAR;
            public double X = 0;
            public double Y = 0;
            public double Z = 0;
            public double Depth = 0;
            public string Comment = null;

            public CollarData()
            {
            }
        }

        /// <summary>
        /// Unlike the other two records, this struct has no constructor or initializers. A new
        /// instance has a null TraverseID and Comment, zero numbers, and TRAVERSE_LINEAR, the 0
        /// value.
        /// </summary>
        public struct SurveyData
        {
            public string TraverseID;
            public eTraverseType TraverseType;
            public double Distance;
            public double Trend;
            public double Plunge;
            public string Comment;
        }

        /// <summary>
        /// The three lists exist only after the constructor runs; default(TraverseInfo) leaves them
        /// null.
        /// </summary>
        public List<TraverseData> Traverses = new List<TraverseData>();
        public List<CollarData> Collars = new List<CollarData>();
        public List<SurveyData> Surveys = new List<SurveyData>();

        public TraverseInfo()
        {
        }
    }
}
