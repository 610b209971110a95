/*
 * Parses a line-based text layout in three parts, in order: a fixed five-line header, a block of
 * set rows between SET_START and SET_END, and a block of grid rows between GRID_START and
 * GRID_END. LoadFile runs ReadHeader, ReadSets and ReadGrids on one shared stream, so each part
 * starts where the previous one stopped. Any failure is rethrown as an IOException naming the
 * file, and the stream is closed either way. SetEntry and GridEntry each turn one comma-split row
 * into typed values after checking its field count, and FromFile constructs a reader and loads it
 * in one call.
 */
using System;
using System.IO;
using System.Collections.Generic;
using DipsLegacyFileReader;

/// <summary>
/// Top-level ShapeMetriX Dips file format reader (.3gdps).
/// Reads header (VERSION/UNITS/DECLINATION/XYZ/PERSISTENCE), SET_START/SET_END, GRID_START/GRID_END.
/// </summary>
public class ShapeMetriXDipsFileReader : DipsTextFileStreamReader
{
    public enum UnitSystem
    {
        METRIC = 0x00,
        IMPERIAL = 0x01
    }

    /// <summary>
    /// Used only to label error messages; the stream-only constructor supplies a fixed label
    /// instead of a path.
    /// </summary>
    private readonly string _filename;

    // Header fields
    public string version { get; set; }
    public UnitSystem units { get; set; }
    public double declination { get; set; }
    public bool xyz { get; set; }
    public bool persistence { get; set; }

    // Parsed data
    public List<SetEntry> sets { get; set; } = new List<SetEntry>();
    /// <summary>
    /// Both lists start empty and are only appended to, so they hold rows in file order, including
    /// rows parsed before a later row failed.
    /// </summary>
    public List<GridEntry> gridData { get; set; } = new List<GridEntry>();

    public const string DIPS_EXT_SHAPEMETRIX = ".3gdps";

    public ShapeMetriXDipsFileReader(string filename) : base(filename)
    {
        _filename = filename;
    }

    public ShapeMetriXDipsFileReader(Stream stream, string filename) : base(stream)
    {
        _filename = filename;
    }

    public ShapeMetriXDipsFileReader(Stream stream) : base(stream)
    {
        _filename = "(stream)";
    }

    public void LoadFile()
    {
        try
        {
            // ReadHeader reads the very next lines with no seeking, so it must run first, while
            // the stream is still at the header.
            ReadHeader();
            ReadSets();
            ReadGrids();
        }
        catch (Exception e)
        {
            throw new IOException("Could not load file " + _filename + ". " + e.Message, e);
        }
        finally
        {
            Close();
        }
    }

    protected void ReadHeader()
    {
        // VERSION
        string line = ReadLine();
        // StartsWith without a comparison argument is case- and culture-sensitive, so a line such
        // as "version=1" is rejected here.
        if (line == null || !line.StartsWith("VERSION="))
        {
            throw new IOException("Expected VERSION line at the start of header in " + _filename + ".");
        }

        // Splitting on every '=' means a value that itself contains '=' fails the length check;
        // "VERSION=1=2" gives three parts and throws.
        var parts = line.Split('=');
        if (parts.Length != 2)
        {
            throw new IOException($"Malformed VERSION line: '{line}' in {_filename}.");
        }
        // The version is kept as raw text, untrimmed and unparsed.
        version = parts[1];

        // UNITS
        line = ReadLine();
        if (line == null || !line.StartsWith("UNITS="))
        {
            throw new IOException("Expected UNITS line after VERSION in " + _filename + ".");
        }
        parts = line.Split('=');
        if (parts.Length != 2 || !int.TryParse(parts[1], out var unitVal))
        {
            throw new IOException($"Malformed UNITS line: '{line}' in {_filename}.");
        }
        // Only 0 maps to METRIC; any other integer, for example 2 or -1, becomes IMPERIAL rather
        // than failing.
        units = unitVal == 0 ? UnitSystem.METRIC : UnitSystem.IMPERIAL;

        // DECLINATION
        line = ReadLine();
        if (line == null || !line.StartsWith("DECLINATION="))
        {
            throw new IOException("Expected DECLINATION line after UNITS in " + _filename + ".");
        }
        parts = line.Split('=');
        if (parts.Length != 2 || !LegacyParseHelper.TryParseDouble(parts[1], out var dec))
        {
            throw new IOException($"Malformed DECLINATION line: '{line}' in {_filename}.");
        }
        declination = dec;

        // XYZ
        line = ReadLine();
        if (line == null || !line.StartsWith("XYZ="))
        {
            throw new IOException("Expected XYZ line after DECLINATION in " + _filename + ".");
        }
        parts = line.Split('=');
        if (parts.Length != 2 || !int.TryParse(parts[1], out var xyzVal))
        {
            throw new IOException($"Malformed XYZ line: '{line}' in {_filename}.");
        }
        // Only exactly 1 sets the flag; 0, 2 or any other integer leaves it false. PERSISTENCE
        // below follows the same rule.
        xyz = xyzVal == 1;

        // PERSISTENCE
        line = ReadLine();
        if (line == null || !line.StartsWith("PERSISTENCE="))
        {
            throw new IOException("Expected PERSISTENCE line after XYZ in " + _filename + ".");
        }
        parts = line.Split('=');
        if (parts.Length != 2 || !int.TryParse(parts[1], out var persistVal))
        {
            throw new IOException($"Malformed PERSISTENCE line: '{line}' in {_filename}.");
        }
        persistence = persistVal == 1;
    }

