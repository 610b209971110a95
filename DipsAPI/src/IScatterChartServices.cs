/*
 * Declares the gRPC contract for scatter chart views: listing and creating them for a project
 * stub, closing them, managing their active data filter and weighting, and reading or replacing
 * their ScatterPlotSettings.
 */
using AppAPI;
using LDViewport;
using ProtoBuf;
using ProtoBuf.Grpc;
using ProtoBuf.Grpc.Configuration;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DipsAPI
{
	[Service]
    public interface IScatterChartServices
    {
        Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<ScatterChartView>> input);
        Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<ScatterChartView>, ProtoReference<DataFilter>> input);
        Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<ScatterChartView>> input);

        Task<List<ProtoReference<ScatterChartView>>> GetScatterChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input);
        /// <summary>
        /// Creation takes ScatterPlotSettings up front and wraps the new reference in a
        /// ValidatableResult, unlike the rosette create call.
        /// </summary>
        Task<ValidatableResult<ProtoReference<ScatterChartView>>> CreateScatterChartView(ProtoMemberFunction<ProtoReference<ProjStub>, ScatterPlotSettings> input);

        Task CloseScatterChartView(ProtoMemberFunction<ProtoReference<ScatterChartView>> input);

        Task SetIsWeighted(ProtoMemberFunction<ProtoReference<ScatterChartView>, bool> input);

		/// <summary>
		/// Update and get work on the same settings type; update reports through a
		/// ValidatableResult.
		/// </summary>
		Task<ValidatableResult> UpdateScatterPlotSettings(ProtoMemberFunction<ProtoReference<ScatterChartView>, ScatterPlotSettings> input);
		Task<ScatterPlotSettings> GetScatterPlotSettings(ProtoMemberFunction<ProtoReference<ScatterChartView>> input);

	}
}
