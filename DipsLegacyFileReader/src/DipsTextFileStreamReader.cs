/*
 * Reads a line-based text file through a StreamReader that decodes ISO-8859-1 and pulls named
 * values and delimited rows out of it. SeekToItem finds a line that, once trimmed, equals a given
 * marker. The Item overloads find the next "key: value" line and turn its value into a string,
 * number, flag, colour or enum. ReadLineAndParseStrings splits the next usable line into fields.
 * Every method reads forward from the same shared stream position and consumes each line it looks
 * at, so calls must come in the order the values appear in the file, and a search that fails
 * leaves the reader at end of stream.
 */
using DipsLegacyFileReader.Data;
using System.Text;

namespace DipsLegacyFileReader;

/// <summary>
/// Adds typed, forward-only lookups to a StreamReader. It holds no state of its own beyond the base
/// reader's position, so one misplaced call skips every line before the next match.
/// </summary>
public class DipsTextFileStreamReader : StreamReader
{
    /// <summary>
    /// Opens the named file with ISO-8859-1, which maps each byte to exactly one character, so no
    /// byte sequence can fail to decode.
    /// </summary>
    public DipsTextFileStreamReader(string filename) : base(filename, Encoding.GetEncoding("ISO-8859-1"))
    {

    }

    /// <summary>
    /// Wraps an existing stream with the same single-byte ISO-8859-1 decoding as the file-name
    /// constructor.
    /// </summary>
    public DipsTextFileStreamReader(Stream stream) : base(stream, Encoding.GetEncoding("ISO-8859-1"))
    {

    }

    /// <summary>
    /// Moves the reader to just past the first line whose trimmed text equals key exactly, case
    /// included. For example, a key of "DATA" matches the line "  DATA  " but not "DATA 2". Returns
    /// false after consuming the rest of the stream if there is no match, so any later lookup then
    /// finds nothing.
    /// </summary>
    public bool SeekToItem(string key)
    {
        string? s = null;
        while (!EndOfStream)
        {
            s = ReadLine();
            // ReadLine gives null only at end of stream, so continuing simply lets the EndOfStream
            // test end the loop.
            if (s == null) continue;
            s = s.Trim();
            if (s == key) return true;
        }

        return false;
    }