    protected void ReadSets()
    {
        // The line right after SET_START is discarded unread as a column-title line, so the first
        // data row must come on the line after it.
        if (!SeekToItem("SET_START"))
        {
            throw new IOException("SET_START not found");
        }

        // Skip the header fields line right after SET_START
        ReadLine();

        List<string> fields;
        // The loop stops at a SET_END row or when ReadLineAndParseStrings returns false, so a
        // block with no SET_END marker is not itself an error. Rows that parse to zero fields are
        // skipped.
        while (ReadLineAndParseStrings(',', out fields, true))
        {
            if (fields.Count == 0)
            {
                continue;
            }

            // Check for SET_END
            if (fields[0].Trim() == "SET_END")
            {
                break;
            }

            // One malformed row aborts the whole load, because FromFields throws and LoadFile
            // rethrows.
            var setEntry = SetEntry.FromFields(fields);
            sets.Add(setEntry);
        }
    }

    protected void ReadGrids()
    {
        // GRID_START is searched only after the set block has been consumed, so the grid must come
        // after SET_END in the file.
        if (!SeekToItem("GRID_START"))
        {
            throw new IOException("GRID_START not found");
        }

        // Skip the header fields line right after GRID_START
        ReadLine();

        List<string> fields;
        while (ReadLineAndParseStrings(',', out fields, true))
        {
            if (fields.Count == 0)
            {
                continue;
            }

            // Check for GRID_END
            if (fields[0].Trim() == "GRID_END")
            {
                break;
            }

            // Each row must have exactly eight fields, whatever the XYZ and PERSISTENCE header
            // flags say; those flags are not consulted when rows are parsed.
            var gridEntry = GridEntry.FromFields(fields);
            gridData.Add(gridEntry);
        }
    }

    /// <summary>
    /// The returned reader has already closed its stream in LoadFile, so only its parsed properties
    /// are usable.
    /// </summary>
    public static ShapeMetriXDipsFileReader FromFile(string path)
    {
        var reader = new ShapeMetriXDipsFileReader(path);
        reader.LoadFile();
        return reader;
    }
}

/// <summary>
/// A row carries either 11 or 15 comma-separated values. With 11, the four spacing and trace-length
/// values are set to -1; with 15, they are read from columns 11 to 14.
/// </summary>
public class SetEntry
{
    // Fields: Set_ID, Set_Name, Set_Colour, Mean_Dip, Mean_Dip_Dir,
    //         Spherical_Aperture, Fisher_Concentration, Degree_Of_Orientation,
    //         Cone_Of_Confidence, Confidence_Level, Weight_Indicator,
    //         [Mean_Spacing, SD_Spacing, Mean_Trace_Length, SD_Trace_Length]
    public int setID { get; set; }
    public string setName { get; set; }
    public string setColour { get; set; }
    public double meanDip { get; set; }
    public double meanDipDirection { get; set; }
    public double sphericalAperture { get; set; }
    public double fisherConcentration { get; set; }
    public double degreeOfOrientation { get; set; }
    public double coneOfConfidence { get; set; }
    public double confidenceLevel { get; set; }
    public int weightIndicator { get; set; }
    public double meanSpacing { get; set; }
    public double standardDeviationSpacing { get; set; }
    public double meanTraceLength { get; set; }
    public double standardDeviationTraceLength { get; set; }

