using System.Collections.Generic;
using AppAPI;
using DipsAPI;

namespace DipsProject.AutomaticClusterAnalysis;

/// <summary>
/// Remembers the last configured cluster settings, selected extra columns and filter, so they don't
/// reset every time the dialog is reopened within the same session.
/// </summary>
public class AutomaticClusterDialogState
{
    /// <summary>
    /// Null until the dialog has been confirmed once; the inputs page then falls back to its
    /// defaults.
    /// </summary>
    public AutomaticClusterAnalysisSettings? ClusterSettings { get; set; }
    /// <summary>
    /// Holds formats rather than column objects, so the selection can be matched again by value
    /// when columns are rebuilt.
    /// </summary>
    public HashSet<FullDataFormat> SelectedExtraColumnHeaders { get; set; } = [];
    public ProtoReference<DataFilter>? SelectedFilter { get; set; }
}
