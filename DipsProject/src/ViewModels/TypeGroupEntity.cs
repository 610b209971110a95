/*
 * Groups child visibility objects of one type under a visibility flag held in a SettableState.
 * Each child receives IsParentVisible = IsVisible && IsParentVisible. That value is pushed down
 * when the group's own flag changes, when its parent visibility changes and when children are
 * added. A group can itself be a child, so the value cascades through nested groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels;

/// <summary>
///     Base class. Defines a grouping of a type of visibility object.
/// </summary>
public class TypeGroupEntity<T> : ObservableObject, IGroupableVisibilityObject where T : class, IGroupableVisibilityObject
{
    private readonly SettableState<bool> isVisible;
    private bool isParentVisible = true;

    public TypeGroupEntity(string GroupName, SettableState<bool> isVisible)
    {
        Name = GroupName;
        this.isVisible = isVisible;

        // At this point ChildEntities is still empty, so the call sets no children; later children
        // are covered by the CollectionChanged handler.
        UpdateChildrenParentVisibility();

        this.isVisible.ValueChanged += OnIsVisibleChanged;
        ChildEntities.CollectionChanged += ChildEntities_CollectionChanged;
    }

    public ObservableCollection<T> ChildEntities { get; } = new();
    /// <summary>
    /// GUID is Guid.Empty for every group.
    /// </summary>
    public Guid GUID { get; } = Guid.Empty;

    private void OnIsVisibleChanged(bool value)
    {
        UpdateChildrenParentVisibility();
        OnPropertyChanged(nameof(IsVisible));
    }

    public virtual void Dispose()
    {
        isVisible.ValueChanged -= OnIsVisibleChanged;
        ChildEntities.CollectionChanged -= ChildEntities_CollectionChanged;
    }

    #region Visibility

    public bool IsVisible
    {
        get => isVisible.Value;
        // Setting visibility goes through the SettableState. The children are then updated by
        // OnIsVisibleChanged when its ValueChanged event fires.
        set => isVisible.SetState(value).Do();
    }

    public bool IsParentVisible
    {
        get => isParentVisible;
        set
        {
            // The equality check skips propagation and notification when the value does not
            // change.
            if (isParentVisible != value)
            {
                isParentVisible = value;
                UpdateChildrenParentVisibility();
                OnPropertyChanged(nameof(IsParentVisible));
            }
        }
    }

    #endregion

    public string Name { get; set; }

    public IEnumerable<T> Children => ChildEntities;

    #region Provide notifications/postinitialization

    private void ChildEntities_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        bool childParentVisibility = IsVisible && IsParentVisible;

        // Only added items are updated. A removed child keeps the parent visibility it last
        // received.
        if (e.NewItems != null)
            foreach (T item in e.NewItems)
                item.IsParentVisible = childParentVisibility;
    }

    private void UpdateChildrenParentVisibility()
    {
        // If the group is visible but its parent is hidden, this is true && false = false, so
        // every child is told its parent is hidden.
        bool childParentVisibility = IsVisible && IsParentVisible;

        foreach (T child in ChildEntities) child.IsParentVisible = childParentVisibility;
    }

    #endregion
}
