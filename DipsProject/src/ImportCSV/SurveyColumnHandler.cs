/*
 * Defines column handlers that map CSV values onto SurveyData. Trend and plunge are stored in
 * degrees on the orientation, distance is stored directly, and custom columns go into per-row
 * extra data.
 */
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsStereonet;
using System;

namespace DipsProject.ImportCSV
{
    public static class SurveyColumnHandler
    {
        public static IColumnHandler<SurveyData> BuildCustom(string name)
        {
            // The accessor creates the row's ExtraData on first use and stores it, so later custom
            // columns on the same row share one container.
            return new ExtraDataColumnHandler<SurveyData>(x =>
            {
                var data = x.ExtraData;

                return data ?? (x.ExtraData = new CustomRowRawData());
            }, name);
        }

        /// <summary>
        /// Reading a row with no orientation yields 0. Writing creates a TrendPlunge first, so
        /// setting only the trend leaves plunge as the new TrendPlunge sets it.
        /// </summary>
        public static readonly IColumnHandler Trend = new DataHandler<double, SurveyData>(
                                                                s => s.Orientation?.Trend.Degrees ?? 0,
                                                                (s, v) =>
                                                                {
                                                                    s.Orientation ??= new TrendPlunge();
                                                                    s.Orientation.Trend = AngleData.FromDegrees(v);
                                                                },
                                                                Convert.ToDouble);

        /// <summary>
        /// Uses the same lazy creation as Trend, so whichever of trend or plunge is set first
        /// creates the orientation they share.
        /// </summary>
        public static readonly IColumnHandler Plunge = new DataHandler<double, SurveyData>(
                                                                s => s.Orientation?.Plunge.Degrees ?? 0,
                                                                (s, v) => { s.Orientation ??= new TrendPlunge(); s.Orientation.Plunge = AngleData.FromDegrees(v); },
                                                                Convert.ToDouble);

        public static readonly IColumnHandler Distance = new DataHandler<double, SurveyData>(
                                                                s => s.Distance,
                                                                (s, v) => s.Distance = v,
                                                                Convert.ToDouble);
    }
}
