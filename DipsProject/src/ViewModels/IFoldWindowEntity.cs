using System;
using DipsAPI;

namespace DipsProject.ViewModels;

/// <summary>
/// The window of a fold, grouped with the fold's best fit plane.
/// </summary>
public interface IFoldWindowEntity : IGroupableVisibilityObject, IEntityInstance<FoldEntityInfo>, IGroupedVisibilityObject, IDisposable
{
}
