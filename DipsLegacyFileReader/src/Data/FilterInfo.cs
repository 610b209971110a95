/*
 * Holds named filter definitions in a list plus an auto-delete flag; the list exists only when the
 * constructor runs.
 */
using System.Collections.Generic;

namespace DipsLegacyFileReader.Data
{
    public struct FilterInfo
    {
        public struct FilterData
        {
            public string Name;
            public string Definition;
        }

        public List<FilterData> FilterList = new List<FilterData>();

        public bool AutoDeleteFilters = false;

        public FilterInfo()
        {
        }
    }
}
