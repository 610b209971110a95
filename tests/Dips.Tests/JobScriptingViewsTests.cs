/*
 * Drives the workspace's scripting server through gRPC clients on a loopback channel, and checks
 * each call's effect on the project's tracked view states rather than only on the replies. The
 * recipient answers the system information and help page requests, the server is started, and one
 * user plane is added. A 3D stereonet view and then a rosette view are each opened, changed,
 * checked and closed in turn. Refused settings must return errors, and the stored value must not
 * be the refused zero.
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
/// A script's gRPC client, through the workspace's scripting server, opens a 3D stereonet view and
/// a rosette view, changes their settings (bad ones refused) and one user plane's entry in each,
/// adds, hides and deletes a rosette's text tool, lists and closes the views.
/// </summary>
[Collection("Workspace")]
public class JobScriptingViewsTests
{
    [Fact]
    public async Task AScriptOpensChangesAndClosesViews()
    {
        var recipient = new object();
        // These handlers reply to every request, without checking whether another recipient has
        // already replied.
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        WeakReferenceMessenger.Default.Register<HelpPageRetrieverRequestMessage>(recipient, (_, m) => m.Reply(null!));
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        // The 3D view opens its document (and registers its entities) only where OpenGL is there.
        await JobWorkspace.Scripted(recipient, launcher, () => DipsStart.CreateWorkspace(launcher, checkOpenGLSupport: () => (true, "")), async ws =>
        {
            var project = Assert.IsType<Project>(ws.ActiveProject);
            // BoundPort is read only after Run has executed, so the channel connects to the port
            // the server actually listens on.
            ws.ScriptingStatus.RunCommand.Execute(null);
            using var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{ws.ScriptingStatus.BoundPort}");
            // The project reference wraps a fresh ProjStub. The services take it as This wherever
            // a call acts on the project.
            var proj = new ProtoMemberFunction<ProtoReference<ProjStub>> { This = ProtoReference<ProjStub>.Create(new ProjStub()) };
            // This single plane is why each view's user plane visibility list below holds exactly
            // one entry.
            var plane = (await channel.CreateGrpcService<IUserPlaneServices>().AddUserPlane(new() { This = proj.This, Input1 = new PlaneEntityInfo
            {
                Color = System.Drawing.Color.Red,
                Plane = new Plane { ID = "P1", Pole = new TrendPlunge { Trend = DipsAPI.CoreTypes.AngleData.FromDegrees(30), Plunge = DipsAPI.CoreTypes.AngleData.FromDegrees(40) }, Quantity = 1, Weight = 1 },
            } })).Result;

            var s3 = channel.CreateGrpcService<IStereonet3DServices>();
            var view3D = await s3.CreateStereonet3DView(proj);
            var me3D = new ProtoMemberFunction<ProtoReference<Stereonet3DView>> { This = view3D };
            await s3.SetIsWeighted(new() { This = view3D, Input1 = true });
            await s3.SetPoleEntityVisibility(new() { This = view3D, Input1 = false });
            // Zero intervals with an empty custom range should be refused: the reply carries
            // errors, and the intervals stored in the tracked state stay non-zero.
            var badContours = new ContourOptions { CustomRange = new DipsAPI.CoreTypes.CustomRange(), Intervals = 0 };
            Assert.NotEmpty((await s3.SetPoleVectorContourOptions(new() { This = view3D, Input1 = badContours })).Errors);
            // The visibility entry returned here is itself the This of the setter that follows.
            var planeEntry = Assert.Single(await s3.GetUserPlaneEntityVisibilityList(me3D));
            await s3.SetStereonet3DUserPlaneEntityVisibility(new() { This = planeEntry, Input1 = false });

            // The state is read from the project, not from the server, so the asserts show the
            // calls changed the model.
            var tracked3D = Assert.Single(project.Stereonet3DViews.GetAllTrackedStates);
            Assert.Equal(view3D, Assert.Single(await s3.GetStereonet3DViewList(proj)));
            Assert.True(tracked3D.Value.IsWeighted);
            Assert.False(tracked3D.Value.PresetOptions.PoleEntityVisibility.IsVisible);
            Assert.NotEqual(0, tracked3D.Value.PresetOptions.ContourEntityVisibility.PoleVectorDensityContourOptions.Intervals);
            Assert.False(Assert.Single(tracked3D.Value.UserPlaneEntityVisibilities).IsVisible);
            // Closing the view removes its tracked state, which leaves the project's list empty.
            await s3.CloseStereonet3DView(me3D);
            Assert.Empty(project.Stereonet3DViews.GetAllTrackedStates);

            var ros = channel.CreateGrpcService<IRosetteServices>();
            var rosette = await ros.CreateRosetteView(proj);
            var meRosette = new ProtoMemberFunction<ProtoReference<RosetteView>> { This = rosette };
            await ros.SetIsWeighted(new() { This = rosette, Input1 = true });
            // The settings come from the rosette's tracked state and then get a bin count of zero,
            // which SetRosetteSettings should refuse.
            var settings = project.RosetteViews.GetAllTrackedStates.Single().Value.RosetteSettings;
            settings.NumBins = 0;
            Assert.NotEmpty((await ros.SetRosetteSettings(new() { This = rosette, Input1 = settings })).Errors);
            await ros.SetRosetteUserPlaneEntityVisibility(new() { This = Assert.Single(await ros.GetUserPlaneEntityVisibilityList(meRosette)), Input1 = false });
            // The text tool is anchored at the logical centre (0.5, 0.5). The returned reference
            // is used later to hide it, list it and delete it.
            var text = (await ros.AddRosetteTextTool(new() { This = rosette, Input1 = new TextToolEntityInfo
            {
                IsVisible = true, Name = "Note", Text = "Joints",
                AnchorPoint = new AnchorPoint { CoordinateOption = eAnchorCoordinateOption.Logical, LogicalPoint = new Vector2D { X = 0.5, Y = 0.5 } },
                FillFormat = new FillFormat(), LineFormat = new LineFormat { LineWidth = 1 }, TextFormat = new TextFormat { FontName = "Arial", FontSize = 10 },
            } })).Result;
            await ros.SetRosetteTextToolVisibility(new() { This = text, Input1 = false });

            var trackedRosette = Assert.Single(project.RosetteViews.GetAllTrackedStates);
            Assert.Equal(rosette, Assert.Single(await ros.GetRosetteViewList(proj)));
            Assert.Equal(text, Assert.Single(await ros.GetRosetteTextToolList(meRosette)));
            Assert.True(trackedRosette.Value.RosetteSettings.IsWeighted);
            Assert.NotEqual(0, trackedRosette.Value.RosetteSettings.NumBins);
            Assert.False(Assert.Single(trackedRosette.Value.UserPlaneEntityVisibilities).IsVisible);
            Assert.Equal("Joints", Assert.Single(trackedRosette.Value.AnnotativeTools.TextToolEntities).Text);
            Assert.False(trackedRosette.Value.AnnotativeTools.TextToolEntities[0].IsVisible);
            // The deletion shows up in the same tracked state value taken before the call.
            await ros.DeleteRosetteTextTool(new() { This = text });
            Assert.Empty(trackedRosette.Value.AnnotativeTools.TextToolEntities);
            await ros.CloseRosetteView(meRosette);
            Assert.Empty(project.RosetteViews.GetAllTrackedStates);
        });
    }
}
