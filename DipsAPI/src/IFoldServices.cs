using System.Collections.Generic;
using AppAPI;
using ProtoBuf.Grpc.Configuration;
using System.Threading.Tasks;

namespace DipsAPI
{
    /// <summary>
    /// The FoldServices service is intended to manage any fold-related information. This primarily 
    /// helps manage the lifetimes of entities associated with folds.
    /// </summary>
    [Service]
    public interface IFoldServices
    {
        /// <summary>
        /// Returns a list of fold references
        /// </summary>
        /// <param name="proj">Reference to the containing project.</param>
        Task<List<ProtoReference<FoldEntityInfo>>> GetFoldList(ProtoMemberFunction<ProtoReference<ProjStub>> proj);
        
        /// <summary>
        /// Adds a fold window for the given project to the project.
        /// </summary>
        /// <param name="input">Reference to the project stub and the fold entity info</param>
        Task<ValidatableResult<ProtoReference<FoldEntityInfo>>> AddFoldWindow(
            ProtoMemberFunction<ProtoReference<ProjStub>, FoldWindowEntityInfo> input);
        
        /// <summary>
        /// Deletes the fold entity from the project.
        /// </summary>
        /// <param name="input">The fold entity you want to delete</param>
        Task DeleteFold(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<FoldEntityInfo>> input);
        
        /// <summary>
        /// Updates the fold entity with the fold window info.
        /// </summary>
        /// <param name="input">The fold entity and the updated fold window entity info</param>
        Task<ValidatableResult<ProtoReference<FoldEntityInfo>>> UpdateFoldWindow(
            ProtoMemberFunction<ProtoReference<FoldEntityInfo>, FoldWindowEntityInfo> input);
    }
}
