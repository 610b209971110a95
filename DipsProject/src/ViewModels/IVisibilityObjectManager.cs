using System.Collections.Generic;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

/// <summary>
/// Keeps the visibility objects that belong together, such as a set window and its mean set plane.
/// </summary>
public interface IVisibilityObjectManager
{
    void Add(IVisibilityObject obj);

    void Remove(IVisibilityObject obj);

    IEnumerable<IVisibilityObject> GetAllGroupedObjects();

    IEnumerable<IVisibilityObject> GetAllGroupedObjects(IVisibilityObject obj, bool includeSelf = false);
}
