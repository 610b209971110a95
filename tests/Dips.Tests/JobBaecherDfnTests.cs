using System.IO;
using System.Reflection;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI.DipsModel;
using AppAPI;
using DipsApp;
using DipsProject;
using DipsProject.ViewModels;
using DipsProject.ViewModels.BaecherDFNWizard;
using DipsWorkspaceContext;
using GeometryIO;
using LORRAVIA.CommonCode;
using Xunit;
using GIO = GeometryIO.GeometryIO;

namespace Dips.Tests;

/// <summary>
/// A Baecher DFN built by the wizard and its geometry exported. Both are licensed
/// features that the program's feature gate refuses, so the commands are checked to be refused
/// and the wizard and export dialog view models are run as the commands would run them.
/// </summary>
[Collection("Workspace")]
public class JobBaecherDfnTests
{
    [Fact]
    public void WizardBuildsARealizationAndItsGeometryExportsToObjStlAndDxf()
    {
        string folder = Path.Combine(Path.GetTempPath(), $"JobBaecherDfn-{Guid.NewGuid():N}");
        Directory.CreateDirectory(folder);
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => { if (!m.HasReceivedResponse) m.Reply(new JobWorkspace.NoSystemInformation()); });
        // App answers the dialogs' request for the help pages; there are none here.
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => { if (!m.HasReceivedResponse) m.Reply(null!); });
        var launcher = new JobWorkspace.Launcher(folder: folder);
        DipsWorkspace? ws = null;
        JobWorkspace.UiThread.Install();
        try
        {
            ws = DipsStart.CreateWorkspace(launcher);
            var project = Assert.IsType<Project>(ws.ActiveProject);
            var commands = ws.projectCommands!;

            // The commands themselves are refused by the licence stand-in's feature gate.
            commands.AddBaecherDFNCommand.Execute(null);
            Assert.Equal("Add Baecher DFN: This feature is not included in your licence.", Assert.Single(launcher.Errors));
            Assert.Empty(launcher.Shown);
            launcher.Errors.Clear();

            // Behind the gate: the wizard opens against the project's Rock Mass view, made on request.
            // The view is made and added; making it active then asks WPF's dispatcher for its
            // idle-time prompt, which cannot load here (no WindowsBase).
            var noWpf = Assert.ThrowsAny<FileNotFoundException>(() => WeakReferenceMessenger.Default.Send(new CreateRockMassViewMessage(project)));
            Assert.Contains("WindowsBase", noWpf.Message);
            var rockMass = Assert.IsType<RockMassUCViewModel>(ws.DocumentViews.GetViewsForProject(project)
                .Single(d => d.ContentViewModel is RockMassUCViewModel).ContentViewModel);
            var wizard = new DFNBaecherWizardVM(project, null, rockMass);
            // Its one set: a P32 target and a constant orientation (the project has no poles).
            var set = wizard.Dfnvm.DFNSetVMs[0];
            set.SelectedIntensityMeasureIndexInternal = 1;
            set.P32UserTargetVM.Meters = 0.05;
            set.SelectedOrientationDistributionIndexInternal = 0;
            set.OrientationDipInternal = 45;
            set.OrientationDipDirectionInternal = 90;
            set.SizeMean.Meters = 2;

            // The preview builds the template from the wizard's settings and realizes it step by
            // step (on a progress window in the program).
            var template = (DFNRealizationTemplate)typeof(DFNBaecherWizardVM)
                .GetMethod("_createDFNSetRealizationTemplateFromVM", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(wizard, [wizard.Dfnvm])!;
            var handle = DFNRealizationTemplateOps.Realize(template);
            for (int i = 0; i < 100000 && !handle.Finished; i++)
                handle.Step();
            Assert.True(handle.Finished);
            wizard.Dfnvm.CachedDfn = template;
            wizard.Dfnvm.IsCachedDFNSetsDirty = false;
            Assert.NotEmpty(template.Sets[0].Gen_Model.TriangleIndices);

            // Closing with OK appends the realized DFN to the project, as the command does.
            wizard.OkayAction();
            Assert.True(wizard.DialogResult);
            project.DFNSetRealizationTemplates.Append(ProtoReference<DFNRealizationTemplate>.Create(wizard.Dfnvm.CachedDfn)).Do();

            foreach (var ext in new[] { ".obj", ".stl", ".dxf" })
            {
                var export = new ExportDfnGeometryDialogVM(project, null, true);
                export.SelectedExportFormat = export.ExportFormatOptions.Single(o => o.ExtensionWithDot == ext);
                export.OkayAction();
                Assert.True(export.DialogResult);
                string file = Path.Combine(folder, $"{export.ExportBaseName}_{template.Name}{ext}");
                Assert.True(GIO.MeshExtract(GIO.GeometryExtensionFromFileName(ext), File.ReadAllBytes(file), out var triangles, out var vertices));
                Assert.Equal(template.Sets[0].Gen_Model.TriangleIndices.Count, triangles.Count);
            }
            Assert.Empty(launcher.Errors);
        }
        finally
        {
            JobWorkspace.UiThread.End();
            if (ws != null) WeakReferenceMessenger.Default.UnregisterAll(ws);
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            WeakReferenceMessenger.Default.UnregisterAll(launcher);
            Directory.Delete(folder, true);
        }
    }

    [Fact]
    public void AnIntervalsActualP10CountsTheExistingIntersectionsAndItsSimulatedP10TheGeneratedOnes()
    {
        var interval = new DipsAPI.DFNBoreholeInterval { DepthStart = 10, DepthEnd = 12, ExistingIntersectionCount = 4, Gen_RealizationIntersectionCount = 6 };
        Assert.Equal(2, interval.ActualP10());
        Assert.Equal(3, interval.SimulatedP10());
    }

    /// <summary>
    /// A set's size distribution that draws with a spread (Normal, Gamma) takes the standard
    /// deviation typed in the wizard into the template it realizes.
    /// </summary>
    [Theory]
    [InlineData(DipsAPI.SizeDistribution.Normal)]
    [InlineData(DipsAPI.SizeDistribution.Gamma)]
    public void TheSizeStandardDeviationReachesTheRealizedTemplate(DipsAPI.SizeDistribution distribution)
    {
        JobOrientationDataTests.WithWorkspace(Path.Combine(Path.GetTempPath(), $"JobBaecherDfn-{Guid.NewGuid():N}"), (ws, project, launcher) =>
        {
            Assert.ThrowsAny<FileNotFoundException>(() => WeakReferenceMessenger.Default.Send(new CreateRockMassViewMessage(project)));
            var rockMass = Assert.IsType<RockMassUCViewModel>(ws.DocumentViews.GetViewsForProject(project)
                .Single(d => d.ContentViewModel is RockMassUCViewModel).ContentViewModel);
            var wizard = new DFNBaecherWizardVM(project, null, rockMass);
            var set = wizard.Dfnvm.DFNSetVMs[0];
            set.SelectedSizeDistributionIndexInternal = (int)distribution;
            set.SizeMean.Meters = 2;
            set.SizeStandardDeviation.Meters = 0.5;
            var template = (DFNRealizationTemplate)typeof(DFNBaecherWizardVM)
                .GetMethod("_createDFNSetRealizationTemplateFromVM", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(wizard, [wizard.Dfnvm])!;
            Assert.Equal(0.5, template.Sets[0].BaecherOptions.Size.StandardDeviation);
        });
    }
}
