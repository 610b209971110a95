/*
 * Parses doubles with the invariant culture and NumberStyles.Float, so "1.5e3" reads as 1500
 * whatever the machine's locale.
 */
using System.Globalization;

namespace DipsLegacyFileReader;

public static class LegacyParseHelper
{
    public static bool TryParseDouble(string s, out double result)
        => double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out result);

    public static double ParseDouble(string s)
        => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
}
