using System;
using DipsAPI;

namespace DipsProject.ViewModels;

/// <summary>
/// The window of a set, whatever its shape, grouped with the set's mean plane.
/// </summary>
public interface ISetWindowEntity : IGroupableVisibilityObject, IEntityInstance<SetEntityInfo>, IGroupedVisibilityObject, IDisposable
{
}
