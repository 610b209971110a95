/*
 * Declares a [Service] contract for user planes held as PlaneEntityInfo values. List and add take
 * a project reference, delete takes the project and the plane, and update takes only the plane
 * reference.
 */
namespace DipsAPI;

using AppAPI;
using ProtoBuf.Grpc.Configuration;

[Service]
public interface IUserPlaneServices
{
    Task<List<ProtoReference<PlaneEntityInfo>>> GetUserPlaneList(ProtoMemberFunction<ProtoReference<ProjStub>> proj);
    Task<ValidatableResult<ProtoReference<PlaneEntityInfo>>> AddUserPlane(
        ProtoMemberFunction<ProtoReference<ProjStub>, PlaneEntityInfo> input);

    Task DeleteUserPlane(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<PlaneEntityInfo>> input);

    Task<ValidatableResult<ProtoReference<PlaneEntityInfo>>> UpdateUserPlane(
        ProtoMemberFunction<ProtoReference<PlaneEntityInfo>, PlaneEntityInfo> input);
}
