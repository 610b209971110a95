using System.Collections;
using System.Dynamic;
using AppAPI;
using DipsAPI;
using DipsComputeFlow.Data;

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

/// <summary>
/// A row of processed data that stands for one pole.
/// </summary>
public interface IPlanarInfo
{
    PoleWithExtraData PlanarInfo { get; }
}
