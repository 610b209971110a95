/*
 * A code-first gRPC service contract for the application: getting a project reference, ping, show,
 * hide, close and force close.
 */
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI;

[Service]
public interface IAppService
{
    ValueTask<ProtoReference<ProjStub>> GetProjectReference();
    Task Ping();
    Task Hide();
    Task Show();
    Task Close();
    Task ForceClose();
}
