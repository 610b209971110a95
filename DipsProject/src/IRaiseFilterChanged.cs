using System;
using AppAPI;
using DipsAPI;

namespace DipsProject;

/// <summary>
/// Data whose applied filter can be read and chosen; listeners hear of each change.
/// </summary>
public interface IRaiseFilterChanged
{
    ProtoReference<DataFilter>? AppliedFilter { get; set; }

    event Action<ProtoReference<DataFilter>?>? AppliedFilterChanged;
}
