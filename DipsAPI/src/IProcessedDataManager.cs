using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using DipsAPI.DipsModel;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    /// <summary>
    /// DataManagerService manages retrieving different types of data from the assay data column of a project.
    /// This service allows plugins to define a column header and a data type which will retrieve the data
    /// necessary to build dynamic data windows. This service will return lists of processed data objects that are
    /// ready to display for each entity.<p/>
    /// NOTE:<p/>
    /// This API service assumes that after the project has been opened, that there will be no adding, removing, or editing
    /// of the survey/assay data associated with the project. With this in mind <see cref="ProjStub"/> caches
    /// all data accessed via this interface on their first request until a new ProjStub is created.
    /// </summary>
    [Service]
    public interface IProcessedDataManager
    {
        /// <summary>
        /// Given a project and a DataDescriptor with a <see cref="DataType"/> of Numeric this method
        /// will return a List of numeric data analyzing a column with the column header stored in the
        /// DataDescriptor.<p/>
        /// </summary>
        /// <param name="input">A project and a DataDescriptor with a column header
        /// that stores numeric data.</param>
        Task<List<double>> NumericRequest(ProtoMemberFunction<ProtoReference<ProjStub>, DataDescriptor> input);
        
        /// <summary>
        /// Given a project and a DataDescriptor with a <see cref="DataType"/> of Text this method
        /// will return a List of text data analyzing a column with the column header stored in the
        /// DataDescriptor.<p/>
        /// </summary>
        /// <param name="input">A project and a DataDescriptor with a column header
        /// that stores text data.</param>
        Task<List<string>> TextRequest(ProtoMemberFunction<ProtoReference<ProjStub>, DataDescriptor> input);
        
        /// <summary>
        /// Given a project this method will return a List of Planar Data.<p/>
        /// </summary>
        /// <param name="input">A project to get Planar Data from.</param>
        Task<List<ProcessedData>> PlanarRequest(ProtoMemberFunction<ProtoReference<ProjStub>> input);
    }
}
