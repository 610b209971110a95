/*
 * Starts a workspace, adds one user plane and one data filter to its project, runs the scripting
 * server and drives a 2D stereonet view over gRPC. After each service call the test reads the
 * matching tracked view state in the project. It covers the filter and pole visibility, a single
 * undo step, the user plane's visibility, and a text tool that is added, rejected and hidden. At
 * the end the view count must be back where it started.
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
/// A script's gRPC client opening a 2D stereonet view through the program's scripting server,
/// changing its settings, an entity's visibility and its tools, and closing it.
/// </summary>
[Collection("Workspace")]
public class JobScriptingStereonet2DTests
{
    [Fact]
    public async Task AScriptOpensChangesAndClosesAStereonet2DView()
    {
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => m.Reply(null!));
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        await JobWorkspace.Scripted(recipient, launcher, () => DipsStart.CreateWorkspace(launcher), async ws =>
        {
            var p = Assert.IsType<Project>(ws.ActiveProject);
            p.entityManager.UserPlanes.Append(ProtoReference<PlaneEntityInfo>.Create(new PlaneEntityInfo
            {
                Plane = new DipsAPI.Plane { ID = "Plane 1", Pole = TrendPlunge.FromRadianTrendPlunge(2, 0.7), Quantity = 1, Weight = 1 },
            })).Do();
            var filter = ProtoReference<DataFilter>.Create(new DataFilter { Name = "Steep", FilterString = "Dip > 60" });
            p.dataFilterManager.DataFilters.Append(filter).Do();
            // Views that exist before the script runs are counted, so the checks compare against
            // this count rather than assuming there are none.
            int before = p.Stereonet2DViews.GetAllTrackedStates.Count();
            ws.ScriptingStatus.RunCommand.Execute(null);

            using (var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{ws.ScriptingStatus.BoundPort}"))
            {
                var s = channel.CreateGrpcService<IStereonet2DServices>();
                var view = await s.CreateStereonet2DView(new() { This = ProtoReference<ProjStub>.Create(new ProjStub()) });
                // The new view is picked out of the tracked states by its reference, because other
                // views may already exist.
                var item = Assert.Single(p.Stereonet2DViews.GetAllTrackedStates, x => x.GetProtoReference().Equals(view));
                Assert.Equal(before + 1, (await s.GetStereonet2DViewList(new() { This = ProtoReference<ProjStub>.Create(new ProjStub()) })).Count);

                await s.SetActiveDataFilter(new() { This = view, Input1 = filter });
                await s.SetPoleEntityVisibility(new() { This = view, Input1 = false });
                Assert.False(item.Value.PresetOptions.PoleEntityVisibility.IsVisible);
                Assert.Equal(filter, item.Value.ActiveFilter);
                Assert.Equal(filter, await s.GetActiveDataFilter(new() { This = view }));
                // Each setting is one undoable step of the project.
                p.UndoRedoManager.UndoAction();
                // One undo reverts only the last change, the pole visibility; the filter set
                // before it stays.
                Assert.True(item.Value.PresetOptions.PoleEntityVisibility.IsVisible);
                Assert.Equal(filter, item.Value.ActiveFilter);

                // The view holds one visibility entry, for the single user plane added above, and
                // its reference is the This of the visibility setter.
                var plane = Assert.Single(await s.GetUserPlaneEntityVisibilityList(new() { This = view }));
                await s.SetStereonet2DUserPlaneEntityVisibility(new() { This = plane, Input1 = false });
                Assert.False(Assert.Single(item.Value.UserPlaneEntityVisibilities).IsVisible);

                var text = p.DefaultDataFactory.GetDefault<TextToolEntityInfo>();
                text.Text = "bench 3";
                // The factory's default text tool, with only its text changed, is accepted; Errors
                // may come back null when empty, hence the fallback.
                var added = await s.AddStereonet2DTextTool(new() { This = view, Input1 = text });
                Assert.Empty(added.Errors ?? []);
                Assert.Equal("bench 3", Assert.Single(item.Value.AnnotativeTools.TextToolEntities).Text);
                // The list must hold exactly the reference that the add returned.
                Assert.Equal([added.Result], await s.GetStereonet2DTextToolList(new() { This = view }));
                // Rejected input (no anchor point) adds nothing.
                text.AnchorPoint = null!;
                Assert.NotEmpty((await s.AddStereonet2DTextTool(new() { This = view, Input1 = text })).Errors);
                await s.SetStereonet2DTextToolVisibility(new() { This = added.Result, Input1 = false });
                // The hidden tool is still the only one, which shows that the rejected add left
                // the list unchanged.
                Assert.False(Assert.Single(item.Value.AnnotativeTools.TextToolEntities).IsVisible);

                await s.CloseStereonet2DView(new() { This = view });
                // Closing returns the view count to its value before the script ran.
                Assert.Equal(before, p.Stereonet2DViews.GetAllTrackedStates.Count());
            }
        });
    }
}
