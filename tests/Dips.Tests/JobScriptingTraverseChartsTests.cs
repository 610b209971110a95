/*
 * Runs the joint frequency, joint spacing, RQD and kinematic sensitivity chart services against a
 * workspace whose two poles form one traverse. The test adds a circular set and a named data
 * filter to the project, starts the scripting server and hands Run typed delegates for the chosen
 * service's calls. Run drives all four kinds through one sequence: default settings refused,
 * create, update, optional weighting, set and clear of the filter, and close. Shown reads the type
 * name of the active document's view model, which must contain the kind while the view is open and
 * must not after it closes.
 */
using AppAPI;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsProject;
using Grpc.Net.Client;
using LORRAVIA.CommonCode;
using ProtoBuf.Grpc.Client;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A script opening a joint frequency, joint spacing, RQD or kinematic sensitivity chart of the
/// program's project through the scripting server, changing its settings and filter, and closing it.
/// </summary>
[Collection("Workspace")]
public class JobScriptingTraverseChartsTests
{
    [Theory]
    [InlineData("JointFrequency")]
    [InlineData("JointSpacing")]
    [InlineData("RQD")]
    [InlineData("KinematicSensitivity")]
    public async Task AScriptOpensChangesFiltersAndClosesAChart(string kind)
    {
        var recipient = new object();
        var launcher = new JobWorkspace.Launcher();
        // WorkspaceWithPoles builds the workspace with poles 0/10 and 90/20; only the workspace is
        // passed on, and the project is read from it below.
        await JobWorkspace.Scripted(recipient, launcher, () => JobSetsTests.WorkspaceWithPoles(recipient, launcher, (0, 10), (90, 20)).ws, async ws =>
        {
            var project = Assert.IsType<Project>(ws.ActiveProject);
            // Single throws unless the project holds exactly one orientation data set, the
            // traverse those poles belong to.
            var traverse = project.entityManager.OrientationDataSets.GetAllTrackedStates.Single().GetProtoReference();
            // The set window is circular, centred on the pole at 0/10 with a 15 degree cone; the
            // joint spacing settings refer to this set.
            var set = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo { ID = "S1", SetWindowEntityInfo = new SetWindowEntityInfo { SetWindowType = eSetWindowType.Circular, StatisticsSettings = new SetStatisticsSettings { OneStdDev = true }, CircularSetWindow = new CircularWindow { ID = "S1", Center = JobSetsTests.TP(0, 10), ConeAngle = AngleData.FromDegrees(15) } } });
            project.entityManager.Sets.Append(set).Do();
            // The filter has only a name; the test checks just that its reference is stored and
            // read back.
            var filter = ProtoReference<DataFilter>.Create(new DataFilter { Name = "F1" });
            project.dataFilterManager.DataFilters.Append(filter).Do();
            var defaults = project.DefaultDataFactory;
            ws.ScriptingStatus.RunCommand.Execute(null);
            using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{ws.ScriptingStatus.BoundPort}");
            var me = ProtoReference<ProjStub>.Create(new ProjStub());
            // The workspace's view manager opens the chart's document as the view is added and closes it as it is removed.
            string Shown() => ws.ActiveDocumentView?.ContentViewModel?.GetType().Name ?? "";
            switch (kind)
            {
                case "JointFrequency":
                    var jf = channel.CreateGrpcService<IJointFrequencyChartServices>();
                    // Joint frequency becomes valid once the traverse is added, and its checked
                    // change switches the interval option to moving; a null filter passed to the
                    // setFilter closure maps to ClearActiveDataFilter.
                    await Run(kind, Shown, project.JointFrequencyChartViews, filter, defaults.GetDefault<JointFrequencyAnalysisSettings>(), v => v.JointFrequencyAnalysisSettings, v => v.ActiveFilter,
                        s => s.Traverses = [traverse], s => s.Interval!.IntervalOption = eIntervalOption.Moving, s => s.Interval!.IntervalOption == eIntervalOption.Moving,
                        s => jf.CreateJointFrequencyChartView(new() { This = me, Input1 = s }), (r, s) => jf.UpdateJointFrequencyAnalysisSettings(new() { This = r, Input1 = s }),
                        r => jf.GetJointFrequencyAnalysisSettings(new() { This = r }),
                        (r, f) => f is null ? jf.ClearActiveDataFilter(new() { This = r }) : jf.SetActiveDataFilter(new() { This = r, Input1 = f }),
                        r => jf.GetActiveDataFilter(new() { This = r }), () => jf.GetJointFrequencyChartViewList(new() { This = me }), r => jf.CloseJointFrequencyChartView(new() { This = r }),
                        r => jf.SetIsWeighted(new() { This = r, Input1 = true }), s => s.IsWeighted);
                    break;
                case "JointSpacing":
                    var js = channel.CreateGrpcService<IJointSpacingChartServices>();
                    // Joint spacing needs both the traverse and the set to be valid, and its
                    // change sets seven intervals; no weighting delegates are given, so Run skips
                    // that step.
                    await Run(kind, Shown, project.JointSpacingChartViews, filter, defaults.GetDefault<JointSpacingAnalysisSettings>(), v => v.JointSpacingAnalysisSettings, v => v.ActiveFilter,
                        s => { s.Traverses = [traverse]; s.Set = set; }, s => s.NumIntervals = 7, s => s.NumIntervals == 7,
                        s => js.CreateJointSpacingChartView(new() { This = me, Input1 = s }), (r, s) => js.UpdateJointSpacingAnalysisSettings(new() { This = r, Input1 = s }),
                        r => js.GetJointSpacingAnalysisSettings(new() { This = r }),
                        (r, f) => f is null ? js.ClearActiveDataFilter(new() { This = r }) : js.SetActiveDataFilter(new() { This = r, Input1 = f }),
                        r => js.GetActiveDataFilter(new() { This = r }), () => js.GetJointSpacingChartViewList(new() { This = me }), r => js.CloseJointSpacingChartView(new() { This = r }));
                    break;
                case "RQD":
                    var rqd = channel.CreateGrpcService<IRQDAnalysisChartServices>();
                    // RQD becomes valid once the traverse is added, and its change sets the intact
                    // core cutoff length to 0.2 m; Run skips weighting here too.
                    await Run(kind, Shown, project.RQDAnalysisChartViews, filter, defaults.GetDefault<RQDAnalysisSettings>(), v => v.RQDAnalysisSettings, v => v.ActiveFilter,
                        s => s.Traverses = [traverse], s => s.IntactCoreCutoffLength = new LengthData(0.2, new DataFormatter("m")), s => s.IntactCoreCutoffLength.Length == 0.2,
                        s => rqd.CreateRQDAnalysisChartView(new() { This = me, Input1 = s }), (r, s) => rqd.UpdateRQDAnalysisSettings(new() { This = r, Input1 = s }),
                        r => rqd.GetRQDAnalysisSettings(new() { This = r }),
                        (r, f) => f is null ? rqd.ClearActiveDataFilter(new() { This = r }) : rqd.SetActiveDataFilter(new() { This = r, Input1 = f }),
                        r => rqd.GetActiveDataFilter(new() { This = r }), () => rqd.GetRQDAnalysisChartViewList(new() { This = me }), r => rqd.CloseRQDAnalysisChartView(new() { This = r }));
                    break;
                default:
                    var ks = channel.CreateGrpcService<IKinematicSensitivityChartServices>();
                    // The sensitivity settings are derived from the default kinematic analysis
                    // settings for all pole intersections; applying the slope dip makes them
                    // valid, and applying the friction angle is the change that is checked.
                    var sensitivity = KinematicSensitivityHelper.GetKinematicSensitivitySettingsFromKinematicAnalysisSettings(defaults.GetDefault<KinematicAnalysisSettings>(), eIntersectionType.AllPoleIntersections, new SetVersusSet());
                    await Run(kind, Shown, project.KinematicSensitivityChartViews, filter, sensitivity, v => v.KinematicSensitivitySettings, v => v.ActiveFilter,
                        s => s.SlopeDip!.Apply = true, s => s.FrictionAngle!.Apply = true, s => s.FrictionAngle!.Apply,
                        s => ks.CreateKinematicSensitivityChartView(new() { This = me, Input1 = s }), (r, s) => ks.UpdateKinematicSensitivitySettings(new() { This = r, Input1 = s }),
                        r => ks.GetKinematicSensitivitySettings(new() { This = r }),
                        (r, f) => f is null ? ks.ClearActiveDataFilter(new() { This = r }) : ks.SetActiveDataFilter(new() { This = r, Input1 = f }),
                        r => ks.GetActiveDataFilter(new() { This = r }), () => ks.GetKinematicSensitivityChartViewList(new() { This = me }), r => ks.CloseKinematicSensitivityChartView(new() { This = r }),
                        r => ks.SetIsWeighted(new() { This = r, Input1 = true }), s => s.IsWeighted);
                    break;
            }
        });
    }

    /// <summary>
    /// The default settings (no traverse, no set, no varied angle) are refused; made valid they open
    /// the view, whose settings, weighting and filter the script then changes in the project.
    /// </summary>
    private static async Task Run<TView, TSettings>(string kind, Func<string> shown, StateTrackedSet<TView> views, ProtoReference<DataFilter> filter, TSettings settings, Func<TView, TSettings> settingsOf, Func<TView, ProtoReference<DataFilter>?> filterOf,
        Action<TSettings> makeValid, Action<TSettings> change, Func<TSettings, bool> changed,
        Func<TSettings, Task<ValidatableResult<ProtoReference<TView>>>> create, Func<ProtoReference<TView>, TSettings, Task<ValidatableResult>> update,
        Func<ProtoReference<TView>, Task<TSettings>> get, Func<ProtoReference<TView>, ProtoReference<DataFilter>?, Task> setFilter,
        Func<ProtoReference<TView>, Task<ProtoReference<DataFilter>>> getFilter, Func<Task<List<ProtoReference<TView>>>> list, Func<ProtoReference<TView>, Task> close,
        Func<ProtoReference<TView>, Task>? weigh = null, Func<TSettings, bool>? weighted = null)
    {
        // The default settings are refused, and no view is left behind.
        Assert.NotEmpty((await create(settings)).Errors);
        Assert.Empty(views.GetAllTrackedStates);

        // makeValid edits the same settings object, so the later change builds on settings that
        // are already valid.
        makeValid(settings);
        var made = await create(settings);
        Assert.Empty(made.Errors ?? []);
        var view = Assert.Single(views.GetAllTrackedStates);
        // The kind string must appear in the active view model's type name, so "RQD" must be part
        // of the RQD chart's view model name.
        Assert.Contains(kind, shown());
        Assert.Equal(view.GetProtoReference(), Assert.Single(await list()));

        change(settings);
        Assert.Empty((await update(made.Result, settings)).Errors ?? []);
        // The change must reach both the project's view state and what the service's getter
        // returns.
        Assert.True(changed(settingsOf(view.Value)));
        Assert.True(changed(await get(made.Result)));
        // Weighting is checked only when the case supplies weigh, and then weighted must be
        // supplied too, as the null-forgiving call assumes.
        if (weigh is not null)
        {
            await weigh(made.Result);
            Assert.True(weighted!(settingsOf(view.Value)));
        }

        // A non-null filter goes to SetActiveDataFilter, and the same reference must read back.
        await setFilter(made.Result, filter);
        Assert.Equal(filter, await getFilter(made.Result));
        // Cleared, the view goes back to the default filter, which reads back as none (a reference without an ID).
        await setFilter(made.Result, null);
        Assert.Null(filterOf(view.Value));
        Assert.Empty((await getFilter(made.Result)).ID.ID);

        // Closing removes the view from the project and its document, so the kind no longer
        // appears in what Shown returns.
        await close(made.Result);
        Assert.Empty(views.GetAllTrackedStates);
        Assert.DoesNotContain(kind, shown());
    }
}
