using System;
using AppAPI;
using DipsAPI;

namespace DipsProject;

/// <summary>
/// Data whose applied filter can change; listeners hear of each change.
/// </summary>
public interface IRaiseFilterChanged
{
    ProtoReference<DataFilter>? AppliedFilter { get; }

    event Action<ProtoReference<DataFilter>?>? AppliedFilterChanged;
}
