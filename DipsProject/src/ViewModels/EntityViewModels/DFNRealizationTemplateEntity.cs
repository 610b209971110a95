/*
 * Presents one tracked DFN realization template and its per-template visibility state as a
 * visibility-tree row, with one child entity per set in the template. The constructor subscribes
 * to both ValueChanged events, repairs the set-visibility list so it holds one row per template
 * set referencing that set, builds the children and pushes the combined visibility down to them.
 * Edits go through SetState(...).Do() on fresh objects, except ApplyIsVisibleWithoutRecordingUndo
 * and list repair, which mutate in place and only notify. The change handlers then raise
 * notifications only for values that differ from the last snapshot, refresh or rebuild children,
 * and re-evaluate command availability. Dispose must be called to unsubscribe and dispose the
 * children.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using AppAPI;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using DipsProject.ViewModels.BaecherDFNWizard;
using LORRAVIA.CommonCode;
using DipsAPI.DipsModel;

namespace DipsProject.ViewModels.EntityViewModels
{
    public partial class DFNRealizationTemplateEntity : ObservableObject, IGroupableVisibilityObject, IVisibilityObject,
        IVisibilityTreeDirtyHint, IDeletableVisibilityObject, IExportableVisibilityObject, IDisposable
    {
        /// <summary>
        /// Used only to rebuild realized geometry and to open the export dialog.
        /// </summary>
        private readonly Project _project;
        /// <summary>
        /// Stored as the concrete helper so the class can call NotifyValueChanged after in-place
        /// mutation; see the cast in the constructor.
        /// </summary>
        private readonly StateTrackedModelHelper<DFNRealizationTemplateEntityVisibility> _visibility;
        /// <summary>
        /// Null until the first visibility change, so that first change always raises IsVisible.
        /// </summary>
        private bool? _lastNotifiedRootIsVisible;
        /// <summary>
        /// Per-set (visible, transparency) pairs last reported to children; null makes the next
        /// visibility change notify every child, and RebuildSetChildEntities resets it.
        /// </summary>
        private List<(bool IsVisible, int Transparency)>? _lastNotifiedSetVisProps;
        /// <summary>
        /// Lets SyncStatusChanged fire only on transitions and carry the previous status as its
        /// first argument.
        /// </summary>
        private DFNSyncStatus _lastEmittedSyncStatus;
        /// <summary>
        /// Shared by all instances and used only to draw seeds for RandomizationMain.
        /// </summary>
        private static readonly Random _seedRandom = new();

        /// <summary>
        /// Arguments are (previous status, new status).
        /// </summary>
        public event Action<DFNSyncStatus, DFNSyncStatus>? SyncStatusChanged;

        /// <summary>
        /// Child i always gets SetIndex i when built; RefreshSetChildEntitiesAfterTemplateChange
        /// relies on this to decide whether to rebuild.
        /// </summary>
        public ObservableCollection<DFNSetRealizationTemplateEntity> ChildEntities { get; } = new();

        /// <summary>
        /// Combined with IsVisible and passed to children by PropagateParentVisibleToSetChildren
        /// through the generated change hook.
        /// </summary>
        [ObservableProperty]
        private bool isParentVisible = true;

        /// <summary>
        /// The order matters: alignment runs before children are built so each child index has a
        /// matching visibility row, and propagation runs last because it needs the children.
        /// </summary>
        public DFNRealizationTemplateEntity(
            Project project,
            ITrackableSetItem<DFNRealizationTemplate> trackableSetItem,
            SettableState<DFNRealizationTemplateEntityVisibility> visibility)
        {
            _project = project;
            TrackableSetItem = trackableSetItem;
            // The cast throws InvalidCastException if the supplied state is not a
            // StateTrackedModelHelper.
            _visibility = (StateTrackedModelHelper<DFNRealizationTemplateEntityVisibility>)visibility;
            // Seeded from the current template so the first template change does not report a
            // transition that never happened.
            _lastEmittedSyncStatus = trackableSetItem.GetValueRaw().SyncStaus;

            _visibility.ValueChanged += OnVisibilityChanged;
            TrackableSetItem.ValueChanged += OnTemplateChanged;

            EnsureSetVisibilitiesAlignedWithTemplate();
            RebuildSetChildEntities();
            PropagateParentVisibleToSetChildren();
        }

        public ITrackableSetItem<DFNRealizationTemplate> TrackableSetItem { get; }


        public IEnumerable<DFNSetRealizationTemplateEntity> Children => ChildEntities;

        /// <summary>
        /// Unsubscribing stops the tracked items from keeping this entity referenced and calling
        /// into it after disposal.
        /// </summary>
        public void Dispose()
        {
            _visibility.ValueChanged -= OnVisibilityChanged;
            TrackableSetItem.ValueChanged -= OnTemplateChanged;
            foreach (DFNSetRealizationTemplateEntity child in ChildEntities.ToList())
                child.Dispose();
            ChildEntities.Clear();
        }

        public DFNRealizationTemplateEntityVisibility GetTemplateVisibilityRaw() => _visibility.GetValueRaw();

        /// <summary>
        /// An out-of-range index or an unchanged value returns early, so no state change is
        /// recorded. A new list is built so the current state object is not mutated; the replaced
        /// row keeps its set reference and transparency.
        /// </summary>
        internal void ReplaceSetVisibilityAt(int setIndex, bool isVisible)
        {
            DFNRealizationTemplateEntityVisibility current = _visibility.GetValueRaw();
            if (setIndex < 0 || setIndex >= current.DFNSetRealizationTemplateEntityVisibilities.Count)
                return;

            DFNSetRealizationTemplateEntityVisibility oldRow = current.DFNSetRealizationTemplateEntityVisibilities[setIndex];
            if (oldRow.IsVisible == isVisible)
                return;

            List<DFNSetRealizationTemplateEntityVisibility> nextList = CopySetVisList(current.DFNSetRealizationTemplateEntityVisibilities);
            nextList[setIndex] = new DFNSetRealizationTemplateEntityVisibility
            {
                IsVisible = isVisible,
                DFNSetRealizationTemplateReference = oldRow.DFNSetRealizationTemplateReference,
                TransparencyPercent = oldRow.TransparencyPercent
            };

            _visibility.SetState(WithSetList(current, nextList)).Do();
        }

        internal void ReplaceSetTransparencyAt(int setIndex, int transparencyPercent)
        {
            DFNRealizationTemplateEntityVisibility current = _visibility.GetValueRaw();
            if (setIndex < 0 || setIndex >= current.DFNSetRealizationTemplateEntityVisibilities.Count)
                return;

            DFNSetRealizationTemplateEntityVisibility oldRow = current.DFNSetRealizationTemplateEntityVisibilities[setIndex];
            // Clamped to 0..100 before comparing, so -5 becomes 0 and 130 becomes 100, and asking
            // for 150 on a row already at 100 records nothing.
            int clamped = transparencyPercent < 0 ? 0 : transparencyPercent > 100 ? 100 : transparencyPercent;
            if (oldRow.TransparencyPercent == clamped)
                return;

            List<DFNSetRealizationTemplateEntityVisibility> nextList = CopySetVisList(current.DFNSetRealizationTemplateEntityVisibilities);
            nextList[setIndex] = new DFNSetRealizationTemplateEntityVisibility
            {
                IsVisible = oldRow.IsVisible,
                DFNSetRealizationTemplateReference = oldRow.DFNSetRealizationTemplateReference,
                TransparencyPercent = clamped
            };

            _visibility.SetState(WithSetList(current, nextList)).Do();
        }

        /// <summary>
        /// Returns false only for an out-of-range index; a colour equal in all four ARGB channels
        /// returns true without recording a change.
        /// </summary>
        internal bool TryApplySetColor(int setIndex, Color color)
        {
            DFNRealizationTemplate currentTemplate = TrackableSetItem.GetValueRaw();
            if (setIndex < 0 || setIndex >= currentTemplate.Sets.Count)
                return false;

            Color cur = currentTemplate.Sets[setIndex].Color;
            // Channels are compared individually because Color equality also compares the colour's
            // name, so a named colour and the same ARGB built from numbers would look different.
            if (cur.A == color.A && cur.R == color.R && cur.G == color.G && cur.B == color.B)
                return true;

            // The tracked value is replaced with a changed clone instead of being edited in place.
            DFNRealizationTemplate next = DFNRealizationTemplateOps.DeepClonePreservingBigData(currentTemplate);
            next.Sets[setIndex].Color = color;
            // Unnamed sets fall back to a one-based label, so index 2 appears as "Set 3" in the
            // action name.
            string setName = next.Sets[setIndex].Name ?? $"Set {setIndex + 1}";
            TrackableSetItem.SetState(next).Rename($"Change color for DFN set \"{setName}\"").Do();
            return true;
        }

        /// <summary>
        /// The argument is ignored and the raw state is read again.
        /// </summary>
        private void OnVisibilityChanged(DFNRealizationTemplateEntityVisibility _)
        {
            DFNRealizationTemplateEntityVisibility current = _visibility.GetValueRaw();
            List<DFNSetRealizationTemplateEntityVisibility> setVisList = current.DFNSetRealizationTemplateEntityVisibilities;

            if (!_lastNotifiedRootIsVisible.HasValue || _lastNotifiedRootIsVisible.Value != current.IsVisible)
            {
                _lastNotifiedRootIsVisible = current.IsVisible;
                OnPropertyChanged(nameof(IsVisible));
            }

            PropagateParentVisibleToSetChildren();

            // The loop is bounded by both the child count and the row count; children with no
            // matching row are not notified.
            for (int i = 0; i < ChildEntities.Count; i++)
            {
                if (i >= setVisList.Count)
                    break;
                DFNSetRealizationTemplateEntityVisibility cur = setVisList[i];
                // A child is notified when there is no snapshot, when the snapshot is shorter than
                // its index, or when its stored value differs.
                bool changedVis = _lastNotifiedSetVisProps == null || i >= _lastNotifiedSetVisProps.Count
                    || _lastNotifiedSetVisProps[i].IsVisible != cur.IsVisible;
                bool changedT = _lastNotifiedSetVisProps == null || i >= _lastNotifiedSetVisProps.Count
                    || _lastNotifiedSetVisProps[i].Transparency != cur.TransparencyPercent;
                if (changedVis)
                    ChildEntities[i].RaiseIsVisibleChanged();
                if (changedT)
                    ChildEntities[i].RaiseTransparencyChanged();
            }

            // The snapshot is taken from the full row list, including rows without a child, so
            // later comparisons start from this state.
            _lastNotifiedSetVisProps = new List<(bool, int)>(setVisList.Count);
            foreach (DFNSetRealizationTemplateEntityVisibility cvis in setVisList)
                _lastNotifiedSetVisProps.Add((cvis.IsVisible, cvis.TransparencyPercent));
        }

        /// <summary>
        /// Runs on every template replacement: it reports sync-status transitions, refreshes
        /// dependent root properties, repairs the visibility rows, then refreshes or rebuilds
        /// children and re-evaluates commands.
        /// </summary>
        private void OnTemplateChanged(DFNRealizationTemplate newVal)
        {
            DFNSyncStatus status = newVal.SyncStaus;
            if (_lastEmittedSyncStatus != status)
            {
                SyncStatusChanged?.Invoke(_lastEmittedSyncStatus, status);
                _lastEmittedSyncStatus = status;
            }

            // Refresh root-level dependent properties (covers Name, IsDirty, P32ValueDisplay).
            OnPropertyChanged(nameof(Name));
            OnPropertyChanged(nameof(IsDirty));
            OnPropertyChanged(nameof(P32ValueDisplay));

            // Alignment runs before the child refresh so NeedsSetListRepair inside the refresh
            // sees the repaired list.
            EnsureSetVisibilitiesAlignedWithTemplate();
            RefreshSetChildEntitiesAfterTemplateChange();
            // Set deletion depends on the set count (see TryBuildRemoveSetAction), so each child's
            // delete command is re-evaluated.
            foreach (DFNSetRealizationTemplateEntity child in ChildEntities)
                child.NotifyDeleteCommandCanExecuteChanged();

            PropagateParentVisibleToSetChildren();
            NotifyDfnCommandStatesChanged();

            // Tells any recipient registered for this message that DFN ribbon commands should be
            // re-evaluated.
            WeakReferenceMessenger.Default.Send<InvalidateDfnRibbonCommandsMessage>();
        }

        /// <summary>
        /// When the cached child entities still match the template's sets,
        /// refresh bindings on each child instead of rebuilding the whole collection.
        /// </summary>
        private void RefreshSetChildEntitiesAfterTemplateChange()
        {
            // Example: with three children and a template now holding two sets, the counts differ
            // and the collection is rebuilt.
            List<DFNSetRealizationTemplate> sets = TrackableSetItem.GetValueRaw().Sets;
            // With no sets, any remaining children are cleared through a rebuild.
            if (sets.Count == 0)
            {
                if (ChildEntities.Count > 0)
                    RebuildSetChildEntities();
                return;
            }

            if (ChildEntities.Count == sets.Count && SetChildEntitiesIndicesMatch()
                && !NeedsSetListRepair(_visibility.GetValueRaw(), sets))
            {
                foreach (DFNSetRealizationTemplateEntity child in ChildEntities)
                    child.NotifySetTemplateBindingsChanged();
                return;
            }

            RebuildSetChildEntities();
        }

        /// <summary>
        /// True only when every child's SetIndex equals its position.
        /// </summary>
        private bool SetChildEntitiesIndicesMatch()
        {
            for (int i = 0; i < ChildEntities.Count; i++)
            {
                if (ChildEntities[i].SetIndex != i)
                    return false;
            }
            return true;
        }

        #region Root-level row properties

        public string Name => TrackableSetItem.Value.Name ?? "";
        /// <summary>
        /// Any status other than Synced counts as dirty, and this disables the randomize and edit
        /// commands.
        /// </summary>
        public bool IsDirty => TrackableSetItem.GetValueRaw().SyncStaus != DFNSyncStatus.Synced;
        public string DfnType => "Baecher";
        /// <summary>
        /// Shows an em dash when there are no sets or the region volume is below 1e-30; otherwise
        /// P32 uses two decimals in the current culture, so 1.2345 shows as "1.23" or "1,23".
        /// </summary>
        public string P32ValueDisplay
        {
            get
            {
                DFNRealizationTemplate template = TrackableSetItem.GetValueRaw();
                if (template.Sets.Count == 0)
                    return "—";
                if (template.Region.Volume() < 1e-30)
                    return "—";
                return template.P32().ToString("F2", System.Globalization.CultureInfo.CurrentCulture);
            }
        }

        #endregion

        /// <summary>
        /// The setter ignores an unchanged value and otherwise records a cloned state through
        /// SetState.
        /// </summary>
        public bool IsVisible
        {
            get => _visibility.GetValueRaw().IsVisible;
            set
            {
                DFNRealizationTemplateEntityVisibility current = _visibility.GetValueRaw();
                if (current.IsVisible == value)
                    return;
                _visibility.SetState(CloneRaw(current, isVisible: value)).Do();
            }
        }

        /// <summary>
        /// Generated hook for IsParentVisible; it passes the new combined value to the children.
        /// </summary>
        partial void OnIsParentVisibleChanged(bool value)
        {
            PropagateParentVisibleToSetChildren();
        }

        /// <summary>
        /// Changes the current state object in place and only raises ValueChanged, so
        /// OnVisibilityChanged still runs but no SetState action is created.
        /// </summary>
        internal void ApplyIsVisibleWithoutRecordingUndo(bool isVisible)
        {
            DFNRealizationTemplateEntityVisibility current = _visibility.GetValueRaw();
            if (current.IsVisible == isVisible)
                return;
            current.IsVisible = isVisible;
            _visibility.NotifyValueChanged();
        }

        /// <summary>
        /// Repairs the raw state in place instead of through SetState, so the list object held by
        /// the state stays the same and only its contents are replaced.
        /// </summary>
        private void EnsureSetVisibilitiesAlignedWithTemplate()
        {
            DFNRealizationTemplateEntityVisibility raw = _visibility.GetValueRaw();
            List<DFNSetRealizationTemplate> sets = TrackableSetItem.GetValueRaw().Sets;
            if (!NeedsSetListRepair(raw, sets))
                return;

            DFNRealizationTemplateEntityVisibility aligned = AlignSetVisibilities(raw, sets);
            raw.IsVisible = aligned.IsVisible;
            raw.TransparencyPercent = aligned.TransparencyPercent;
            raw.DFNRealizationTemplateReference = aligned.DFNRealizationTemplateReference;
            List<DFNSetRealizationTemplateEntityVisibility> list = raw.DFNSetRealizationTemplateEntityVisibilities;
            list.Clear();
            list.AddRange(aligned.DFNSetRealizationTemplateEntityVisibilities);
            _visibility.NotifyValueChanged();
        }

        /// <summary>
        /// True when the row count differs from the set count, a row has no reference, or a row's
        /// reference resolves to a different object than the set at that index. Identity is
        /// compared, so reordering the same sets also triggers a repair.
        /// </summary>
        private static bool NeedsSetListRepair(DFNRealizationTemplateEntityVisibility raw, IList<DFNSetRealizationTemplate> sets)
        {
            if (raw.DFNSetRealizationTemplateEntityVisibilities.Count != sets.Count)
                return true;
            for (int i = 0; i < sets.Count; i++)
            {
                DFNSetRealizationTemplateEntityVisibility row = raw.DFNSetRealizationTemplateEntityVisibilities[i];
                if (row.DFNSetRealizationTemplateReference == null)
                    return true;
                if (!ReferenceEquals(row.DFNSetRealizationTemplateReference.Value(), sets[i]))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Builds exactly one row per set and drops extra rows. A row whose reference already
        /// resolves to the set is copied. A row at the same index with a different reference keeps
        /// its visibility and clamped transparency but gets a new reference. Example: two rows and
        /// three sets gives a third row that is visible with 0% transparency.
        /// </summary>
        private static DFNRealizationTemplateEntityVisibility AlignSetVisibilities(
            DFNRealizationTemplateEntityVisibility raw,
            IList<DFNSetRealizationTemplate> sets)
        {
            var list = new List<DFNSetRealizationTemplateEntityVisibility>();
            for (int i = 0; i < sets.Count; i++)
            {
                DFNSetRealizationTemplate set = sets[i];
                if (i < raw.DFNSetRealizationTemplateEntityVisibilities.Count
                    && raw.DFNSetRealizationTemplateEntityVisibilities[i].DFNSetRealizationTemplateReference != null
                    && ReferenceEquals(
                        raw.DFNSetRealizationTemplateEntityVisibilities[i].DFNSetRealizationTemplateReference!.Value(),
                        set))
                {
                    DFNSetRealizationTemplateEntityVisibility row = raw.DFNSetRealizationTemplateEntityVisibilities[i];
                    list.Add(new DFNSetRealizationTemplateEntityVisibility
                    {
                        IsVisible = row.IsVisible,
                        DFNSetRealizationTemplateReference = row.DFNSetRealizationTemplateReference,
                        TransparencyPercent = row.TransparencyPercent
                    });
                    continue;
                }

                bool visible = true;
                int transparency = 0;
                if (i < raw.DFNSetRealizationTemplateEntityVisibilities.Count)
                {
                    DFNSetRealizationTemplateEntityVisibility row = raw.DFNSetRealizationTemplateEntityVisibilities[i];
                    visible = row.IsVisible;
                    transparency = row.TransparencyPercent;
                    if (transparency < 0)
                        transparency = 0;
                    else if (transparency > 100)
                        transparency = 100;
                }

                list.Add(new DFNSetRealizationTemplateEntityVisibility
                {
                    IsVisible = visible,
                    DFNSetRealizationTemplateReference = ProtoReference<DFNSetRealizationTemplate>.Create(set),
                    TransparencyPercent = transparency,
                });
            }

            return new DFNRealizationTemplateEntityVisibility
            {
                IsVisible = raw.IsVisible,
                DFNRealizationTemplateReference = raw.DFNRealizationTemplateReference,
                DFNSetRealizationTemplateEntityVisibilities = list,
                TransparencyPercent = raw.TransparencyPercent,
            };
        }

        /// <summary>
        /// Produces a new root and new row objects for SetState; the rows still share their
        /// set-reference objects with the source.
        /// </summary>
        private static DFNRealizationTemplateEntityVisibility CloneRaw(
            DFNRealizationTemplateEntityVisibility raw,
            bool? isVisible = null)
        {
            return new DFNRealizationTemplateEntityVisibility
            {
                IsVisible = isVisible ?? raw.IsVisible,
                DFNRealizationTemplateReference = raw.DFNRealizationTemplateReference,
                DFNSetRealizationTemplateEntityVisibilities = CopySetVisList(raw.DFNSetRealizationTemplateEntityVisibilities),
                TransparencyPercent = raw.TransparencyPercent,
            };
        }

        /// <summary>
        /// The given list becomes part of the new state, so callers pass a fresh copy.
        /// </summary>
        private static DFNRealizationTemplateEntityVisibility WithSetList(
            DFNRealizationTemplateEntityVisibility raw,
            List<DFNSetRealizationTemplateEntityVisibility> setList)
        {
            return new DFNRealizationTemplateEntityVisibility
            {
                IsVisible = raw.IsVisible,
                DFNRealizationTemplateReference = raw.DFNRealizationTemplateReference,
                DFNSetRealizationTemplateEntityVisibilities = setList,
                TransparencyPercent = raw.TransparencyPercent,
            };
        }

        /// <summary>
        /// Copies each row shallowly; the reference object is shared, not cloned.
        /// </summary>
        private static List<DFNSetRealizationTemplateEntityVisibility> CopySetVisList(
            IList<DFNSetRealizationTemplateEntityVisibility> src)
        {
            var list = new List<DFNSetRealizationTemplateEntityVisibility>(src.Count);
            foreach (DFNSetRealizationTemplateEntityVisibility s in src)
            {
                list.Add(new DFNSetRealizationTemplateEntityVisibility
                {
                    IsVisible = s.IsVisible,
                    DFNSetRealizationTemplateReference = s.DFNSetRealizationTemplateReference,
                    TransparencyPercent = s.TransparencyPercent
                });
            }

            return list;
        }

        /// <summary>
        /// Clearing the snapshot makes the next visibility change notify every new child. Old
        /// children are disposed before the collection is cleared.
        /// </summary>
        private void RebuildSetChildEntities()
        {
            _lastNotifiedSetVisProps = null;
            foreach (DFNSetRealizationTemplateEntity oldChild in ChildEntities.ToList())
                oldChild.Dispose();
            ChildEntities.Clear();
            int setCount = TrackableSetItem.GetValueRaw().Sets.Count;
            for (int i = 0; i < setCount; i++)
            {
                ChildEntities.Add(new DFNSetRealizationTemplateEntity(this, i));
            }
            OnPropertyChanged(nameof(Children));
        }

        private void PropagateParentVisibleToSetChildren()
        {
            // A set row counts as parent-visible only when this row and its own parent are both
            // visible.
            bool pv = IsVisible && IsParentVisible;
            foreach (DFNSetRealizationTemplateEntity child in ChildEntities)
                child.IsParentVisible = pv;
        }

        /// <summary>
        /// Adjusts the template if it is dirty, then realizes it with a progress display; the
        /// return value is the realization result.
        /// </summary>
        internal static bool TryRebuildRealizedGeometry(Project project, DFNRealizationTemplate template)
        {
            DFNTemplateEx.AdjustTemplateIfDirty(project, template);
            return DFNBaecherWizardVM.RunRealizeWithProgress(
                template,
                "Regenerating DFN...",
                "Regenerating DFN");
        }

        /// <summary>
        /// Works on a clone with reset realization values, so a failed realization leaves the item
        /// untouched and returns null. The returned context has not been executed yet.
        /// </summary>
        internal static IStateChangingActionContext? TryBuildRegenerateDfnUndoContext(
            Project project,
            ITrackableSetItem<DFNRealizationTemplate> item)
        {
            DFNRealizationTemplate next = DFNRealizationTemplateOps.DeepClonePreservingBigData(item.GetValueRaw());
            DFNRealizationTemplateOps.ResetRealizationValues(next);

            if (!TryRebuildRealizedGeometry(project, next))
                return null;

            return item.SetState(next);
        }

        /// <summary>
        /// Returns false without changing anything when regeneration fails; otherwise applies the
        /// change.
        /// </summary>
        internal static bool TryRegenerateDfnTemplate(Project project, ITrackableSetItem<DFNRealizationTemplate> item)
        {
            IStateChangingActionContext? action = TryBuildRegenerateDfnUndoContext(project, item);
            if (action is null)
                return false;

            action.Do();
            return true;
        }

        /// <summary>Undoable removal of a set; <see langword="null"/> if not allowed.</summary>
        internal IStateChangingActionContext? TryBuildRemoveSetAction(int setIndex)
        {
            // The check on the set count refuses to remove the last remaining set.
            DFNRealizationTemplate current = TrackableSetItem.GetValueRaw();
            if (setIndex < 0 || setIndex >= current.Sets.Count || current.Sets.Count <= 1)
                return null;

            string setName = current.Sets[setIndex].Name ?? $"Set {setIndex + 1}";
            DFNRealizationTemplate next = DFNRealizationTemplateOps.DeepClonePreservingBigData(current);
            next.Sets.RemoveAt(setIndex);
            return TrackableSetItem.SetState(next).Rename($"Remove set \"{setName}\"");
        }

        /// <summary>
        /// Only applies the cloned template with the new seed if geometry rebuilds successfully;
        /// otherwise the current template stays as it is.
        /// </summary>
        private void _randomizeDFN(int seed)
        {
            DFNRealizationTemplate next = DFNRealizationTemplateOps.DeepCloneFull(TrackableSetItem.GetValueRaw());
            next.Seed = seed;

            if (!TryRebuildRealizedGeometry(_project, next))
                return;

            TrackableSetItem.SetState(next).Do();
        }

        /// <summary>
        /// Each of these commands depends on IsDirty, which can change whenever the template is
        /// replaced.
        /// </summary>
        private void NotifyDfnCommandStatesChanged()
        {
            RandomizationMainCommand.NotifyCanExecuteChanged();
            RandomizationResetSeedMenuCommand.NotifyCanExecuteChanged();
            RandomizationEditSeedMenuCommand.NotifyCanExecuteChanged();
            EditDfnCommand.NotifyCanExecuteChanged();
        }

        private bool CanRandomizeDfn() => !IsDirty;
        private bool CanEditDfn() => !IsDirty;

        /// <summary>
        /// Random.Next yields a non-negative seed below int.MaxValue.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanRandomizeDfn))]
        private void RandomizationMain() => _randomizeDFN(_seedRandom.Next());

        [RelayCommand(CanExecute = nameof(CanRandomizeDfn))]
        private void RandomizationResetSeedMenu() => _randomizeDFN(DFNRealizationTemplate.DefaultRandomSeed);

        /// <summary>
        /// The dialog starts with the current seed; cancelling leaves the template alone, while
        /// confirming regenerates even if the seed is unchanged.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanRandomizeDfn))]
        private void RandomizationEditSeedMenu()
        {
            IDialogLauncher launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            var dvm = new EditRandomSeedDialogVM(TrackableSetItem.GetValueRaw().Seed);
            launcher.ShowDialog(dvm, true, false);
            if (!dvm.DialogResult)
                return;
            _randomizeDFN(dvm.Seed);
        }

        [RelayCommand(CanExecute = nameof(CanEditDfn))]
        private void EditDfn()
        {
            // Hands this entity to whichever recipient is registered for the edit message.
            WeakReferenceMessenger.Default.Send(new OpenDfnWizardEditMessage(this));
        }

        /// <summary>
        /// These expose the generated commands under the interface's command names.
        /// </summary>
        public IRelayCommand ExportCommand => ExportForVisibilityTreeCommand;

        public IRelayCommand DeleteCommand => DeleteForVisibilityTreeCommand;

        /// <summary>
        /// Returns the removal without executing it, labelled with the template name or "DFN" when
        /// unnamed.
        /// </summary>
        public IStateChangingActionContext GetDeleteAction()
        {
            string dfnName = TrackableSetItem.GetValueRaw().Name ?? "DFN";
            return TrackableSetItem.RemoveSelf().Rename($"Remove DFN \"{dfnName}\"");
        }

        [RelayCommand]
        private void ExportForVisibilityTree()
        {
            IDialogLauncher launcher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;
            // A blocked feature returns before the dialog is opened.
            if (FeatureGateUi.TryNotifyBlocked(launcher, "Export DFN", DipsFeatureGateFeatures.DfnExport))
                return;
            launcher.ShowDialog(new ExportDfnGeometryDialogVM(_project, TrackableSetItem, false), true, false);
        }

        [RelayCommand]
        private void DeleteForVisibilityTree()
        {
            GetDeleteAction().Do();
        }
    }
}
