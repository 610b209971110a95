/*
 * Small legacy projects are built in a temporary folder, loaded, and checked: their grid,
 * traverses, settings, sets and filters, and the IOException messages for broken, incomplete or
 * unsupported files. MainText assembles the main text with each version's keys, and Write packages
 * it as the reader expects. Each test writes a file and then loads it. Each instance gets its own
 * folder, which Dispose deletes with everything written to it.
 */
using System.IO;
using System.IO.Compression;
using DipsLegacyFileReader;
using DipsLegacyFileReader.Data;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// Small legacy projects of versions 6, 7 and 8, written the way the readers expect them, read
/// back through DipsFileReader.LoadFile.
/// </summary>
public class LegacyFileTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance per test, so each test writes into its own fresh folder.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("dipslegacy").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    /// <summary>The main text of a project with three poles, a scanline and (v7/v8) a cored hole.</summary>
    internal static string MainText(int version)
    {
        // Version 8 writes "8.022", which is past 8.014, so it carries the auto-delete flag
        // checked at the end of the first test.
        var v8 = version == 8;
        var lines = new List<string>
        {
            "Dips Data File:", "version: " + (v8 ? "8.022" : version + ".0"),
            "project settings:", "Quantity: 1",
        };
        if (version > 6) lines.Add("Distance: yes");
        // Persistence: 1 is what makes PersistenceColumnExists true for version 8.
        if (v8) lines.AddRange(["XYZ: 0", "Persistence: 1"]);
        // Version 6 gets no Units key and keeps the metric default.
        if (version > 6) lines.Add("Units: UNITS_IMPERIAL");
        lines.AddRange(["Declination: 12.5", "Min Bias Angle: 15"]);
        // "at midpoints" is read as DESURVEY_LINEAR_AT_MID, and the 1 as CBHPlungeNegativeIsDown =
        // true.
        if (version > 6) lines.AddRange(["Desurvey method: at midpoints", "cbh oc plunge neg is down: 1"]);
        // A slope trend of 250 is read back as 70 from version 6 and as 250 otherwise.
        lines.AddRange(["Orientation: DIP/DIPDIRECTION", "Convention: CONVENTION_TREND_PLUNGE",
            "project title: \"Quarry bench\"", "analysis: \"joints\"", "author: \"A. Field\"", "company: \"\"",
            "date created: \"2024-05-01\"", "comments1: \"first\"", "comments2: \"\"", "comments3: \"\"",
            "comments4: \"\"", "comments5: \"\"",
            "kinematic:", "slope trend: 250", "slope plunge: 60", "friction angle: 30", "lateral limits: 20"]);
        if (version > 6) lines.Add("uncorrected dip direction: 0");
        lines.AddRange(["traverses:", "num: " + (version > 6 ? 2 : 1), "items start:", "1 ID: \"T1\""]);
        // Versions 7 and 8 write Type before Orientation, and version 6 the reverse.
        lines.AddRange(version > 6
            ? ["1 Type: TRAVERSE_LINEAR", "1 Orientation: CONVENTION_TREND_PLUNGE"]
            : ["1 Orientation: CONVENTION_TREND_PLUNGE", "1 Type: TRAVERSE_LINEAR"]);
        lines.AddRange(["1 Coord1: 30", "1 Coord2: 10", "1 Coord3: 0", "1 Comment: \"scanline\""]);
        if (version > 6)
        {
            // An oriented-core hole carries no Orientation key.
            lines.AddRange(["2 ID: \"BH1\"", "2 Type: TRAVERSE_CBH_OC", "2 Coord1: 0", "2 Coord2: 0",
                "2 Coord3: 0", "2 Comment: \"\"", "items end:"]);
            // Version 8 expects the empty l_oc and l_tv collar blocks ahead of the oc block.
            if (v8)
                lines.AddRange(["num collars l_oc: 0", "l_oc collar entries start:", "l_oc collar entries end:",
                    "num collars l_tv: 0", "l_tv collar entries start:", "l_tv collar entries end:"]);
            // One collar and one survey for BH1; the test checks Z 50.5, Depth 30, trend 45 and
            // plunge 70.
            lines.AddRange(["num collars oc: 1", "oc collar entries start:", "1 ID: \"BH1\"", "1 X: 100",
                "1 Y: 200", "1 Z: 50.5", "1 Depth: 30", "1 Comment: \"\"", "oc collar entries end:",
                "num survey oc: 1", "oc survey entries start:", "1 ID: \"BH1\"", "1 Dist: 0", "1 Trend: 45",
                "1 Plunge: 70", "1 Comment: \"\"", "oc survey entries end:",
                "num collars tv: 0", "tv collar entries start:", "tv collar entries end:",
                "num survey tv: 0", "tv survey entries start:", "tv survey entries end:"]);
        }
        else
            lines.Add("items end:");
        // Each data line is "row: value" in column order, so row 3 reads back as 3, 80, 300, T1.
        lines.AddRange(["columns:", "num: 4", "column names start:", "1: ID", "2: Dip", "3: Dip Direction",
            "4: Traverse", "column names end:", "data start:", "num: 3",
            "1: 1", "1: 45", "1: 120", "1: T1", "2: 2", "2: 50", "2: 125", "2: T1", "3: 3", "3: 80", "3: 300", "3: T1",
            "data end:"]);
        if (version > 6)
        {
            // Only version 8 stores the auto-delete flag, as 0, so it reads false; version 7 reads
            // true.
            lines.AddRange(["filters:", "num filters: 1", "Filter 0 start:", "name: \"steep\"",
                "definition: \"Dip > 60\"", "Filter 0 end:"]);
            if (v8) lines.Add("auto delete filters: 0");
        }
        return string.Join("\n", lines) + "\n";
    }

    /// <summary>
    /// A view states file with no sets; its custom interval 90 becomes
    /// ConfidenceConeCustomInterval.
    /// </summary>
    private const string PlanesText = """
        Dips View States File:
        version: 8
        data sets start:
        custom interval: 90
        num data sets: 0
        data sets end:
        user planes start:
        num planes: 0
        user planes end:
        tools start:
        num tools: 0
        tools end:
        views start:
        num views: 0
        views end:

        """;

    /// <summary>Writes a project: a zip for v7/v8, a .dips6 file beside its .dipsvs for v6.</summary>
    internal string Write(int version, string main, string? planes = PlanesText)
    {
        // The extension carries the version, for example bench.dips8, and the zipped main entry
        // has the same name.
        var path = Path.Combine(_dir, "bench.dips" + version);
        if (version == 6)
        {
            File.WriteAllText(path, main);
            // Passing planes as null leaves out the .dipsvs, which the missing-file test relies
            // on.
            if (planes != null) File.WriteAllText(Path.ChangeExtension(path, ".dipsvs"), planes);
            return path;
        }
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        // In ZipArchiveMode.Create only one entry can be open at a time, so each writer is closed
        // before the next entry is made.
        using (var w = new StreamWriter(zip.CreateEntry("bench.dips" + version).Open())) w.Write(main);
        if (planes != null)
            using (var w = new StreamWriter(zip.CreateEntry("bench.dipsvs").Open())) w.Write(planes);
        return path;
    }

    [Theory]
    [InlineData(6)]
    [InlineData(7)]
    [InlineData(8)]
    public void LoadFile_ReadsPolesTraverseAndSettings(int version)
    {
        var data = DipsFileReader.LoadFile(Write(version, MainText(version)));

        Assert.Equal(["ID", "Dip", "Dip Direction", "Traverse"], data.GridData.ColumnHeaders);
        Assert.Equal(3, data.GridData.Data.Count);
        Assert.Equal(["3", "80", "300", "T1"], data.GridData.Data[2]);

        var scanline = data.Traverses.Traverses[0];
        Assert.Equal(("T1", TraverseInfo.eTraverseType.TRAVERSE_LINEAR, 30.0, 10.0, "scanline"),
            (scanline.TraverseID, scanline.TraverseType, scanline.Coord1, scanline.Coord2, scanline.Comment));
        Assert.Equal(ProjectSettingsInfo.eDipsConvention.CONVENTION_TREND_PLUNGE, scanline.Orientation);

        var settings = data.ProjectSettings;
        Assert.Equal(("Quarry bench", 12.5, 15.0, "first"),
            (settings.ProjectTitle, settings.Declination, settings.MinimumBiasAngle, settings.Comments1));
        Assert.Equal(ProjectSettingsInfo.eDipsConvention.CONVENTION_TREND_PLUNGE, settings.Convention);
        // Version 6 stores the slope trend reversed; it is turned by 180 degrees on reading.
        Assert.Equal(version == 6 ? 70 : 250, data.Kinematic.SlopeTrend);
        Assert.Equal(90, data.Sets.ConfidenceConeCustomInterval);
        Assert.Empty(data.Sets.SetList);

        if (version == 6)
        {
            // Version 6 has no units, desurvey, collars or filters: they keep their defaults.
            Assert.Equal(ProjectSettingsInfo.eUnits.UNITS_METRIC, settings.Units);
            Assert.Single(data.Traverses.Traverses);
            Assert.Empty(data.FilterInfo.FilterList);
            return;
        }
        Assert.Equal(ProjectSettingsInfo.eUnits.UNITS_IMPERIAL, settings.Units);
        Assert.Equal(ProjectSettingsInfo.eDesurveyMethod.DESURVEY_LINEAR_AT_MID, settings.DesurveyMethod);
        Assert.True(settings.CBHPlungeNegativeIsDown);
        Assert.Equal(version == 8, settings.PersistenceColumnExists);

        // The oriented-core hole has no Orientation key and is read as CONVENTION_ALPHA_BETA.
        var hole = data.Traverses.Traverses[1];
        Assert.Equal(ProjectSettingsInfo.eDipsConvention.CONVENTION_ALPHA_BETA, hole.Orientation);
        var collar = Assert.Single(data.Traverses.Collars);
        Assert.Equal(("BH1", TraverseInfo.eTraverseType.TRAVERSE_CBH_OC, 50.5, 30.0),
            (collar.TraverseID, collar.TraverseType, collar.Z, collar.Depth));
        var survey = Assert.Single(data.Traverses.Surveys);
        Assert.Equal((45.0, 70.0), (survey.Trend, survey.Plunge));

        var filter = Assert.Single(data.FilterInfo.FilterList);
        Assert.Equal(("steep", "Dip > 60"), (filter.Name, filter.Definition));
        // The auto-delete flag is stored from 8.014 on; older files always get true.
        Assert.Equal(version == 7, data.FilterInfo.AutoDeleteFilters);
    }

    /// <summary>
    /// Each row replaces cut with put in the main text. Removing the declination line, an unknown
    /// desurvey method or convention, or a block's end marker each fails a different section.
    /// </summary>
    [Theory]
    [InlineData(8, "Declination: 12.5\n", "", "Could not load file bench.dips8. Could not read project settings.")]
    [InlineData(7, "at midpoints", "sideways", "Could not load file bench.dips7. Could not parse De-survey Method.")]
    [InlineData(7, "Convention: CONVENTION_TREND_PLUNGE", "Convention: UP/DOWN", "Could not load file bench.dips7. Could not parse Orientation Convention.")]
    [InlineData(8, "data end:\n", "", "Could not load file bench.dips8. Could not read grid data.")]
    [InlineData(6, "items end:\n", "", "Could not read traverses.")]
    public void LoadFile_RefusesMalformedMainFile(int version, string cut, string put, string message)
    {
        var path = Write(version, MainText(version).Replace(cut, put));

        var e = Assert.Throws<IOException>(() => DipsFileReader.LoadFile(path));

        // The full message begins with text that depends on the path, so only its ending is
        // compared.
        Assert.EndsWith(message, e.Message);
    }

    [Fact]
    public void LoadFile_RefusesMissingPlanesAndUnknownExtensions()
    {
        var zipped = Write(8, MainText(8), planes: null);
        var e = Assert.Throws<IOException>(() => DipsFileReader.LoadFile(zipped));
        Assert.Equal("Could not load file " + zipped + ". Invalid Dips (.dipsvs) file.", e.Message);

        // A .dips6 project needs its .dipsvs beside it.
        var plain = Write(6, MainText(6), planes: null);
        // The plain version 6 file fails with FileNotFoundException naming bench.dipsvs.
        var missing = Assert.Throws<FileNotFoundException>(() => DipsFileReader.LoadFile(plain));
        Assert.Equal(Path.ChangeExtension(plain, ".dipsvs"), missing.FileName);

        // old.dip is never written, so the refusal comes from its extension alone, before the file
        // is opened.
        e = Assert.Throws<IOException>(() => DipsFileReader.LoadFile(Path.Combine(_dir, "old.dip")));
        Assert.Equal("Dips version 5 and older files (.dip and .dwp) are not supported.", e.Message);
        // The unknown name is added after a newline.
        e = Assert.Throws<IOException>(() => DipsFileReader.LoadFile("bench.txt"));
        Assert.Equal("Could not load the file. Not a valid Dips extension.\nbench.txt", e.Message);
    }
}
