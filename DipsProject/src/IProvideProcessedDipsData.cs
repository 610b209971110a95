using System.Collections;
using System.Dynamic;
using AppAPI;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsProject.ViewModels;

namespace DipsProject;

/// <summary>
/// The processed poles of the project (the rows of the processed data grid), with or without the
/// applied filter, and notice when they are rebuilt.
/// </summary>
public interface IProvideProcessedDipsData : IProvideColumnData
{
    ProtoReference<DataFilter>? AppliedFilter { get; }

    IList GetData();

    IEnumerable<IPlanarInfo> GetUnfilteredProcessedPoles();

    IEnumerable<IPlanarInfo> GetFilteredProcessedPoles();

    IEnumerable<IPlanarInfo> GetFilteredProcessedPoles(string filterString);

    IEnumerable<PoleWithExtraData>? GetAllPoles();

    Func<ExpandoObject, bool> GetEvaluator(string filterString);

    Action<IProvideProcessedDipsData> ProcessedDataUpdated { get; set; }
}
