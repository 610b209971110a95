/*
 * Declares the gRPC contract for a project's sets: listing them, adding one set window or several
 * manual-cluster windows at once, deleting a set, and updating a window.
 */
using AppAPI;
using ProtoBuf;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DipsAPI
{
    [Service]
    public interface ISetServices
    {
		Task<List<ProtoReference<SetEntityInfo>>> GetSetList(ProtoMemberFunction<ProtoReference<ProjStub>> proj);
		Task<ValidatableResult<ProtoReference<SetEntityInfo>>> AddSetWindow(ProtoMemberFunction<ProtoReference<ProjStub>, SetWindowEntityInfo> input);
		Task<ValidatableResult<List<ProtoReference<SetEntityInfo>>>> AddManualClusterSetWindows(ProtoMemberFunction<ProtoReference<ProjStub>, ManualClusterAnalysisSettings> input);
		/// <summary>
		/// Delete needs both the project stub and the set reference, whereas UpdateSetWindow takes
		/// only the set reference.
		/// </summary>
		Task DeleteSet(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<SetEntityInfo>> input);
		Task<ValidatableResult<ProtoReference<SetEntityInfo>>> UpdateSetWindow(ProtoMemberFunction<ProtoReference<SetEntityInfo>, SetWindowEntityInfo> input);
    }
}
