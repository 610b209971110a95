/*
 * Starts the scripting server through the workspace's scripting status commands and connects a
 * gRPC client on the port it bound. Through the project service the client sets the project's unit
 * system, reporting convention and weighting options. Each value is then checked twice: in the
 * live project, and read back through the service's getters. Stopping the server sets IsRunning
 * back to false and makes RunCommand executable again.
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
/// The workspace's scripting server, started as the Manage Scripting Server dialog starts it, and a
/// script's gRPC client changing the project through it.
/// </summary>
[Collection("Workspace")]
public class JobScriptingTests
{
    [Fact]
    public async Task AScriptChangesTheProjectThroughTheServer()
    {
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SystemInformationRequestMessage>(recipient, (_, m) => m.Reply(new JobWorkspace.NoSystemInformation()));
        var launcher = new JobWorkspace.Launcher { ThrowOnError = true, Answer = true };
        await JobWorkspace.Scripted(recipient, launcher, () => DipsStart.CreateWorkspace(launcher), async ws =>
        {
            var project = Assert.IsType<Project>(ws.ActiveProject);
            var status = ws.ScriptingStatus;
            status.RunCommand.Execute(null);
            Assert.True(status.IsRunning);
            // A nonzero BoundPort shows that the server has bound a port, which the client below
            // connects to.
            Assert.NotEqual(0, status.BoundPort);

            using (var channel = GrpcChannel.ForAddress($"http://127.0.0.1:{status.BoundPort}"))
            {
                var service = channel.CreateGrpcService<IProjStubService>();
                // One request object with a new ProjStub reference serves all the getters, and the
                // setters reuse its This with their own Input1.
                var me = new ProtoMemberFunction<ProtoReference<ProjStub>> { This = ProtoReference<ProjStub>.Create(new ProjStub()) };

                await service.SetUnitSystem(new() { This = me.This, Input1 = eUnitSystem.Imperial });
                await service.SetReportingConvention(new() { This = me.This, Input1 = eOrientationConvention.StrikeLeftDipOrientation });
                await service.SetWeightingOptions(new() { This = me.This, Input1 = new WeightingSettings { WeightingOption = eWeightingOption.TerzaghiWeighting, MinimumBiasAngle = DipsAPI.CoreTypes.AngleData.FromDegrees(20) } });

                Assert.Equal(eUnitSystem.Imperial, project.ReportingUnitConvention.Value);
                Assert.Equal(eOrientationConvention.StrikeLeftDipOrientation, project.ReportingOrientationConvention.Value);
                // The bias angle is compared in degrees to six decimal places, since it passes
                // through AngleData on the way in and out.
                Assert.Equal(20, project.WeightingSettings.Value.MinimumBiasAngle.Degrees, 6);
                Assert.Equal(eUnitSystem.Imperial, (await service.GetUnitSystem(me)).Value);
                Assert.Equal(eOrientationConvention.StrikeLeftDipOrientation, (await service.GetReportingConvention(me)).Value);
                Assert.Equal(20, (await service.GetWeightingOptions(me)).MinimumBiasAngle.Degrees, 6);
            }

            status.StopCommand.Execute(null);
            Assert.False(status.IsRunning);
            // After StopCommand, RunCommand can execute again, so the server can be started anew.
            Assert.True(status.RunCommand.CanExecute(null));
        });
    }
}
