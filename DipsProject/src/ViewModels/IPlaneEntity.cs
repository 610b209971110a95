using System;
using DipsAPI;

namespace DipsProject.ViewModels;

/// <summary>
/// A user plane shown in a view's user plane group.
/// </summary>
public interface IPlaneEntity : IGroupableVisibilityObject, IEntityInstance<PlaneEntityInfo>, IDisposable
{
}
