/*
 * Declares a [Service] contract for adding, listing, deleting and updating traverses, each stored
 * as an OrientationDataSet. Add and list are keyed by a project reference, while update is keyed
 * by the dataset reference alone.
 */
namespace DipsAPI
{
    using AppAPI;

    using System.Threading.Tasks;
    using System.Collections.Generic;
    using ProtoBuf.Grpc.Configuration;
    using Vector3 = DipsAPI.CoreTypes.Vector3;

    [ServiceAttribute]
    public interface ITraverseServices
    {
        #region Traverse servicess
        Task<ValidatableResult<ProtoReference<OrientationDataSet>>> AddTraverse(ProtoMemberFunction<ProtoReference<ProjStub>, OrientationDataSet> input);
        Task<List<ProtoReference<OrientationDataSet>>> GetTraverseList(ProtoMemberFunction<ProtoReference<ProjStub>> proj);
        /// <summary>
        /// Delete needs both the project reference and the dataset reference.
        /// </summary>
        Task DeleteTraverse(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<OrientationDataSet>> input);
        Task<ValidatableResult<ProtoReference<OrientationDataSet>>> UpdateTraverse(ProtoMemberFunction<ProtoReference<OrientationDataSet>, OrientationDataSet> input);
        #endregion Traverse services
    }
}
