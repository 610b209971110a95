/*
 * Starts a workspace under JobWorkspace.Scripted, runs its scripting server and connects a gRPC
 * client on the port the server bound. Through the app service the client pings and asks for the
 * project's reference, then sets that project's unit system through the project service, and the
 * test reads the new value back from the live project. Last, the close and force-close calls must
 * reach the messenger as the matching messages, in that order.
 */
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
/// A script starting as scripts do: it asks the program for its project's reference, calls a
/// project service on it, and asks the program to close.
/// </summary>
[Collection("Workspace")]
public class JobScriptingAppTests
{
    [Fact]
    public async Task AScriptGetsTheProjectFromTheProgramAndClosesIt()
    {
        var recipient = new object();
        var received = new List<object>();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        // The exit handlers only record what arrives, in arrival order, for the Assert.Collection
        // at the end.
        WeakReferenceMessenger.Default.Register<ExitProgramMessage>(recipient, (_, m) => received.Add(m));
        WeakReferenceMessenger.Default.Register<ForceExitProgramMessage>(recipient, (_, m) => received.Add(m));
        var launcher = new JobWorkspace.Launcher();
        await JobWorkspace.Scripted(recipient, launcher, () => DipsStart.CreateWorkspace(launcher), async ws =>
        {
            var project = Assert.IsType<Project>(ws.ActiveProject);
            ws.ScriptingStatus.RunCommand.Execute(null);
            // BoundPort is read after RunCommand has run, so the client targets the port of the
            // server just started.
            using (var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{ws.ScriptingStatus.BoundPort}"))
            {
                var app = channel.CreateGrpcService<IAppService>();
                await app.Ping();
                var projectRef = await app.GetProjectReference();
                // The reference from GetProjectReference is passed as This, and the next assertion
                // finds the change in the workspace's active project.
                await channel.CreateGrpcService<IProjStubService>().SetUnitSystem(new() { This = projectRef, Input1 = eUnitSystem.Imperial });
                Assert.Equal(eUnitSystem.Imperial, project.ReportingUnitConvention.Value);

                await app.Close();
                await app.ForceClose();
                // Close and ForceClose are awaited one after the other, so their two messages must
                // arrive in that order.
                Assert.Collection(received, m => Assert.IsType<ExitProgramMessage>(m), m => Assert.IsType<ForceExitProgramMessage>(m));
            }
        });
    }
}