    /// <summary>
    /// Base lookup that every typed overload calls first. It scans forward for the first line
    /// containing "key: " and returns the text after it with surrounding double quotes stripped.
    /// Lines skipped on the way are consumed. Returns false, with value left as "", once the stream
    /// runs out.
    /// </summary>
    public bool Item(string key, out string value)
    {
        value = "";
        // The separator is part of the match, so a key of "Units" matches "Units: x" but not
        // "Units:x" or "UnitsX: x".
        string s = key + ": ";
        while (!EndOfStream)
        {
            var line = ReadLine();
            // The line only has to contain the key text, not start with it. The slicing below
            // assumes the key sits at the start after leading whitespace.
            if (line == null || !line.Contains(s)) continue;
            line = line.TrimStart();
            // Drops as many characters as "key: " has, after the leading whitespace is gone. For
            // example, "   Units: \"UNITS_METRIC\"" becomes "Units: \"UNITS_METRIC\"", and
            // dropping the 7 characters of "Units: " leaves "\"UNITS_METRIC\"".
            line = line[s.Length..];
            // Trim('"') removes only quote characters from both ends, so trailing spaces or inner
            // quotes stay. A line ending right after "key: " yields "".
            value = line.Trim('\"');
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false both when the key is missing and when the text is not an integer. In the
    /// second case int.TryParse leaves value at 0, so callers cannot tell the two apart from value
    /// alone.
    /// </summary>
    public bool Item(string key, out int value)
    {
        value = 0;
        if (!Item(key, out string? s)) return false;
        return int.TryParse(s, out value);
    }

    /// <summary>
    /// Accepts only the exact spellings listed below; mixed forms such as "nO" or "true" return
    /// false with value false. A missing key also returns false.
    /// </summary>
    public bool Item(string key, out bool value)
    {
        value = false;
        if (!Item(key, out string? s)) return false;

        if (s is "0" or "no" or "No" or "NO")
        {
            value = false;
            return true;
        }

        if (s is "1" or "yes" or "Yes" or "YES")
        {
            value = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads a double but first maps the two exact extreme texts to double.MinValue and
    /// double.MaxValue. All other text goes to LegacyParseHelper.TryParseDouble.
    /// </summary>
    public bool Item(string key, out double value)
    {
        value = 0.0;
        if (!Item(key, out string? s)) return false;

        // This text is the largest double rounded to 15 significant digits, which is slightly
        // larger than double.MaxValue itself. A general parse would therefore not return MinValue,
        // so the exact string is matched instead.
        if (s == "-1.79769313486232e+308")
        {
            value = double.MinValue;
            return true;
        }

        if (s == "1.79769313486232e+308")
        {
            value = double.MaxValue;
            return true;
        }

        return LegacyParseHelper.TryParseDouble(s, out value);
    }

    /// <summary>
    /// Enum.TryParse matches enum member names case-sensitively and also accepts numeric text. When
    /// it fails it overwrites value with the enum's default, not the preset UNITS_METRIC, and
    /// returns false.
    /// </summary>
    public bool Item(string key, out ProjectSettingsInfo.eUnits value)
    {
        value = ProjectSettingsInfo.eUnits.UNITS_METRIC;
        if (!Item(key, out string? s)) return false;

        return Enum.TryParse(s, out value);
    }

    /// <summary>
    /// Unlike the overloads above, a key that is present but has unrecognized text throws
    /// IOException rather than returning false. Only a missing key gives false.
    /// </summary>
    public bool Item(string key, out ProjectSettingsInfo.eDesurveyMethod value)
    {
        value = ProjectSettingsInfo.eDesurveyMethod.DESURVEY_LINEAR_AT_ENDS;
        if (!Item(key, out string? s)) return false;

        // The two accepted labels are lower-case and must match exactly.
        switch (s)
        {
            case "at measured":
                value = ProjectSettingsInfo.eDesurveyMethod.DESURVEY_LINEAR_AT_ENDS;
                return true;
            case "at midpoints":
                value = ProjectSettingsInfo.eDesurveyMethod.DESURVEY_LINEAR_AT_MID;
                return true;
        }

        throw new IOException("Could not parse De-survey Method.");
    }

    /// <summary>
    /// Accepts either an enum member name or one of the slash-separated labels below. Unrecognized
    /// text throws IOException.
    /// </summary>
    public bool Item(string key, out ProjectSettingsInfo.eDipsConvention value)
    {
        value = ProjectSettingsInfo.eDipsConvention.CONVENTION_DIP_DIPDIRECTION;
        if (!Item(key, out string? s )) return false;
        // A failed Enum.TryParse resets value to the enum default, but every successful path in
        // the switch assigns it again before returning.
        if (Enum.TryParse(s, out value)) return true;

        switch (s)
        {
            case "DIP/DIPDIRECTION":
                value = ProjectSettingsInfo.eDipsConvention.CONVENTION_DIP_DIPDIRECTION;
                return true;
            case "STRIKE/DIPR":
                value = ProjectSettingsInfo.eDipsConvention.CONVENTION_STRIKE_DIPR;
                return true;
            case "STRIKE/DIPL":
                value = ProjectSettingsInfo.eDipsConvention.CONVENTION_STRIKE_DIPL;
                return true;
            case "TREND/PLUNGE":
                value = ProjectSettingsInfo.eDipsConvention.CONVENTION_TREND_PLUNGE;
                return true;
        }

        throw new IOException("Could not parse Orientation Convention.");
    }

    /// <summary>
    /// Same Enum.TryParse rules as the units overload: names or numbers, case-sensitive, and the
    /// enum default on failure.
    /// </summary>
    public bool Item(string key, out TraverseInfo.eTraverseType value)
    {
        value = TraverseInfo.eTraverseType.TRAVERSE_LINEAR;
        if (!Item(key, out string? s)) return false;

        return Enum.TryParse(s, out value);
    }

    /// <summary>
    /// Parses "r,g,b" text into an opaque Color; spaces around each part are allowed. For example
    /// "255, 128, 0" gives FromArgb(255, 128, 0) with alpha 255. Any other shape returns false and
    /// leaves value black.
    /// </summary>
    public bool Item(string key, out System.Drawing.Color value)
    {
        var red = 0;
        var green = 0;
        var blue = 0;
        value = System.Drawing.Color.FromArgb(red, green, blue);

        if (!Item(key, out string? s)) return false;

        var temp = s.Split(',');
        // All three parts must parse. If one fails partway, the earlier components may already be
        // changed, but value is not reassigned, so it stays black.
        if (temp.Count() == 3 &&
            int.TryParse(temp[0].Trim(), out red) &&
            int.TryParse(temp[1].Trim(), out green) &&
            int.TryParse(temp[2].Trim(), out blue))
        {
            // Color.FromArgb throws ArgumentException when a component is outside 0 to 255, so
            // text such as "300,0,0" throws instead of returning false.
            value = System.Drawing.Color.FromArgb(red, green, blue);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Maps the three exact lower-case window labels; any other text present under the key throws
    /// IOException.
    /// </summary>
    public bool Item(string key, out SetData.eWindowType value)
    {
        value = SetData.eWindowType.CURVED_WINDOW;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "curved window":
                value = SetData.eWindowType.CURVED_WINDOW;
                return true;
            case "circular window":
                value = SetData.eWindowType.CIRCULAR_WINDOW;
                return true;
            case "freehand window":
                value = SetData.eWindowType.FREEHAND_WINDOW;
                return true;
            default:
                throw new IOException("Could not parse Set Window Type.");
        }
    }

    /// <summary>
    /// Each case maps one exact lower-case label to a tool. Matching is case-sensitive and
    /// whitespace-sensitive, so "Line Segment" or "line  segment" throws.
    /// </summary>
    public bool Item(string key, out ToolsInfo.eTool value)
    {
        value = ToolsInfo.eTool.TEXT;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "text":
                value = ToolsInfo.eTool.TEXT;
                return true;
            case "arrow":
                value = ToolsInfo.eTool.ARROW;
                return true;
            case "ellipse":
                value = ToolsInfo.eTool.ELLIPSE;
                return true;
            case "line segment":
                value = ToolsInfo.eTool.LINE_SEGMENT;
                return true;
            case "rectangle":
                value = ToolsInfo.eTool.RECTANGLE;
                return true;
            case "polyline":
                value = ToolsInfo.eTool.POLYLINE;
                return true;
            case "polygon":
                value = ToolsInfo.eTool.POLYGON;
                return true;
            case "cone":
                value = ToolsInfo.eTool.CONE;
                return true;
            case "trend line":
                value = ToolsInfo.eTool.TREND_LINE;
                return true;
            case "pitch grid":
                value = ToolsInfo.eTool.PITCH_GRID;
                return true;
            case "fold analysis":
                value = ToolsInfo.eTool.FOLD_ANALYSIS;
                return true;
            case "intersect calculator":
                value = ToolsInfo.eTool.INTERSECTON_CALCULATOR;
                return true;
            default:
                throw new IOException("Could not parse Tool Type.");
        }
    }

    /// <summary>
    /// The file stores two fixed labels for this type; a label that is present but unknown throws
    /// rather than returning false.
    /// </summary>
    public bool Item(string key, out ToolsInfo.IntersectionCalculatorData.eIntersectionCalculatorType value)
    {
        value = ToolsInfo.IntersectionCalculatorData.eIntersectionCalculatorType.LINE_FROM_TWO_PLANES;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "INTERSECT CALC TYPE LFP":
                value = ToolsInfo.IntersectionCalculatorData.eIntersectionCalculatorType.LINE_FROM_TWO_PLANES;
                return true;
            case "INTERSECT CALC TYPE PFL":
                value = ToolsInfo.IntersectionCalculatorData.eIntersectionCalculatorType.PLANE_FROM_TWO_LINES;
                return true;
            default:
                throw new IOException("Could not parse Intersection Calculator Type.");
        }
    }

    /// <summary>
    /// The labels are title-cased exactly as listed; "grid view" would throw IOException.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.eViewType value)
    {
        value = ViewSettingsInfo.eViewType.GRID_DATA_VIEW;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "Grid View":
                value = ViewSettingsInfo.eViewType.GRID_DATA_VIEW;
                return true;
            case "Plot View":
                value = ViewSettingsInfo.eViewType.STEREONET2D_PLOT_VIEW;
                return true;
            case "Opengl View":
                value = ViewSettingsInfo.eViewType.STEREONET3D_PLOT_VIEW;
                return true;
            default:
                throw new IOException("Could not parse View Type.");
        }
    }

    /// <summary>
    /// Maps the four "LABEL ..." forms to direction-label modes; other present text throws.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eDirectionLabels value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eDirectionLabels.NONE;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "LABEL NONE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eDirectionLabels.NONE;
                return true;
            case "LABEL NORTH":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eDirectionLabels.NORTH;
                return true;
            case "LABEL NSEW":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eDirectionLabels.NSEW;
                return true;
            case "LABEL DEGREES":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eDirectionLabels.DEGREES;
                return true;
            default:
                throw new IOException("Could not parse Direction Label Type.");
        }
    }

