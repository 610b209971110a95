/*
 * Builds a workspace whose project holds twelve planes in two alternating orientation families,
 * each with a numeric Spacing value, and waits until their poles are computed. It checks that the
 * automatic cluster command only reports an error and adds no sets. It then drives the wizard's
 * inputs and results pages by hand and adds the resulting sets to the project. InlineLongActions
 * runs every long action synchronously, so each wizard step has finished before the next
 * assertion. The messenger registrations and the UI thread are undone in finally, so the next test
 * in the Workspace collection starts clean.
 */
using System.ComponentModel;
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsApp;
using DipsData.PoleData;
using DipsProject;
using DipsProject.AutomaticClusterAnalysis;
using DipsWorkspaceContext;
using LORRAVIA.CommonCode;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// Automatic cluster analysis: a licensed feature the program's gate refuses. The command is
/// refused; the wizard it would open after the gate is built and run as the command runs it.
/// </summary>
[Collection("Workspace")]
public class JobAutomaticClusterTests
{
    /// <summary>Runs the work on the calling thread, as a modal progress window would before returning.</summary>
    private sealed class InlineLongActions : ILongActionHandler
    {
        /// <summary>
        /// Does nothing; no progress window or cancel handler is kept.
        /// </summary>
        public void SetupLongAction(string action_title, bool is_finite, bool can_cancel, CancelEventHandler on_cancel = null!) { }
        /// <summary>
        /// Runs DoWork on the calling thread with a worker that points back at this handler. It
        /// returns whatever the worker's Result holds once DoWork has returned.
        /// </summary>
        public object DoLongAction(DoWorkEventHandler DoWork, object arg)
        {
            var worker = new LORRAVIABackgroundWorker { LongActionHandler = this, WorkerReportsProgress = true };
            DoWork(worker, new DoWorkEventArgs(arg));
            return worker.Result!;
        }
        /// <summary>
        /// Runs each handler in array order with the argument at the same index, so args must be at
        /// least as long as DoWorks.
        /// </summary>
        public object[] DoLongActionsBulk(DoWorkEventHandler[] DoWorks, object[] args) => DoWorks.Select((w, i) => DoLongAction(w, args[i])).ToArray();
        /// <summary>
        /// Runs the work inline and returns true; OnComplete is never called.
        /// </summary>
        public bool DoLongActionModeless(DoWorkEventHandler DoWork, object arg, EventHandler<RunWorkerCompletedEventArgs> OnComplete) { DoLongAction(DoWork, arg); return true; }
        /// <summary>
        /// Invokes the delegate directly on the calling thread.
        /// </summary>
        public bool ExecOnGUI(Delegate fn) { fn.DynamicInvoke(); return true; }
        public void KeepAlive(long refresh_interval = 1000) { }
    }

