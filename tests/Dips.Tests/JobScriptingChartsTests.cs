/*
 * Checks the histogram, cumulative, scatter and qualitative/quantitative chart services through
 * one generic routine. For each kind the theory picks the service, the project's tracked views of
 * that kind, default settings and accessors for the view's settings and filter. Run then calls the
 * service's methods by name through Call. Call builds each request object by reflection, sets This
 * and Input1, awaits the call and returns its result. The kinds differ only in how their settings
 * are made invalid: scatter clears its Y column, and the others set zero bins.
 */
using AppAPI;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsApp;
using DipsProject;
using Grpc.Net.Client;
using LORRAVIA.CommonCode;
using ProtoBuf.Grpc.Client;
using Xunit;

namespace Dips.Tests;

/// <summary>
/// A script's chart views through the workspace's scripting server: the histogram, cumulative,
/// scatter and qualitative/quantitative services are called alike (their calls are named after the
/// view and settings types), so one path covers the four.
/// </summary>
[Collection("Workspace")]
public class JobScriptingChartsTests
{
    [Theory]
    [InlineData("Histogram")]
    [InlineData("Cumulative")]
    [InlineData("Scatter")]
    [InlineData("QualitativeQuantitative")]
    public async Task AScriptOpensChangesFiltersAndClosesAChart(string kind)
    {
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        await JobWorkspace.Scripted(recipient, launcher, () => DipsStart.CreateWorkspace(launcher), async ws =>
        {
            var project = Assert.IsType<Project>(ws.ActiveProject);
            ws.ScriptingStatus.RunCommand.Execute(null);
            using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{ws.ScriptingStatus.BoundPort}");
            var defaults = project.DefaultDataFactory;
            // The switch yields the Task returned by Run, so one await covers whichever kind the
            // theory supplied; any unlisted kind falls to the qualitative/quantitative case.
            await (kind switch
            {
                "Histogram" => Run(channel.CreateGrpcService<IHistogramChartServices>(), channel, ws, project.HistogramChartViews,
                    defaults.GetDefault<HistogramPlotSettings>(), v => v.HistogramPlotSettings, v => v.ActiveFilter,
                    s => s.NumBins = 0, s => s.IsWeighted),
                "Cumulative" => Run(channel.CreateGrpcService<ICumulativeChartServices>(), channel, ws, project.CumulativeChartViews,
                    defaults.GetDefault<CumulativePlotSettings>(), v => v.CumulativePlotSettings, v => v.ActiveFilter,
                    s => s.NumBins = 0, s => s.IsWeighted),
                "Scatter" => Run(channel.CreateGrpcService<IScatterChartServices>(), channel, ws, project.ScatterChartViews,
                    defaults.GetDefault<ScatterPlotSettings>(), v => v.ScatterPlotSettings, v => v.ActiveFilter,
                    s => s.SelectedColumnY = null, s => s.IsWeighted),
                _ => Run(channel.CreateGrpcService<IQualitativeQuantitativeChartServices>(), channel, ws, project.QualitativeQuantitativeChartViews,
                    defaults.GetDefault<QualitativeQuantitativeAnalysisSettings>(), v => v.QualitativeQuantitativeAnalysisSettings, v => v.ActiveFilter,
                    s => s.NumBins = 0, s => s.IsWeighted),
            });
        });
    }

