/*
 * A code-first gRPC contract for cumulative chart views. Each call wraps its arguments in a
 * ProtoMemberFunction whose first value references the project or view it acts on, with any second
 * value carrying data. A view reference returned by CreateCumulativeChartView or
 * GetCumulativeChartViewList is the handle passed to the filter, weighting, settings and close
 * calls.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using AppAPI;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI;

[Service]
public interface ICumulativeChartServices
{
    Task<ProtoReference<DataFilter>> GetActiveDataFilter(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input);
    Task SetActiveDataFilter(ProtoMemberFunction<ProtoReference<CumulativeChartView>, ProtoReference<DataFilter>> input);
    /// <summary>
    /// Clearing takes only the view reference, while SetActiveDataFilter takes a DataFilter
    /// reference.
    /// </summary>
    Task ClearActiveDataFilter(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input);
    Task<List<ProtoReference<CumulativeChartView>>> GetCumulativeChartViewList(ProtoMemberFunction<ProtoReference<ProjStub>> input);
    /// <summary>
    /// Creation returns a ValidatableResult, so validation errors in the settings arrive in its
    /// Errors list next to the view reference.
    /// </summary>
    Task<ValidatableResult<ProtoReference<CumulativeChartView>>> CreateCumulativeChartView(ProtoMemberFunction<ProtoReference<ProjStub>, CumulativePlotSettings> input);
    Task CloseCumulativeChartView(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input);
    Task SetIsWeighted(ProtoMemberFunction<ProtoReference<CumulativeChartView>, bool> input);
    Task<ValidatableResult> UpdateCumulativePlotSettings(ProtoMemberFunction<ProtoReference<CumulativeChartView>, CumulativePlotSettings> input);
    Task<CumulativePlotSettings> GetCumulativePlotSettings(ProtoMemberFunction<ProtoReference<CumulativeChartView>> input);
}
