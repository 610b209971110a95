/*
 * Checks that Dips project and export files come back intact after BlobbedFileWriter writes them
 * and BlobbedFileReader reads them, and that unreadable input is refused. Most tests fill a file
 * object's FileBlobValue sections, pass it through RoundTrip and compare values and object
 * identity on the copy. The rest build byte streams by hand with Record to show that an unknown
 * section is skipped and that files from a newer writer or cut short are refused.
 * Serializer.DeepClone is used where only one serialized object graph is under test.
 */
using System.Drawing;
using System.IO;
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using ProtoBuf;
using Xunit;

namespace Dips.Tests;

public class DipsApiFileTests
{
    /// <summary>
    /// Writes the file and its header into memory and reads it back into a new instance made by the
    /// parameterless constructor, so every value checked afterwards came through the stream. T is
    /// only constrained to IBlobBuilder, so the cast to IBlobReader throws at run time for a type
    /// that is not also a reader.
    /// </summary>
    private static T RoundTrip<T>(T file, FileHeader header) where T : IBlobBuilder
    {
        var stream = new MemoryStream();
        new BlobbedFileWriter(header, file).Write(stream);
        // Writing leaves the position at the end, and a read from there would find no data.
        stream.Position = 0;
        var read = (T)Activator.CreateInstance(typeof(T))!;
        new BlobbedFileReader((IBlobReader)read).Read(stream);
        return read;
    }

    [Fact]
    public void DipsFile_WithDataSetsAndPlanes_ReadsBackTheSameModel()
    {
        // The second discontinuity leaves Distance unset, so the read-back can show that an unset
        // optional value comes back null and not zero.
        var traverse = ProtoReference<OrientationDataSet>.Create(new OrientationDataSet
        {
            Name = "Borehole 1",
            OrientationDataType = eOrientationDataType.LinearBoreholeTeleviewer,
            LocalPosition = new DipsAPI.CoreTypes.Vector3(1, 2, 3),
            DiscontinuityList =
            [
                new DiscontinuityData { Orientation1 = AngleData.FromDegrees(120), Orientation2 = AngleData.FromDegrees(35), Quantity = 2, Distance = 4.5 },
                new DiscontinuityData { Orientation1 = AngleData.FromDegrees(300), Orientation2 = AngleData.FromDegrees(80), Quantity = 1 },
            ],
        });
        var set = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
        {
            ID = "Set 1",
            Color = Color.FromArgb(255, 200, 10, 20),
            SetWindowEntityInfo = new SetWindowEntityInfo
            {
                SetWindowType = eSetWindowType.Circular,
                CircularSetWindow = new CircularWindow { ID = "Set 1", Center = TrendPlunge.FromDegreeTrendPlunge(120, 55), ConeAngle = AngleData.FromDegrees(20) },
                StatisticsSettings = new SetStatisticsSettings { OneStdDev = true, CustomInterval = 95 },
            },
        });
        var plane = ProtoReference<PlaneEntityInfo>.Create(new PlaneEntityInfo
        {
            Color = Color.Blue,
            Plane = new Plane { ID = "Bedding", Pole = TrendPlunge.FromDegreeTrendPlunge(10, 70), Quantity = 1 },
        });
        var filter = ProtoReference<DataFilter>.Create(new DataFilter { Name = "Deep", FilterString = "Distance > 4" });
        // The view holds references to the filter and the set created above, so the read-back can
        // check that they resolve to the objects read with the file rather than to separate
        // copies.
        var view = ProtoReference<Stereonet2DView>.Create(new Stereonet2DView
        {
            ViewName = "Stereonet 2D",
            ActiveFilter = filter,
            MeanSetPlaneEntityVisibilities = [new SetEntityVisibility { IsVisible = true, SetEntityReference = set }],
        });

        var file = new DipsFile();
        file.ProjectSettings.FileBlobValue = new ProjectSettings { ReportingOrientationConvention = eOrientationConvention.StrikeRightDipOrientation };
        file.OrientationDataSets.FileBlobValue = [traverse];
        file.Sets.FileBlobValue = [set];
        file.Planes.FileBlobValue = [plane];
        file.DataFilters.FileBlobValue = [filter];
        file.Stereonet2DViews.FileBlobValue = [view];
        // ViewState is stored as raw bytes, so three arbitrary values are enough to show the
        // section is copied byte for byte.
        file.ViewState.FileBlobValue = [1, 2, 3];

        var read = RoundTrip(file, DipsFile.Header);