    /// <summary>
    /// Expected field count without spacing/trace length columns.
    /// </summary>
    public const int FieldCountWithClusteredSets = 11;

    /// <summary>
    /// Expected field count including spacing/trace length columns.
    /// </summary>
    public const int FieldCountWithoutClusteredSets = 15;

    public static SetEntry FromFields(List<string> fields)
    {
        // The count is checked before any parsing, so a row of 12 or 14 fields fails with the
        // field list in the message.
        if (fields.Count != FieldCountWithClusteredSets && fields.Count != FieldCountWithoutClusteredSets)
        {
            throw new IOException(
                $"SetEntry expects {FieldCountWithClusteredSets} or {FieldCountWithoutClusteredSets} fields, got {fields.Count}. " +
                $"Fields: [{string.Join(", ", fields)}]");
        }

        try
        {
            // True only for a 15-field row, because the count check above leaves just 11 or 15.
            bool hasExtendedFields = fields.Count > FieldCountWithClusteredSets;
            // The name has surrounding double quotes stripped, the colour text is kept exactly as
            // read, and the ID and weight go through int.Parse, which throws on text such as
            // "1.0".
            var entry = new SetEntry
            {
                setID = int.Parse(fields[0]),
                setName = fields[1].Trim('"'),
                setColour = fields[2],
                meanDip = LegacyParseHelper.ParseDouble(fields[3]),
                meanDipDirection = LegacyParseHelper.ParseDouble(fields[4]),
                sphericalAperture = LegacyParseHelper.ParseDouble(fields[5]),
                fisherConcentration = LegacyParseHelper.ParseDouble(fields[6]),
                degreeOfOrientation = LegacyParseHelper.ParseDouble(fields[7]),
                coneOfConfidence = LegacyParseHelper.ParseDouble(fields[8]),
                confidenceLevel = LegacyParseHelper.ParseDouble(fields[9]),
                weightIndicator = int.Parse(fields[10]),
                meanSpacing = hasExtendedFields ? LegacyParseHelper.ParseDouble(fields[11]) : -1,
                standardDeviationSpacing = hasExtendedFields ? LegacyParseHelper.ParseDouble(fields[12]) : -1,
                meanTraceLength = hasExtendedFields ? LegacyParseHelper.ParseDouble(fields[13]) : -1,
                standardDeviationTraceLength = hasExtendedFields ? LegacyParseHelper.ParseDouble(fields[14]) : -1
            };
            return entry;
        }
        catch (Exception e)
        {
            // A parse exception is wrapped with the offending fields, and LoadFile then wraps it
            // again with the file name, so the final message carries both.
            throw new IOException("Failed to parse SetEntry fields: [" + string.Join(", ", fields) + "]. " + e.Message, e);
        }
    }
}

public class GridEntry
{
    // Fields: DIP, DIP-DIR, Set_ID, Colour, X, Y, Z, Persistence
    public double dip { get; set; }
    public double dipDirection { get; set; }
    public int setID { get; set; }
    public string colour { get; set; }
    public double x { get; set; }
    public double y { get; set; }
    public double z { get; set; }
    public double persistence { get; set; }

    /// <summary>
    /// Columns are read by fixed position: dip, dip direction, set ID, colour, x, y, z,
    /// persistence.
    /// </summary>
    public static GridEntry FromFields(List<string> fields)
    {
        // A missing or extra column fails here rather than shifting values into the wrong
        // properties.
        if (fields.Count != 8)
        {
            throw new IOException(
                $"GridEntry expects 8 fields, got {fields.Count}. " +
                $"Fields: [{string.Join(", ", fields)}]");
        }

        try
        {
            var entry = new GridEntry
            {
                dip = LegacyParseHelper.ParseDouble(fields[0]),
                dipDirection = LegacyParseHelper.ParseDouble(fields[1]),
                setID = int.Parse(fields[2]),
                colour = fields[3],
                x = LegacyParseHelper.ParseDouble(fields[4]),
                y = LegacyParseHelper.ParseDouble(fields[5]),
                z = LegacyParseHelper.ParseDouble(fields[6]),
                persistence = LegacyParseHelper.ParseDouble(fields[7])
            };
            return entry;
        }
        catch (Exception e)
        {
            throw new IOException("Failed to parse GridEntry fields: [" + string.Join(", ", fields) + "]. " + e.Message, e);
        }
    }
}
