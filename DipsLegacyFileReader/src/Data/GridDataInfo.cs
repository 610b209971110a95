/*
 * Holds a parsed data grid as header names plus rows of string cells, and maps each known
 * orientation and attribute column to its position among the headers. Single-name lookups call
 * List.IndexOf directly. Orientation and quantity lookups go through GetColumnIndex, which tries
 * several alternative header names in priority order, so one call works for dip/dip-direction,
 * strike or trend/plunge grids. Every lookup returns -1 when no header matches, so callers must
 * test for that before indexing a row.
 */
using System.Collections.Generic;
using System.Linq;

namespace DipsLegacyFileReader.Data
{
    public struct GridDataInfo
    {
        /// <summary>
        /// Header text must match a PredefinedHeaders constant exactly, since IndexOf compares
        /// strings case-sensitively and ordinally; with duplicate headers the first occurrence
        /// wins.
        /// </summary>
        public List<string> ColumnHeaders = new List<string>();
        /// <summary>
        /// Rows of cells; nothing here checks that a row has as many cells as ColumnHeaders has
        /// names. Both lists are created only by the constructor, so default(GridDataInfo) leaves
        /// them null, and copies of the struct share the same list objects.
        /// </summary>
        public List<List<string>> Data = new List<List<string>>();

        public GridDataInfo()
        {
        }

        public struct PredefinedHeaders
        {
            public const string HEADER_STRING_ID = "ID";
            public const string HEADER_STRING_ORIENT1 = "Orient1";
            public const string HEADER_STRING_ORIENT2 = "Orient2";
            public const string HEADER_STRING_DIP = "Dip";
            public const string HEADER_STRING_DIPDIR = "Dip Direction";
            public const string HEADER_STRING_STRIKE_R = "Strike (Right)";
            public const string HEADER_STRING_STRIKE_L = "Strike (Left)";
            public const string HEADER_STRING_TREND = "Trend";
            public const string HEADER_STRING_PLUNGE = "Plunge";
            public const string HEADER_STRING_QUANTITY = "Quantity";
            public const string HEADER_STRING_QUANTITY_W = "Quantity*W";
            public const string HEADER_STRING_SET = "Set";
            public const string HEADER_STRING_TRAVERSE = "Traverse";
            public const string HEADER_STRING_DISTANCE = "Distance";
            public const string HEADER_STRING_X = "X (Easting)";
            public const string HEADER_STRING_Y = "Y (Northing)";
            public const string HEADER_STRING_Z = "Z (Elevation)";
            public const string HEADER_STRING_PERSISTENCE = "Persistence";

            /// <summary>
            /// Builds the full set of constant names on each call and tests exact, case-sensitive
            /// membership; a null name gives false.
            /// </summary>
            public static bool IsPredefinedHeader(string headerName)
            {
                HashSet<string> predefinedHeaders = 
                [
                    HEADER_STRING_ID,
                    HEADER_STRING_ORIENT1,
                    HEADER_STRING_ORIENT2,
                    HEADER_STRING_DIP,
                    HEADER_STRING_DIPDIR,
                    HEADER_STRING_STRIKE_R,
                    HEADER_STRING_STRIKE_L,
                    HEADER_STRING_TREND,
                    HEADER_STRING_PLUNGE,
                    HEADER_STRING_QUANTITY,
                    HEADER_STRING_QUANTITY_W,
                    HEADER_STRING_SET,
                    HEADER_STRING_TRAVERSE,
                    HEADER_STRING_DISTANCE,
                    HEADER_STRING_X,
                    HEADER_STRING_Y,
                    HEADER_STRING_Z,
                    HEADER_STRING_PERSISTENCE
                ];

                return predefinedHeaders.Contains(headerName);
            }
        }

        public int GetIDColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_ID);
        }

        public int GetOrient1ColumnIndex()
        {
            // Priority order matters. With headers Strike (Right), Dip, the strike column wins at
            // index 0 even though Dip is also a candidate. With only ID, Dip and Dip Direction,
            // the first four candidates miss and Dip's index 1 is returned.
            return GetColumnIndex(
            [
                PredefinedHeaders.HEADER_STRING_ORIENT1,
                PredefinedHeaders.HEADER_STRING_STRIKE_R,
                PredefinedHeaders.HEADER_STRING_STRIKE_L,
                PredefinedHeaders.HEADER_STRING_TREND,
                PredefinedHeaders.HEADER_STRING_DIP
            ]);
        }

        public int GetOrient2ColumnIndex()
        {
            // Example: headers ID, Dip, Dip Direction give 2 from Dip Direction. Headers Trend,
            // Plunge give 1 from Plunge, since Orient2, Dip Direction and Dip are absent. Dip
            // comes before Plunge here, so a grid holding both returns the Dip column.
            return GetColumnIndex(
            [
                PredefinedHeaders.HEADER_STRING_ORIENT2,
                PredefinedHeaders.HEADER_STRING_DIPDIR,
                PredefinedHeaders.HEADER_STRING_DIP,
                PredefinedHeaders.HEADER_STRING_PLUNGE
            ]);
        }

        public int GetDipColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_DIP);
        }

        public int GetDipDirectionColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_DIPDIR);
        }

        public int GetStrikeRightColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_STRIKE_R);
        }

        public int GetStrikeLeftColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_STRIKE_L);
        }

        public int GetTrendColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_TREND);
        }

        public int GetPlungeColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_PLUNGE);
        }

        public int GetQuantityColumnIndex()
        {
            // Prefers a Quantity column and falls back to Quantity*W only when Quantity is absent.
            return GetColumnIndex(
            [
                PredefinedHeaders.HEADER_STRING_QUANTITY,
                PredefinedHeaders.HEADER_STRING_QUANTITY_W
            ]);
        }

        public int GetSetColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_SET);
        }

        public int GetTraverseColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_TRAVERSE);
        }

        public int GetDistanceColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_DISTANCE);
        }

        public int GetXColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_X);
        }

        public int GetYColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_Y);
        }

        public int GetZColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_Z);
        }

        public int GetPersistenceColumnIndex()
        {
            return ColumnHeaders.IndexOf(PredefinedHeaders.HEADER_STRING_PERSISTENCE);
        }

        /// <summary>
        /// Returns the index of the first candidate name that is present, checking candidates in
        /// array order rather than column order; gives -1 if none match or the array is empty.
        /// </summary>
        private int GetColumnIndex(string[] possibleHeaders)
        {
            foreach (string header in possibleHeaders)
            {
                int index = ColumnHeaders.IndexOf(header);
                if (index != -1)
                {
                    return index;
                }
            }

            return -1;
        }
    }
}