        Assert.Equal(eOrientationConvention.StrikeRightDipOrientation, read.ProjectSettings.FileBlobValue.ReportingOrientationConvention);
        var readTraverse = Assert.Single(read.OrientationDataSets.FileBlobValue);
        // References compare equal across the round trip, as the import test below shows with
        // objects that differ. Value() is then used to reach the content itself.
        Assert.Equal(traverse, readTraverse);
        Assert.Equal("Borehole 1", readTraverse.Value().Name);
        Assert.Equal(3, readTraverse.Value().LocalPosition.Z);
        Assert.Equal([2.0, 1.0], readTraverse.Value().DiscontinuityList!.Select(d => d.Quantity));
        Assert.Equal(4.5, readTraverse.Value().DiscontinuityList![0].Distance);
        Assert.Null(readTraverse.Value().DiscontinuityList![1].Distance);
        // Angles are compared to nine decimal places rather than exactly, so a small
        // floating-point difference from the round trip does not fail the test.
        Assert.Equal(300, readTraverse.Value().DiscontinuityList![1].Orientation1.Degrees, 9);

        var readSet = Assert.Single(read.Sets.FileBlobValue).Value();
        Assert.Equal("Set 1", readSet.SetWindowEntityInfo.GetID());
        // Colors are compared through ToArgb because System.Drawing.Color equality also compares
        // whether a color is named or known. Color.Blue would then differ from an equal ARGB value
        // read back.
        Assert.Equal(Color.FromArgb(255, 200, 10, 20).ToArgb(), readSet.Color.ToArgb());
        Assert.Equal(20, readSet.SetWindowEntityInfo.CircularSetWindow!.ConeAngle.Degrees, 9);

        var readPlane = Assert.Single(read.Planes.FileBlobValue).Value();
        Assert.Equal("Bedding", readPlane.Plane!.ID);
        Assert.Equal(Color.Blue.ToArgb(), readPlane.Color.ToArgb());

        // References inside a view come back pointing at the objects read with the file.
        var readView = Assert.Single(read.Stereonet2DViews.FileBlobValue).Value();
        Assert.Same(read.DataFilters.FileBlobValue.Single().Value(), readView.ActiveFilter.Value());
        Assert.Same(read.Sets.FileBlobValue.Single().Value(), readView.MeanSetPlaneEntityVisibilities.Single().SetEntityReference.Value());
        Assert.Equal([1, 2, 3], read.ViewState.FileBlobValue);