    /// <summary>
    /// Accepts only the two upper-case projection labels. The preset default EQUAL_ANGLE is kept
    /// only when the key is missing.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eProjection value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eProjection.EQUAL_ANGLE;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "EQUAL AREA":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eProjection.EQUAL_AREA;
                return true;
            case "EQUAL ANGLE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eProjection.EQUAL_ANGLE;
                return true;
            default:
                throw new IOException("Could not parse Projection Type.");
        }
    }

    /// <summary>
    /// Maps the "LOWER SPHERE" and "UPPER SPHERE" labels to hemispheres; other present text throws.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eHemisphere value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eHemisphere.LOWER;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "LOWER SPHERE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eHemisphere.LOWER;
                return true;
            case "UPPER SPHERE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eHemisphere.UPPER;
                return true;
            default:
                throw new IOException("Could not parse Hemisphere Type.");
        }
    }

    /// <summary>
    /// The file labels and the enum members differ in wording, for example "SPHERE 3D WIRE" gives
    /// WIREFRAME. Matching goes by the file text as listed.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eSphereType value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eSphereType.WIREFRAME;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "SPHERE 3D HIDE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eSphereType.HIDE;
                return true;
            case "SPHERE 3D WIRE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eSphereType.WIREFRAME;
                return true;
            case "SPHERE 3D FILL":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eSphereType.FILL;
                return true;
            default:
                throw new IOException("Could not parse 3D Stereonet Type.");
        }
    }

    /// <summary>
    /// The file label is matched by its exact spelling, "OVERLAY EQUITORIAL", and maps to
    /// EQUATORIAL. Changing the case label would stop that text from parsing.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eOverlay value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eOverlay.POLAR;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "OVERLAY POLAR":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eOverlay.POLAR;
                return true;
            case "OVERLAY EQUITORIAL":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eOverlay.EQUATORIAL;
                return true;
            case "OVERLAY CUSTOM":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eOverlay.CUSTOM;
                return true;
            default:
                throw new IOException("Could not parse Stereonet Overlay Type.");
        }
    }

    /// <summary>
    /// Maps the three "STEREONET ..." labels to modes; the preset POLE is kept only when the key is
    /// missing.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eStereonetMode value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eStereonetMode.POLE;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "STEREONET ROSETTE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eStereonetMode.ROSETTE;
                return true;
            case "STEREONET POLE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eStereonetMode.POLE;
                return true;
            case "STEREONET DIP":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eStereonetMode.DIP;
                return true;
            default:
                throw new IOException("Could not parse Stereonet Mode Type.");
        }
    }

    /// <summary>
    /// Maps the three "VECTOR ..." labels; other present text throws IOException.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eVector value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eVector.VECTOR_POLE;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "VECTOR POLE":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eVector.VECTOR_POLE;
                return true;
            case "VECTOR SYMBOLIC":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eVector.VECTOR_SYMBOLIC;
                return true;
            case "VECTOR SCATTER":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eVector.VECTOR_SCATTER;
                return true;
            default:
                throw new IOException("Could not parse Vector Type.");
        }
    }

    /// <summary>
    /// "CONTOUR CONTOUR" is the file's label for QUANTITATIVE, and "CONTOUR INTERSECT" maps to
    /// INTERSECTION.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eContour value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eContour.VECTOR;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "CONTOUR VECTOR":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eContour.VECTOR;
                return true;
            case "CONTOUR INTERSECT":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eContour.INTERSECTION;
                return true;
            case "CONTOUR CONTOUR":
                value = ViewSettingsInfo.StereonetViewSettings.DisplayOptions.eContour.QUANTITATIVE;
                return true;
            default:
                throw new IOException("Could not parse Contour Type.");
        }
    }

    /// <summary>
    /// Fill-mode labels are in sentence case and must match exactly, including "Filled with lines".
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMode value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMode.FILLED;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "Filled":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMode.FILLED;
                return true;
            case "Lines":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMode.LINES;
                return true;
            case "Filled with lines":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMode.FILLED_WITH_LINES;
                return true;
            default:
                throw new IOException("Could not parse Contour Preset Fill Mode Type.");
        }
    }

    /// <summary>
    /// "RGB" maps to RGB_LINEAR and "Custom Colors" to CUSTOM; every other label is an HSL variant.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMethod value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMethod.HSL_SATURATED;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "HSL Saturated":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMethod.HSL_SATURATED;
                return true;
            case "HSL Obtuse":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMethod.HSL_OBTUSE;
                return true;
            case "HSL Acute":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMethod.HSL_ACUTE;
                return true;
            case "RGB":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMethod.RGB_LINEAR;
                return true;
            case "Custom Colors":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eFillMethod.CUSTOM;
                return true;
            default:
                throw new IOException("Could not parse Contour Preset Fill Method Type.");
        }
    }

    /// <summary>
    /// Only "Fisher" and "Schmidt" are accepted; other present text throws.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.ContourOptions.eDistribution value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eDistribution.FISHER;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "Fisher":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eDistribution.FISHER;
                return true;
            case "Schmidt":
                value = ViewSettingsInfo.StereonetViewSettings.ContourOptions.eDistribution.SCHMIDT;
                return true;
            default:
                throw new IOException("Could not parse Contour Preset Distribution Type.");
        }
    }

    /// <summary>
    /// Maps title-cased shape names to symbol shapes. "None" is an accepted label as well as the
    /// default for a missing key.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.NONE;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "Square":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.SQAURE;
                return true;
            case "Triangle Down":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_DOWN;
                return true;
            case "Triangle Up":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_UP;
                return true;
            case "Triangle Left":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_LEFT;
                return true;
            case "Triangle Right":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_RIGHT;
                return true;
            case "Diamond":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.DIAMOND;
                return true;
            case "Cross Vertical":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.CROSS_VERTICAL;
                return true;
            case "Cross Diagonal":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.CROSS_DIAGONAL;
                return true;
            case "Asterisk":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.ASTERISK;
                return true;
            case "Circle":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.CIRCLE;
                return true;
            case "None":
                value = ViewSettingsInfo.StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.NONE;
                return true;
            default:
                throw new IOException("Could not parse Symbol Shape Type.");
        }
    }

    /// <summary>
    /// Each "INTERSECT ..." label names which set of planes is intersected; unknown present text
    /// throws IOException.
    /// </summary>
    public bool Item(string key, out ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection value)
    {
        value = ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection.GRID_DATA_PLANES;
        if (!Item(key, out string? s)) return false;

        switch (s)
        {
            case "INTERSECT GRID PLANES":
                value = ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection.GRID_DATA_PLANES;
                return true;
            case "INTERSECT ALL SET PLANES":
                value = ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection.ALL_SET_PLANES;
                return true;
            case "INTERSECT SET VS SET":
                value = ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection.SET_VS_SET_PLANES;
                return true;
            case "INTERSECT USER PLANES":
                value = ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection.USER_PLANES;
                return true;
            case "INTERSECT MEAN PLANES":
                value = ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection.MEAN_SET_PLANES;
                return true;
            case "INTERSECT USER MEAN PLANES":
                value = ViewSettingsInfo.StereonetViewSettings.KinematicOptions.eIntersection.USER_AND_MEAN_SET_PLANES;
                return true;
            default:
                throw new IOException("Could not parse Intersection Type.");
        }
    }

    /// <summary>
    /// Reads the value through the int overload, so non-numeric text returns false, while an
    /// integer other than 0, 1 or 2 throws IOException.
    /// </summary>
    public bool Item(string key, out ToolsInfo.eHorizontalTextAlignment value)
    {
        value = ToolsInfo.eHorizontalTextAlignment.Left;
        if (!Item(key, out int s)) return false;

        switch (s)
        {
            case 0:
                value = ToolsInfo.eHorizontalTextAlignment.Left;
                return true;
            case 1:
                value = ToolsInfo.eHorizontalTextAlignment.Center;
                return true;
            case 2:
                value = ToolsInfo.eHorizontalTextAlignment.Right;
                return true;
            default:
                throw new IOException("Could not parse Horizontal Text Alignment Type.");
        }
    }

    /// <summary>
    /// Returns the fields of the next line that is not empty, skipping empty lines. For example,
    /// with ',' the line "a,,b" gives ["a","b"], or ["a","","b"] when remove_empty is false.
    /// Returns false at end of stream, or when a line equals end_of_file.
    /// </summary>
    public bool ReadLineAndParseStrings(char delim, out List<string> split_strings, bool remove_empty = true, string? end_of_file = null)
    {
        split_strings = new List<string>();
        while (!EndOfStream)
        {
            var line = ReadLine();
            // The sentinel compare is exact and untrimmed, and the sentinel line is consumed. A
            // null or empty end_of_file disables the check.
            if (!string.IsNullOrEmpty(end_of_file) && line == end_of_file)
            {
                return false;
            }
            // ParseStrings fails only for an empty line. A line of spaces or only delimiters still
            // succeeds, for example ",,," gives an empty list when remove_empty is true.
            if (ParseStrings(line, delim, out split_strings, remove_empty))
            {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Same scan as the single-delimiter overload, but split_strings starts as null. If the stream
    /// is already at end, or no line is read before returning false, callers receive null rather
    /// than an empty list.
    /// </summary>
    public bool ReadLineAndParseStrings(char[] delims, out List<string> split_strings, bool remove_empty = true, string? end_of_file = null)
    {
        split_strings = null;
        while (!EndOfStream)
        {
            string? line = this.ReadLine();
            if (!string.IsNullOrEmpty(end_of_file) && line == end_of_file)
            {
                return false;
            }
            if (ParseStrings(line, delims, out split_strings, remove_empty))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Splits a non-empty line on delim and returns true. A null or empty line returns false with
    /// an empty list. Only zero-length parts are dropped, so a field of spaces is kept as it is.
    /// </summary>
    public bool ParseStrings(string line, char delim, out List<string> split_strings, bool remove_empty = true)
    {
        split_strings = new List<string>();
        if (!string.IsNullOrEmpty(line))
        {
            var temp = line.Split(delim);
            if (remove_empty)
            {
                foreach (var u in temp)
                {
                    if (!string.IsNullOrEmpty(u))
                    {
                        split_strings.Add(u);
                    }
                }
            }
            else
            {
                // With remove_empty false every part is kept, including the empty ones between
                // adjacent delimiters and at either end.
                split_strings = temp.ToList();
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Works like the single-delimiter ParseStrings, except that any one of the given characters
    /// splits the line. For example, delims ',' and ';' turn "a;b,c" into ["a","b","c"].
    /// </summary>
    public bool ParseStrings(string line, char[] delims, out List<string> split_strings, bool remove_empty = true)
    {
        split_strings = new List<string>();
        if (!string.IsNullOrEmpty(line))
        {
            var temp = line.Split(delims);
            if (remove_empty)
            {
                foreach (var u in temp)
                {
                    if (!string.IsNullOrEmpty(u))
                    {
                        split_strings.Add(u);
                    }
                }
            }
            else
            {
                split_strings = temp.ToList();
            }
            return true;
        }
        return false;
    }
}
