using LORRAVIA.Charting;
using System.Drawing;
using System.Linq;

namespace DipsProject.Charting;

internal static class ChartSeriesHelper
{
    // Excel 2013 default colour table (index 1-12)
    private static readonly Color[] _defaultExcel2013ColorTable =
    [
        Color.FromArgb(255, 91, 155, 213),  // Colour 1 — light blue
        Color.FromArgb(255, 237, 125, 49),  // Colour 2 — orange
        Color.FromArgb(255, 165, 165, 165), // Colour 3 — grey
        Color.FromArgb(255, 255, 192, 0),   // Colour 4 — gold
        Color.FromArgb(255, 68, 114, 196),  // Colour 5 — medium blue
        Color.FromArgb(255, 112, 173, 71),  // Colour 6 — green
        Color.FromArgb(255, 37, 94, 145),   // Colour 7 — dark blue
        Color.FromArgb(255, 158, 72, 14),   // Colour 8 — dark orange
        Color.FromArgb(255, 99, 99, 99),    // Colour 9 — dark grey
        Color.FromArgb(255, 153, 115, 0),  // Colour 10 — dark gold
        Color.FromArgb(255, 38, 68, 120),   // Colour 11 — navy blue
        Color.FromArgb(255, 67, 104, 43),   // Colour 12 — dark green
    ];

/// <summary>
/// Cycles through the twelve colours: series 12 reuses colour 0, series 13 colour 1. A negative
/// index gives a negative remainder and throws.
/// </summary>
public static Color GetSeriesColor(int seriesIndex)
    {
        return _defaultExcel2013ColorTable[seriesIndex % _defaultExcel2013ColorTable.Length];
    }

    /// <summary>
    /// Rebuilt on each call; cycles like colours, so with e.g. 8 markers series 9 gets marker 1.
    /// Colour and marker cycles differ in length, so combinations repeat only after their common
    /// multiple.
    /// </summary>
    public static MarkerType GetSeriesMarker(int seriesIndex)
    {
        MarkerType[] markers = MarkerType.List().ToArray();
        return markers[seriesIndex % markers.Length];
    }
}
