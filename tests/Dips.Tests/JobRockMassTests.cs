using System.IO;
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsAPI.DipsModel;
using DipsApp.Views;
using DipsProject;
using DipsProject.ViewModels;
using LDViewport;
using Xunit;
using Color = System.Drawing.Color;
using Vector3 = DipsAPI.CoreTypes.Vector3;

namespace Dips.Tests;

/// <summary>
/// The ribbon's New Rock Mass opens the rock-mass view (the viewport's Direct3D/GL interop
/// stand-in reports the interop made), and the view's scene, drawn through a mock Drawer, holds a
/// plane for each located pole and the fracture models of each DFN.
/// </summary>
[Collection("Workspace")]
public class JobRockMassTests
{
    [Fact]
    public void NewRockMassOpensTheViewWhichDrawsAPlaneForEachPoleAndTheDfnModels()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher);
        try
        {
            // Spot-mapped joints with a position and a persistence: dip 90 towards east and dip 0.
            var traverse = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            traverse.Name = "Face";
            traverse.OrientationDataType = eOrientationDataType.SpotMapping;
            traverse.DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation;
            traverse.DiscontinuityList =
            [
                new DiscontinuityData { Orientation1 = AngleData.FromDegrees(270), Orientation2 = AngleData.FromDegrees(0), Quantity = 1, Position = new Vector3(10, 20, 5), Persistence = 4 },
                new DiscontinuityData { Orientation1 = AngleData.FromDegrees(0), Orientation2 = AngleData.FromDegrees(90), Quantity = 1, Position = new Vector3(12, 20, 5), Persistence = 2 },
                // No position: the rock mass does not show it.
                new DiscontinuityData { Orientation1 = AngleData.FromDegrees(0), Orientation2 = AngleData.FromDegrees(45), Quantity = 1, Persistence = 2 },
            ];
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(traverse)).Do();
            var fractures = new TriangleSoup { Points = [new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0, 1, 0)], TriangleIndices = [0, 1, 2] };
            var dfn = new DFNRealizationTemplate { Name = "DFN 1", Region = new AABB(LDViewport.Vector3.Zero, LDViewport.Vector3.One * 30), Sets = [new DFNSetRealizationTemplate { Name = "Set 1", Color = Color.Red, Gen_Model = fractures }] };
            project.DFNSetRealizationTemplates.Append(ProtoReference<DFNRealizationTemplate>.Create(dfn)).Do();

            // Made active, the view asks WPF's dispatcher for its idle-time prompt, which cannot load here.
            var noWpf = Assert.ThrowsAny<FileNotFoundException>(() => ws.viewCommands!.NewRockMassViewCommand.Execute(null));
            Assert.Contains("WindowsBase", noWpf.Message);
            Assert.Empty(launcher.Errors);
            var rockMass = Assert.IsType<RockMassUCViewModel>(ws.DocumentViews.GetViewsForProject(project)
                .Single(d => d.ContentViewModel is RockMassUCViewModel).ContentViewModel);
            JobOrientationDataTests.Computed(() => rockMass.GetPolePlanes().Count == 2);

            var drawer = Drawer.CreateMock();
            var models = new List<(TriangleSoup, Color)>();
            drawer.Begin3D(Camera.Create());
            rockMass.DrawScene(drawer, (model, color) => models.Add((model, color)));
            drawer.End3D();
            Assert.Equal([(fractures, Color.FromArgb(255, Color.Red))], models);

            var planes = rockMass.GetPolePlanes();
            Assert.Equal([new LDViewport.Vector3(10, 20, 5), new LDViewport.Vector3(12, 20, 5)], planes.Select(p => p.Location));
            Assert.Equal([4f, 2f], planes.Select(p => p.Persistence));
            // A plane's normal is its pole: east for the vertical joint, up (or down) for the flat one.
            var normals = planes.Select(p => LDViewport.Vector3.Rotate(LDViewport.Vector3.Up, p.Rotation)).ToList();
            Assert.Equal(1f, Math.Abs(normals[0].X), 4);
            Assert.Equal(1f, Math.Abs(normals[1].Z), 4);

            // Hidden pole planes and a hidden DFN are not drawn.
            rockMass.PolePlanesEntity.IsVisible = false;
            rockMass.DfnRootGroupEntity.ChildEntities.Single().IsVisible = false;
            models.Clear();
            rockMass.DrawScene(drawer, (model, color) => models.Add((model, color)));
            Assert.Empty(rockMass.GetPolePlanes());
            Assert.Empty(models);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>
    /// A new rock mass shows its legend, its properties and its DFN table; hidden, the legend's
    /// Show Legend sets it visible again as an undoable step. Its DFN row gives the DFN's fracture
    /// count and P32, its sets' summed. Legend Options writes the preset into
    /// a protobuf copy of the whole view, which keeps a DFN and the DFN group hidden.
    /// </summary>
    [Fact]
    public void NewRockMassShowsItsLegendWhichHiddenIsShownAgainAsAStep()
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        var (ws, project) = JobSetsTests.WorkspaceWithPoles(recipient, launcher);
        try
        {
            // Two sets realized to P32s of 0.05 and 0.03 /m in the 27000 m³ region, with 20 and 15 fractures.
            var dfn = new DFNRealizationTemplate { Name = "DFN 1", Region = new AABB(LDViewport.Vector3.Zero, LDViewport.Vector3.One * 30), Sets =
            [
                new DFNSetRealizationTemplate { Name = "Set 1", Color = Color.Red, BaecherOptions = { FractureIntensity = { Gen_TotalFractureArea = 1350, Gen_RealizedFractureCount = 20 } } },
                new DFNSetRealizationTemplate { Name = "Set 2", BaecherOptions = { FractureIntensity = { Gen_TotalFractureArea = 810, Gen_RealizedFractureCount = 15 } } },
            ] };
            project.DFNSetRealizationTemplates.Append(ProtoReference<DFNRealizationTemplate>.Create(dfn)).Do();
            Assert.ThrowsAny<FileNotFoundException>(() => ws.viewCommands!.NewRockMassViewCommand.Execute(null));
            var rockMass = Assert.IsType<RockMassUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            var legend = rockMass.LegendVM;
            Assert.True(legend.IsVisible);
            Assert.Equal(["Properties", "DFNs"], legend.LegendVMs.Where(i => i.IsVisible).Select(i => i.Name));
            var dfnTable = Assert.IsType<DipsProject.ViewModels.Legends.DfnLegendTableVM>(legend.LegendVMs[1].LegendContent);
            Assert.Equal(["DFNs", "DFN 1", "Set 1", "Set 2"], dfnTable.Rows.Select(r => r.LeftText));
            // The DFN's row: its sets' fractures and their areas over the region's volume, not the sets' mean P32.
            Assert.Equal(("35", 0.08.ToString("F2")), (dfnTable.Rows[1].MidText, dfnTable.Rows[1].RightText));

            legend.IsVisible = false;
            legend.IsVisible = true;
            Assert.Equal(["Hide Legend", "Show Legend"], project.UndoRedoManager.UndoStack.TakeLast(2).Select(a => a.Name));
            project.UndoRedoManager.UndoAction();
            Assert.False(legend.IsVisible);

            var dfnEntity = rockMass.DfnRootGroupEntity.ChildEntities.Single();
            dfnEntity.IsVisible = false;
            rockMass.DfnRootGroupEntity.IsVisible = false;
            var options = Assert.IsType<DipsProject.ViewModels.Legends.RockMassLegendOptionsDialogVM>(legend.LegendOptionsDialog);
            options.LegendOptions.Single(o => o.Name == "DFNs").IsChecked = false;
            Assert.False(rockMass.PresetOptions.ShowDfnLegend);
            Assert.False(dfnEntity.IsVisible);
            Assert.False(rockMass.DfnRootGroupEntity.IsVisible);
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
        }
    }

    /// <summary>
    /// Export Image writes the rock-mass view at its size; the mock Drawer reads back no pixels,
    /// which come out clear.
    /// </summary>
    [Fact]
    public void ExportImageWritesTheViewAtItsSize()
    {
        string file = Path.Combine(Path.GetTempPath(), $"JobRockMass-{Guid.NewGuid():N}.png");
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher(file);
        var (ws, _) = JobSetsTests.WorkspaceWithPoles(recipient, launcher);
        try
        {
            Assert.ThrowsAny<FileNotFoundException>(() => ws.viewCommands!.NewRockMassViewCommand.Execute(null));
            var rockMass = Assert.IsType<RockMassUCViewModel>(ws.ActiveDocumentView!.ContentViewModel);
            // The document view draws its image so, through its viewport's Drawer and camera.
            rockMass.ViewWriteToStreamOrNull = stream => RockMassDrawing.WriteImage(rockMass, null, Drawer.CreateMock(), Camera.Create(), stream, 320, 200);

            ws.fileCommands!.ExportImageCommand.Execute(null);
            Assert.Empty(launcher.Errors);
            using var image = SkiaSharp.SKBitmap.Decode(file);
            Assert.Equal((320, 200), (image.Width, image.Height));
        }
        finally
        {
            JobWorkspace.Release(ws, recipient, launcher);
            File.Delete(file);
        }
    }
}