        // Sections the file did not carry stay null.
        Assert.Null(read.Folds.FileBlobValue);
        Assert.Null(read.RosetteViews.FileBlobValue);
    }

    [Fact]
    public void ImportingAnExportOfTheProjectsOwnSets_LeavesTheProjectsReferencesOnItsOwnSets()
    {
        var set = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo { ID = "Set 1" });
        var visibility = new SetEntityVisibility { IsVisible = true, SetEntityReference = set };
        var exported = new DipsSetsFile();
        exported.Sets.FileBlobValue = [set];

        // The set goes out alone in a DipsSetsFile, as an export would, and the single set read
        // back plays the imported one.
        var imported = RoundTrip(exported, DipsSetsFile.Header).Sets.FileBlobValue.Single();
        // The imported copy carries the same ID, but it is another object.
        Assert.Equal(set, imported);
        Assert.NotSame(set.Value(), imported.Value());

        // The project's state is cloned on every edit; the clone still points at the project's set.
        var clone = Serializer.DeepClone(visibility);
        Assert.Same(set.Value(), clone.SetEntityReference.Value());
    }

    [Fact]
    public void ViewTemplateFile_RoundTripsItsNamedPreset()
    {
        var file = new DipsStereonet2DViewTemplateFile();
        file.PresetOptions.FileBlobValue = new ProtoWithName<Stereonet2DPresetOptions>
        {
            Name = "Poles only",
            Member = new Stereonet2DPresetOptions
            {
                PoleEntityVisibility = new PoleEntityVisibility { IsVisible = true },
                StereonetOverlayEntityVisibility = new StereonetOverlayEntityVisibility
                {
                    IsVisible = true,
                    StereonetOverlaySettings = new StereonetOverlaySettings { Color = Color.Gray, Option = eStereonetOverlayOption.Equatorial },
                },
                ShowLegend = true,
            },
        };

        var read = RoundTrip(file, DipsStereonet2DViewTemplateFile.Header).PresetOptions.FileBlobValue;

        Assert.Equal("Poles only", read.Name);
        Assert.True(read.Member!.PoleEntityVisibility.IsVisible);
        Assert.True(read.Member.ShowLegend);
        // ShowContoursLegend is never set on the written preset, so this checks that an untouched
        // bool comes back false.
        Assert.False(read.Member.ShowContoursLegend);
        Assert.Equal(Color.Gray.ToArgb(), read.Member.StereonetOverlayEntityVisibility.StereonetOverlaySettings.Color.ToArgb());
    }

    [Fact]
    public void ChartOptions_KeepAHiddenAxisAndADisabledCrosshairOverTheWire()
    {
        var options = new XYChartOptions
        {
            XAxis = new AxisOptions { IsVisible = false },
            YAxis = new AxisOptions(),
            SeriesOptionsList = [new XYSeriesOptions { CrosshairEnabled = false }, new XYSeriesOptions()],
        };

        // The clone is made through the base type ChartOptions, so the cast back to XYChartOptions
        // shows the subtype survives serialization. The series list reads back as base types and
        // is cast the same way.
        var read = (XYChartOptions)Serializer.DeepClone<ChartOptions>(options);

        Assert.False(read.XAxis.IsVisible);
        Assert.True(read.YAxis.IsVisible);
        // One crosshair is explicitly false and one untouched (read back true), so both the set
        // and the default value are shown to survive.
        Assert.Equal([false, true], read.SeriesOptionsList.Cast<XYSeriesOptions>().Select(s => s.CrosshairEnabled));
    }

    /// <summary>
    /// Frames a protobuf message the way these hand-built streams need: a four-byte length from
    /// BitConverter, in machine byte order, then the message. A 12-byte message becomes 16 bytes.
    /// </summary>
    private static byte[] Record<T>(T value)
    {
        var ms = new MemoryStream();
        Serializer.Serialize(ms, value);
        return [.. BitConverter.GetBytes((int)ms.Length), .. ms.ToArray()];
    }

    [Fact]
    public void BlobOfUnknownLabel_IsSkipped_AndTheRestIsRead()
    {
        // A section this build does not know (written by a newer one) is passed over, as
        // DipsFile.ReadBlobData says, and the sections after it are still read.
        var filter = new DataFilter { Name = "F", FilterString = "Quantity > 1" };
        var filterBytes = new MemoryStream();
        Serializer.Serialize(filterBytes, filter);
        var unknown = new byte[] { 9, 9, 9, 9 };
        // The layout is the filter file's header, then a blob with an unknown label and a
        // four-byte body, then the real data filter blob. If the unknown body were not skipped by
        // its declared length, the next header would be misread.
        byte[] bytes =
        [
            .. Record(DipsDataFilterFile.Header),
            .. Record(new BlobHeader("futureSection", new FileVersion(10, 0, 0), unknown.Length)), .. unknown,
            .. Record(new BlobHeader(DipsDataFilterFile.DataFilterFileLabel, new FileVersion(0, 0, 0), (int)filterBytes.Length)), .. filterBytes.ToArray(),
        ];

        var file = new DipsDataFilterFile();
        new BlobbedFileReader(file).Read(new MemoryStream(bytes));

        Assert.Equal("Quantity > 1", file.DataFilter.FileBlobValue.FilterString);
    }

    /// <summary>
    /// Each case is a complete stream that must fail: a container version above what the reader
    /// accepts, a blob header promising 50 bytes followed by only 3, and a file header cut to its
    /// first six bytes.
    /// </summary>
    public static IEnumerable<object[]> RefusedFiles()
    {
        // Laid out by a newer writer than this build reads.
        yield return [Record(new FileHeader("setsdips", new FileVersion(9, 9, 0)) { containerVersion = new FileVersion(2, 0, 0) })];
        // Cut short inside a blob.
        yield return [(byte[])[.. Record(DipsSetsFile.Header), .. Record(new BlobHeader(DipsSetsFile.SetsFileLabel, new FileVersion(9, 9, 0), 50)), 1, 2, 3]];
        // Cut short inside the file header.
        yield return [Record(DipsSetsFile.Header)[..6]];
    }

    [Theory]
    [MemberData(nameof(RefusedFiles))]
    public void UnreadableFile_IsRefusedBeforeAnySectionIsRead(byte[] bytes)
    {
        var file = new DipsSetsFile();
        Assert.Throws<InvalidOperationException>(() => new BlobbedFileReader(file).Read(new MemoryStream(bytes)));
        // Sets staying null shows the reader assigns no section, even partly, when the stream is
        // refused.
        Assert.Null(file.Sets.FileBlobValue);
    }
}
