/*
 * A code-first gRPC contract for adding, listing, deleting and updating a project's data filters.
 * Add and update return a ValidatableResult, which carries any validation errors alongside the
 * filter reference.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI;

[Service]
public interface IDataFilterServices
{
    Task<ValidatableResult<ProtoReference<DataFilter>>> AddDataFilter(ProtoMemberFunction<ProtoReference<ProjStub>, DataFilter> input);
    Task<List<ProtoReference<DataFilter>>> GetDataFilterList(ProtoMemberFunction<ProtoReference<ProjStub>> proj);
    /// <summary>
    /// Deletion takes both the project reference and the reference of the filter to remove.
    /// </summary>
    Task DeleteDataFilter(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<DataFilter>> input);
    Task<ValidatableResult<ProtoReference<DataFilter>>> UpdateDataFilter(ProtoMemberFunction<ProtoReference<DataFilter>, DataFilter> input);
}
