using System.Collections.Generic;

namespace DipsLegacyFileReader.Data
{
    public struct SetInfo
    {
        // 4.8 (949).xls: Stereonet > Set Display Options > Statistics > Confidence Level
        // If 0, this is overriding the statistical option and is being used as the default "Custom ..." value.
        public double ConfidenceConeCustomInterval;

        // A collection of SetData structures representing different sets
        public List<SetData> SetList = new List<SetData>();

        /// <summary>
        /// Needed for SetList to be created; ConfidenceConeCustomInterval stays 0.
        /// </summary>
        public SetInfo()
        {
        }
    }
}
