/*
 * View model for one set inside a DFN realization template, addressed by its index into the parent
 * template's Sets list. Name and Color read the template's set data, while Transparency and
 * IsVisible read the parent's raw visibility record. Every setter and the delete action go through
 * the parent. The parent calls the internal Raise and Notify methods to refresh bindings after it
 * changes data. An index outside the relevant list gives a default value instead of throwing.
 */
using System;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.EntityViewModels;

public sealed partial class DFNSetRealizationTemplateEntity : ObservableObject, IGroupableVisibilityObject, IVisibilityObject, IDeletableVisibilityObject, IDisposable
{
    private readonly DFNRealizationTemplateEntity _parent;
    private readonly int _setIndex;

    public DFNSetRealizationTemplateEntity(DFNRealizationTemplateEntity parent, int setIndex)
    {
        _parent = parent;
        _setIndex = setIndex;
    }

    public int SetIndex => _setIndex;

    public DFNRealizationTemplateEntity ParentDfn => _parent;

    public void Dispose()
    {
    }

    internal void RaiseIsVisibleChanged() => OnPropertyChanged(nameof(IsVisible));
    internal void RaiseTransparencyChanged() => OnPropertyChanged(nameof(Transparency));

    internal void NotifySetTemplateBindingsChanged()
    {
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(Color));
    }

    public string Name
    {
        get
        {
            // An out-of-range index gives an empty name, and a null set name also becomes empty.
            if (_setIndex < 0 || _setIndex >= _parent.TrackableSetItem.Value.Sets.Count)
                return "";
            return _parent.TrackableSetItem.Value.Sets[_setIndex].Name ?? "";
        }
    }

    public Color Color
    {
        get
        {
            if (_setIndex < 0 || _setIndex >= _parent.TrackableSetItem.Value.Sets.Count)
                return Color.Gray;
            return _parent.TrackableSetItem.Value.Sets[_setIndex].Color;
        }
        // The parent applies the colour, and this property raises no change notification itself.
        set => _parent.TryApplySetColor(_setIndex, value);
    }

    public int Transparency
    {
        get
        {
            var renderGeometric = _parent.GetTemplateVisibilityRaw();
            if (_setIndex < 0 || _setIndex >= renderGeometric.DFNSetRealizationTemplateEntityVisibilities.Count)
                return 0;
            var pct = renderGeometric.DFNSetRealizationTemplateEntityVisibilities[_setIndex].TransparencyPercent;
            // The value is clamped to 0–100, so a stored 120 reads as 100 and -5 reads as 0.
            return pct < 0 ? 0 : (pct > 100 ? 100 : pct);
        }
        set => _parent.ReplaceSetTransparencyAt(_setIndex, value);
    }

    public bool IsVisible
    {
        get
        {
            var renderGeometric = _parent.GetTemplateVisibilityRaw();
            if (_setIndex < 0 || _setIndex >= renderGeometric.DFNSetRealizationTemplateEntityVisibilities.Count)
                return true;
            return renderGeometric.DFNSetRealizationTemplateEntityVisibilities[_setIndex].IsVisible;
        }
        set => _parent.ReplaceSetVisibilityAt(_setIndex, value);
    }

    [ObservableProperty] private bool isParentVisible = true;

    public IRelayCommand DeleteCommand => DeleteForVisibilityTreeCommand;

    public IStateChangingActionContext GetDeleteAction()
        => _parent.TryBuildRemoveSetAction(_setIndex) ?? NoOpStateChangingActionContext.Instance;

    /// <summary>
    /// CanDeleteSet depends on the current set count, so this re-checks it after sets change.
    /// </summary>
    internal void NotifyDeleteCommandCanExecuteChanged() => DeleteForVisibilityTreeCommand.NotifyCanExecuteChanged();

    private bool CanDeleteSet()
    {
        var sets = _parent.TrackableSetItem.Value.Sets;
        // At least two sets must exist, so the last remaining set can never be deleted; with one
        // set, Count is 1 and the result is false.
        return _setIndex >= 0 && _setIndex < sets.Count && sets.Count > 1;
    }

    [RelayCommand(CanExecute = nameof(CanDeleteSet))]
    private void DeleteForVisibilityTree()
    {
        _parent.TryBuildRemoveSetAction(_setIndex)?.Do();
    }
}