    /// <summary>
    /// Invalid settings open nothing; valid ones open the chart's document; weighting, settings and
    /// filter reach the project's view; a deleted filter reads back as none; closing removes the view.
    /// </summary>
    private static async Task Run<TService, TView, TSettings>(TService service, GrpcChannel channel, DipsWorkspaceContext.DipsWorkspace ws,
        StateTrackedSet<TView> views, TSettings settings, Func<TView, TSettings> settingsOf, Func<TView, ProtoReference<DataFilter>> filterOf,
        Action<TSettings> makeInvalid, Func<TSettings, bool> isWeighted)
    {
        // The create and list calls take a new ProjStub reference as This, and the assertions
        // below find their effects in the active project's views.
        var project = ProtoReference<ProjStub>.Create(new ProjStub());
        // The invalid copy is a deep clone, so makeInvalid leaves settings untouched for the valid
        // create and for the later update.
        var invalid = ProtoBuf.Serializer.DeepClone(settings);
        makeInvalid(invalid);
        // Method names are built from the type names: for the settings type HistogramPlotSettings
        // the update call is UpdateHistogramPlotSettings, and for a view type named X the create
        // call is CreateX.
        var refused = await Call<ValidatableResult<ProtoReference<TView>>>(service, $"Create{typeof(TView).Name}", project, invalid);
        Assert.NotEmpty(refused.Errors);
        // A refused create must add no view to the project.
        Assert.Empty(views.GetAllTrackedStates);

        var view = (await Call<ValidatableResult<ProtoReference<TView>>>(service, $"Create{typeof(TView).Name}", project, settings)).Result;
        var item = Assert.Single(views.GetAllTrackedStates);
        Assert.Equal(view, item.GetProtoReference());
        // Creating the view makes its chart the active document; the view model is kept so the
        // close step can check that it is gone.
        var chart = Assert.IsAssignableFrom<DipsChartViewModel>(ws.ActiveDocumentView!.ContentViewModel);
        Assert.Equal(view, Assert.Single(await Call<List<ProtoReference<TView>>>(service, $"Get{typeof(TView).Name}List", project)));

        // Weighting is set on its own first, so the update steps below can show what each one
        // keeps or replaces.
        await Call<object>(service, "SetIsWeighted", view, true);
        Assert.True(isWeighted(settingsOf(item.Value)));
        // The update with the invalid copy is refused, and the Get that follows shows the weighted
        // settings still in place.
        Assert.NotEmpty((await Call<ValidatableResult>(service, $"Update{typeof(TSettings).Name}", view, invalid)).Errors);
        Assert.True(isWeighted(await Call<TSettings>(service, $"Get{typeof(TSettings).Name}", view)));
        // Updating with the original settings replaces them whole, so IsWeighted falls back to the
        // default's value, false here.
        Assert.Empty((await Call<ValidatableResult>(service, $"Update{typeof(TSettings).Name}", view, settings)).Errors ?? []); // an empty list comes as none
        Assert.False(isWeighted(settingsOf(item.Value)));

        var filters = channel.CreateGrpcService<IDataFilterServices>();
        // The filter is added through the data filter service, so it is in the project before the
        // view refers to it.
        var filter = (await filters.AddDataFilter(new() { This = project, Input1 = new DataFilter { Name = "Steep", FilterString = "Dip > 60" } })).Result;
        await Call<object>(service, "SetActiveDataFilter", view, filter);
        Assert.Equal(filter, filterOf(item.Value));
        Assert.Equal(filter, await Call<ProtoReference<DataFilter>>(service, "GetActiveDataFilter", view));
        // Once the filter is deleted from the project, the view reports a reference with an empty
        // ID instead of the deleted one.
        await filters.DeleteDataFilter(new() { This = project, Input1 = filter });
        Assert.Empty((await Call<ProtoReference<DataFilter>>(service, "GetActiveDataFilter", view)).ID.ID); // none
        // ClearActiveDataFilter then leaves the view's own filter field null.
        await Call<object>(service, "ClearActiveDataFilter", view);
        Assert.Null(filterOf(item.Value));

        // Closing must remove the tracked view and the chart's document from the active project,
        // and leave the list call empty.
        await Call<object>(service, $"Close{typeof(TView).Name}", view);
        Assert.Empty(views.GetAllTrackedStates);
        Assert.DoesNotContain(ws.DocumentViews.GetViewsForProject(ws.ActiveProject!), d => d.ContentViewModel == chart);
        Assert.Empty(await Call<List<ProtoReference<TView>>>(service, $"Get{typeof(TView).Name}List", project));
    }

    /// <summary>Calls the service's method of that name with This and, when given, Input1.</summary>
    private static async Task<T> Call<T>(object service, string name, object me, object? input = null)
    {
        // Each service proxy implements the interface that declares the method. Single demands
        // exactly one interface with a method of that name, so a misspelled name throws here.
        var method = service.GetType().GetInterfaces().Select(i => i.GetMethod(name)).Single(m => m is not null)!;
        // Each service method takes one request object whose type has a settable This. When that
        // type has no Input1 property, the input is ignored.
        var argType = method.GetParameters()[0].ParameterType;
        var arg = Activator.CreateInstance(argType)!;
        argType.GetProperty("This")!.SetValue(arg, me);
        argType.GetProperty("Input1")?.SetValue(arg, input);
        var task = (Task)method.Invoke(service, [arg])!;
        await task;
        // Call<object> is used for calls whose result is ignored and always returns null; for any
        // other T the task's Result property is read and cast.
        return task.GetType().GetProperty("Result") is { } result && result.PropertyType != typeof(void) && typeof(T) != typeof(object) ? (T)result.GetValue(task)! : default!;
    }
}
