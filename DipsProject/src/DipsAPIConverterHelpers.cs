/*
 * Converts trend and plunge between the data type, which stores plain radians, and the API type,
 * which stores AngleData. Both directions keep radians, so a round trip preserves the values.
 */
using DipsAPI.CoreTypes;

namespace DipsProject
{
    public static class DipsAPIConverterHelpers
    {
        public static DipsAPI.TrendPlunge ToAPI(this DipsData.BearingData.TrendPlunge tp)
        {
            return new DipsAPI.TrendPlunge
            {
                Trend = AngleData.FromRadians(tp.Trend),
                Plunge = AngleData.FromRadians(tp.Plunge),
            };
        }

        public static DipsData.BearingData.TrendPlunge ToData(this DipsAPI.TrendPlunge tp)
        {
            return new DipsData.BearingData.TrendPlunge(tp.Trend.AngleRadians, tp.Plunge.AngleRadians);
        }
    }
}
