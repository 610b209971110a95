/*
 * Keeps the DFN root group's child list and a flat entity list in step as realization templates
 * are added or removed. AddTemplate wraps a trackable item in a new entity, inserts it at the
 * given position among the group's children and appends it to the flat list. RemoveTemplate finds
 * the entity by its trackable item, takes it out of both lists and disposes it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DipsAPI;
using DipsAPI.DipsModel;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

public class DFNRealizationTemplateManager
{
    private readonly Project _project;
    private readonly ObservableCollection<IVisibilityObject> _flatEntityListWritable;
    private readonly DFNRootGroupEntity _dfnRootGroupEntity;
    private readonly Func<ITrackableSetItem<DFNRealizationTemplate>, SettableState<DFNRealizationTemplateEntityVisibility>> _getVisibilityState;

    public DFNRealizationTemplateManager(
        Project project,
        ObservableCollection<IVisibilityObject> flatEntityListWritable,
        DFNRootGroupEntity dfnRootGroupEntity,
        Func<ITrackableSetItem<DFNRealizationTemplate>, SettableState<DFNRealizationTemplateEntityVisibility>> getVisibilityState)
    {
        _project = project;
        _flatEntityListWritable = flatEntityListWritable;
        _dfnRootGroupEntity = dfnRootGroupEntity;
        _getVisibilityState = getVisibilityState;
    }

    public void AddTemplate(ITrackableSetItem<DFNRealizationTemplate> item, int index)
    {
        // The new entity counts its parent as visible only when the root group is visible and the
        // group's own parent is visible, so a template added under a hidden group starts hidden.
        var dfnEntity = new DFNRealizationTemplateEntity(_project, item, _getVisibilityState(item))
        {
            IsParentVisible = _dfnRootGroupEntity.IsVisible && _dfnRootGroupEntity.IsParentVisible
        };

        _dfnRootGroupEntity.ChildEntities.Insert(index, dfnEntity);
        // The flat list gets an append rather than an insert at index, so its order need not match
        // the tree order.
        _flatEntityListWritable.Add(dfnEntity);
    }

    public void RemoveTemplate(ITrackableSetItem<DFNRealizationTemplate> item, int ind)
    {
        // Matching uses Equals on the trackable item; an item with no entity returns with nothing
        // changed.
        if (_dfnRootGroupEntity.ChildEntities.FirstOrDefault(x => Equals(x.TrackableSetItem, item)) is not { } dfnEntity)
        {
            return;
        }

        _dfnRootGroupEntity.ChildEntities.Remove(dfnEntity);
        _flatEntityListWritable.Remove(dfnEntity);
        // The entity is disposed only after it has left both lists.
        dfnEntity.Dispose();
    }
}