    /// <summary>Two families of planes (dip/dip direction about 30/090 and 75/250) with a numeric "Spacing" column.</summary>
    private static OrientationDataSet MakeData(Project project)
    {
        // Starts from the project's default data set, so every field not set below keeps the
        // project default.
        var ds = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
        ds.Name = "Mapped";
        ds.OrientationConvention = eOrientationConvention.TrendPlungeOrientation;
        ds.DiscontinuityOrientationConvention = eOrientationConvention.DipDipDirectionOrientation;
        ds.DiscontinuityExtraColumns = new CustomColumnCollection();
        // Spacing is the only extra column, so it sits at index 0, which each row's RawData fills
        // below.
        ds.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat { Descriptor = new(new("Spacing"), eDataType.UnitlessNumeric), Format = new DataFormatter() });
        ds.DiscontinuityList = new List<DiscontinuityData>();
        for (int i = 0; i < 12; i++)
        {
            // Even rows belong to the 30/090 family and odd rows to the 75/250 family.
            bool first = i % 2 == 0;
            // i % 3 gives 0, 1 or 2, so wobble is -3, 0 or +3 degrees; it is added to the dip
            // direction and subtracted from the dip. Example: i = 5 gives +3, so row 5 has dip
            // direction 253 and dip 72.
            double wobble = (i % 3 - 1) * 3;
            // Spacing values are 0.5 + i·0.01 for even rows (0.50 to 0.60) and 2.0 + i·0.01 for
            // odd rows (2.01 to 2.11). They are written with the invariant culture, so the decimal
            // point does not depend on the machine's locale.
            ds.DiscontinuityList.Add(new DiscontinuityData
            {
                Orientation1 = DipsAPI.CoreTypes.AngleData.FromDegrees((first ? 90 : 250) + wobble),
                Orientation2 = DipsAPI.CoreTypes.AngleData.FromDegrees((first ? 30 : 75) - wobble),
                Quantity = 1,
                ExtraData = new CustomRowRawData { RawData = { [0] = (first ? 0.5 + i * 0.01 : 2.0 + i * 0.01).ToString(System.Globalization.CultureInfo.InvariantCulture) } },
            });
        }
        return ds;
    }

    [Fact]
    public void WizardClustersOrientationAndNumericDataIntoSetsBehindTheRefusedCommand()
    {
        var recipient = new object();
        // A request message accepts only one reply, so the handler replies only when no one has
        // answered yet.
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => { if (!m.HasReceivedResponse) m.Reply(new JobWorkspace.NoSystemInformation()); });
        var launcher = new JobWorkspace.Launcher { Answer = true };
        var longActions = new InlineLongActions();
        JobWorkspace.UiThread.Install();
        try
        {
            // Passing longActions makes the workspace run its long work through the inline
            // handler.
            var ws = DipsStart.CreateWorkspace(launcher, longActions);
            var project = Assert.IsType<Project>(ws.ActiveProject);
            // Adds the data set to the project as a reference to the new OrientationDataSet.
            project.entityManager.OrientationDataSets.Append(ProtoReference<OrientationDataSet>.Create(MakeData(project))).Do();
            var document = Assert.IsAssignableFrom<DipsDocumentViewModel>(ws.ActiveDocumentView);
            // The project computes its poles in the background after an edit.
            JobOrientationDataTests.Computed(() => document.processedDataVM.GetAllPoles()?.Count() == 12);

            // The ribbon command is refused by the feature gate, which says so and adds no sets.
            ws.stereonetCommands!.AutomaticClusterAnalysisCommand.Execute(null);
            // The error text is prefixed with the feature's name.
            Assert.Contains(launcher.Errors, e => e.StartsWith("Automatic Cluster Analysis:"));
            Assert.Empty(project.entityManager.Sets.GetAllTrackedStates);
            // Cleared so that the final Assert.Empty covers only errors raised by the wizard
            // steps.
            launcher.Errors.Clear();

            // The wizard the command opens after the gate, built from the same project parts.
            IEnumerable<Pole> poles(ProtoReference<DataFilter>? filter) =>
                document.processedDataVM.GetUnfilteredProcessedPoles().Select(x => x.PlanarInfo).Cast<Pole>().ToList();
            // Setting both the minimum and the maximum to 2 limits the wizard to two clusters, one
            // per family.
            var settings = project.DefaultDataFactory.GetDefault<AutomaticClusterAnalysisSettings>();
            settings.MinNumClusters = settings.MaxNumClusters = 2;
            // The poles function ignores its filter argument and always returns the planar info of
            // every unfiltered pole. The dialog state starts with no extra columns selected.
            var wizard = AutomaticClusterAnalysisWizardFactory.CreateWizard(
                poles, [new FilterOption(null!, "Unfiltered (all data)")], document.processedDataVM,
                new AutomaticClusterDialogState { ClusterSettings = settings, SelectedFilter = null, SelectedExtraColumnHeaders = [] },
                settings, project.Stereonet2DDisplayOptions.Value, launcher, longActions,
                project.ReportingOrientationConvention,
                project.DefaultDataFactory.GetDefault<System.Drawing.Color[]>(), false, project.DefaultClusterColors!, false);

            // Spacing must be the only numeric extra column; selecting it makes the wizard take it
            // in alongside orientation.
            var spacing = Assert.Single(wizard.InputsPageVM.InputsViewModel.NumericExtraColumns);
            spacing.IsSelected = true;
            var next = new CancelEventArgs();
            // OnGoForward sets Cancel if the inputs are refused; the launcher's errors are joined
            // into the failure message.
            wizard.InputsPageVM.OnGoForward(next);
            Assert.False(next.Cancel, string.Join("; ", launcher.Errors));
            // Called by hand, in the place of page navigation.
            wizard.ResultsPageVM.OnPageNavigatedTo();

            var option = wizard.ResultsPageVM.ResultsViewModel.SelectedClusterOption;
            Assert.NotNull(option);
            var finish = new CancelEventArgs();
            wizard.ResultsPageVM.OnFinish(finish);
            Assert.True(wizard.ResultsPageVM.DidFinish);
            var sets = wizard.ResultsPageVM.GetClusterSets().ToList();
            // Adds the wizard's sets to the project's entity manager.
            ClusterSetFactory.AddOrReplaceAutomaticClusterSetsInProject(project.entityManager, sets, false);

            var added = project.entityManager.Sets.GetAllTrackedStates.Select(s => s.Value).ToList();
            Assert.Equal(sets.Count, added.Count);
            // One set per family.
            Assert.Equal(2, added.Count);
            // The two families fall in different sets, each family whole.
            var labels = option!.ClusterLabels;
            Assert.Equal(12, labels.Length);
            // Labels follow i % 2: every even row shares labels[0] and every odd row shares
            // labels[1], matching how MakeData alternates the families.
            Assert.All(Enumerable.Range(0, 12), i => Assert.Equal(labels[i % 2], labels[i]));
            Assert.NotEqual(labels[0], labels[1]);
            Assert.Empty(launcher.Errors);
            // The workspace's registrations are removed here; finally removes those of recipient
            // and launcher.
            WeakReferenceMessenger.Default.UnregisterAll(ws);
        }
        finally
        {
            JobWorkspace.UiThread.End();
            WeakReferenceMessenger.Default.UnregisterAll(recipient);
            WeakReferenceMessenger.Default.UnregisterAll(launcher);
        }
    }
}
