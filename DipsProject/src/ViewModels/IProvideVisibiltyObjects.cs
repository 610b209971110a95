using System.Collections.Generic;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

/// <summary>
/// A view's content that fills the visibility tree with its top-level objects.
/// </summary>
public interface IProvideVisibiltyObjects
{
    IList<IVisibilityObject> GetVisibilityObjects();
}
