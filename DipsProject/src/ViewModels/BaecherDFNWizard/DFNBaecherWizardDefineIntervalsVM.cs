/*
 * Lets the user split each scanline's depth extent into numbered zones and, in P32 mode, compute a
 * P32 estimate from one zone, from all zones of one traverse, or from every zone of every
 * traverse. The constructor copies the incoming scanlines, giving each copy this dialog's undo
 * wrapper. It wires estimate-refresh hooks and collection-change notifications, then builds the
 * derived name lists and the first estimate. User changes go through the *UndoRedo properties and
 * the add/remove commands, which record undoable commands around the *Internal fields and then
 * rebuild the zone-name list and the estimate. The estimating choice is held as indices into
 * ScanlineNamesWithIntervals and SelectedZoneNames, so those lists must be rebuilt before the
 * indices are read. The nested PlotViewport draws the selected scanline's poles as a curve and
 * lets the user drag the selected zone's bounds along it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using LDViewport;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.CodeView.Extensions;
using DipsComputeFlow.Data;
using DipsData;
using DipsProject.ViewModels.EntityViewModels;
using LORRAVIA.CommonCode;
using Utils = LDViewport.Utils;
using Rectangle = LDViewport.Rectangle;
using Color = System.Drawing.Color;

namespace DipsProject.ViewModels.BaecherDFNWizard;

/// <summary>
/// Selects the dialog behaviour: P32 wires the min-bias angle and estimate refresh into every
/// interval, shows the estimate controls, and changes the dialog title.
/// </summary>
public enum DFNBaecherWizardDefineIntervalsMode
{
    P10,
    P32
}


/// <summary>
/// Dialog view model that holds its own undo history, so edits made here can be undone and redone
/// within the dialog through UndoCommand and RedoCommand.
/// </summary>
public class DFNBaecherWizardDefineIntervalsVM : DialogViewModelBase, IOkCancelDialogViewModel, IResizableDialogViewModel, IUndoRedoContainer
{
    // Private internal props

    private readonly Project _project;
    /// <summary>
    /// Wraps UndoRedoManager; every command, group and interval copy in this dialog records through
    /// this one instance.
    /// </summary>
    private readonly DFNBaecherWizardVM.MyUndoRedoManager _myUndoRedo;
    /// <summary>
    /// Draws the selected scanline and turns mouse drags into depth changes on its selected
    /// interval; it reads this view model on every render.
    /// </summary>
    private readonly PlotViewport _viewport;
    public object ViewportControl => _viewport.Control;


    public DFNBaecherWizardDefineIntervalsMode Mode { get; }
    /// <summary>
    /// When exclusions are given, this is a separate collection filtered once at construction;
    /// otherwise it is the same instance that Scanlines returns.
    /// </summary>
    public ObservableCollection<DFNScanlineVM> ScanlinesForListBox { get; }
    
    // Detects boreholes that are invalid for P10 intervals:
    // - boreholes with a number of non-N/A poles < 2
    // - boreholes that contain only one depth distance value that is non-N/A for all poles
    public static bool IsBoreholeInvalidForP10Intervals(DFNScanlineVM scanline)
    {
        // Only poles with a distance count. For example, distances [5, 5, null] leave two valid
        // poles but one distinct depth, so the borehole is invalid; [5, 7] is valid.
        var validPoles = scanline.Poles.Where(p => p.Distance.HasValue).ToList();

        // Invalid if fewer than 2 valid poles
        if (validPoles.Count <= 1)
            return true;

        // Get all distinct non-null depth distance values
        var distinctDepths = validPoles
            .Select(p => p.Distance!.Value)
            .Distinct()
            .ToList();

        // Invalid if there's only one unique depth value
        return distinctDepths.Count <= 1;
    }
    
    // Only borehole names that have intervals defined

    private ObservableCollection<string> _scanlineNamesWithIntervals = new();

    // Internal storage for the selected estimating scanline and zone indices:

    public int SelectedEstimatingScanlineZoneIndexInternal;
    /// <summary>
    /// Index into ScanlineNamesWithIntervals, not into Scanlines, so it must be reinterpreted
    /// whenever that list is rebuilt; the zone index above indexes SelectedZoneNames.
    /// </summary>
    public int SelectedEstimatingScanlineIndexInternal;

    // P32 Definition State:

    public P32DefinedBy SelectedP32DefinedByInternal;

    /// <summary>
    /// Filled with three options in the constructor; the first, "Selected zone", becomes the
    /// default selection.
    /// </summary>
    private List<P32DefinedBy> _p32DefinedByList = new();

    /// <summary>
    /// Degrees; converted to radians before each estimate call, so 15 becomes about 0.2618.
    /// MinBiasAngleUndoRedo clamps negative input to 0.
    /// </summary>
    public double MinBiasAngleInternal = 15;
    
    /// <summary>
    /// Nullable, but the public getter reports null as 0; _updateEstimatedP32 resets it to 0 before
    /// recomputing, so a failed lookup leaves 0 rather than the previous value.
    /// </summary>
    public double? EstimatedP32Internal;

    // Internal storage of the Scanlines

    private ObservableCollection<DFNScanlineVM> _scanlines;

    // Constructor

    public DFNBaecherWizardDefineIntervalsVM(
        DFNBaecherWizardDefineIntervalsMode mode,
        Project project,
        List<DFNScanlineVM> scanlines,
        IReadOnlyCollection<string>? scanlineNamesExcludedFromListBox = null)
    {
        // Mode is assigned before Title because DefaultTitle reads Mode to choose between the P10
        // and P32 captions.
        Mode = mode;
        Title = DefaultTitle;

        _project = project;

        // The viewport keeps a reference to this view model and reads its selected scanline and
        // interval index on every render.
        _viewport = new PlotViewport(project, this);

        UndoRedoManager = new UndoRedoManager(this);
        // The wrapper shares the manager created just above, so commands recorded through it are
        // the ones UndoCommand and RedoCommand act on.
        _myUndoRedo = new DFNBaecherWizardVM.MyUndoRedoManager(UndoRedoManager);
        UndoCommand = new RelayCommand(() => { UndoRedoManager.UndoAction(); }, () => { return UndoRedoManager.CanUndo(); });
        RedoCommand = new RelayCommand(() => { UndoRedoManager.RedoAction(); }, () => { return UndoRedoManager.CanRedo(); });

        // The enabled state of Undo and Redo depends on the history, so both commands are
        // re-queried after each recorded action.
        UndoRedoManager.ActionTaken += () =>
        {
            UndoCommand.NotifyCanExecuteChanged();
            RedoCommand.NotifyCanExecuteChanged();
        };

        // Copy incoming scanlines into defensive copies

        _scanlines = new ObservableCollection<DFNScanlineVM>();
        foreach (DFNScanlineVM scanline_orig in scanlines)
        {
            // Each copy receives this dialog's undo wrapper, the same one later passed to new
            // intervals in AddIntervalCommand.
            DFNScanlineVM scanline_copy = scanline_orig.Copy(_myUndoRedo);
            _scanlines.Add(scanline_copy);
        }

        // P32

        if (mode == DFNBaecherWizardDefineIntervalsMode.P32)
        {
            foreach (var scanline in _scanlines)
            {
                // Give estimation code access to the current min-bias angle

                scanline.GetP32MinBiasAngle = () => MinBiasAngleInternal;

                foreach (var interval in scanline.Intervals)
                {
                    // Existing intervals get the estimate hook here; intervals created later are
                    // hooked in AddIntervalCommand, again only in P32 mode.
                    interval.WireEstimateRefresh(_updateEstimatedP32);
                }
            }
        }

        foreach (var scanline in _scanlines)
        {
            // Subscribed in both modes; the availability flags themselves check Mode, so in P10
            // mode the notifications change nothing visible.
            scanline.Intervals.CollectionChanged += (_, _) =>
            {
                OnP32ZonesAvailabilityChanged();
            };
        }

        if (scanlineNamesExcludedFromListBox != null && scanlineNamesExcludedFromListBox.Count > 0)
        {
            // Names are matched exactly, and a scanline whose name is in the set is left out of
            // the list box but stays in Scanlines and in the estimates.
            var hidden = new HashSet<string>(scanlineNamesExcludedFromListBox);
            ScanlinesForListBox = new ObservableCollection<DFNScanlineVM>(
                _scanlines.Where(s => !hidden.Contains(s.Name)));
        }
        else
        {
            ScanlinesForListBox = _scanlines;
        }

        // Assigned to the field rather than through SelectedScanlineUndoRedo, so the initial
        // selection records no undo command; null when the list is empty.
        SelectedScanlineInternal = ScanlinesForListBox.FirstOrDefault();

        // P32 Stuff

        _p32DefinedByList.Add(new P32DefinedBy("Selected zone", P32DefinedByOptions.SelectedZone));
        _p32DefinedByList.Add(new P32DefinedBy("Average of zones (one traverse)", P32DefinedByOptions.AverageOfZonesOneBorehole));
        _p32DefinedByList.Add(new P32DefinedBy("Average of zones (all traverses)", P32DefinedByOptions.AverageOfZonesAllBoreholes));
        // "Selected zone" is the default, so the first estimate uses one zone of one traverse.
        SelectedP32DefinedByInternal = _p32DefinedByList.First();

        // Setup RelayCommands

        AddIntervalCommand = new RelayCommand(() =>
        {
            // Without a selected scanline there is nowhere to add a zone, so nothing is recorded.
            if (SelectedScanlineInternal == null)
                return;

            // Kept so that undoing the "Select new zone" step restores the selection held before
            // the add.
            int previousIntervalIndex = SelectedScanlineIntervalIndexInternal;

            // Created with an empty name; _updateIntervalsFromLast renames it "Zone N" once it is
            // in the list.
            var interval = new DFNScanlineIntervalVM(SelectedScanlineInternal, "", _myUndoRedo);

            // Add estimation refresh hook if in P32 mode

            if (Mode == DFNBaecherWizardDefineIntervalsMode.P32)
                interval.WireEstimateRefresh(_updateEstimatedP32);

            // Everything up to EndGroup forms one undo step, including the depth changes made by
            // _updateIntervalsFromLast.
            _myUndoRedo.BeginGroup("Add zone interval");

            // The refreshes are registered as undo actions of empty commands placed before the
            // change, mirroring the pair after the change whose do actions refresh. Together they
            // rebuild the zone names and the estimate in either direction.
            _myUndoRedo.Command("Update selected scanline zones", () => { }, _updateSelectedScanlineZones);
            _myUndoRedo.Command("Update estimate P32", () => { }, _updateEstimatedP32);

            // Adds to whichever scanline SelectedScanlineUndoRedo returns when the action runs.
            // Only the do side calls _ensureP32EstimateComboSelectionIfNeeded, so the first zone
            // in P32 mode also selects a traverse and zone for estimating.
            _myUndoRedo.Command("Add zone interval", () =>
            {
                SelectedScanlineUndoRedo.Intervals.Add(interval);
                _updateScanlineNamesWithIntervals();
                _ensureP32EstimateComboSelectionIfNeeded();
            }, () =>
            {
                SelectedScanlineUndoRedo.Intervals.Remove(interval);
                _updateScanlineNamesWithIntervals();
            });

            // Runs after the add so the new interval is last in the list; this may also halve the
            // previous zone, which is why P10 is recomputed for every interval next.
            _updateIntervalsFromLast(SelectedScanlineInternal, true);
            UpdateP10sForEachInterval(SelectedScanlineInternal);

            // Refresh per-interval P32 estimates after intervals/P10 change

            SelectedScanlineInternal.RefreshAllIntervalP32Estimates();

            _myUndoRedo.Command("Update selected scanline zones", _updateSelectedScanlineZones, () => { });
            _myUndoRedo.Command("Update estimated P32", _updateEstimatedP32, () => { });

            // The new interval is last, so its index is Count - 1; the selection change is part of
            // the same group.
            _myUndoRedo.Command("Select new zone", () =>
            {
                int newIntervalIndex = SelectedScanlineInternal.Intervals.Count - 1;
                SetProperty(ref SelectedScanlineIntervalIndexInternal, newIntervalIndex, nameof(SelectedScanlineIntervalIndexUndoRedo));
                RemoveIntervalCommand.NotifyCanExecuteChanged();
            }, () =>
            {
                SetProperty(ref SelectedScanlineIntervalIndexInternal, previousIntervalIndex, nameof(SelectedScanlineIntervalIndexUndoRedo));
                RemoveIntervalCommand.NotifyCanExecuteChanged();
            });

            _myUndoRedo.EndGroup();

            // The selected index and the interval count both changed, so the Remove button's
            // enabled state is re-queried.
            RemoveIntervalCommand.NotifyCanExecuteChanged();
        });

        RemoveIntervalCommand = new RelayCommand(
            () =>
            {
                // Same bounds the CanExecute predicate checks; this repeats it because the command
                // can also be invoked directly.
                if (SelectedScanlineIntervalIndexInternal < 0 || SelectedScanlineInternal == null ||
                    SelectedScanlineIntervalIndexInternal >= SelectedScanlineInternal.Intervals.Count)
                    return;

                // Captured before removal so that undo can insert this same instance again.
                var interval = SelectedScanlineInternal.Intervals[SelectedScanlineIntervalIndexInternal];

                _myUndoRedo.BeginGroup("Remove zone interval");

                _myUndoRedo.Command("Update selected scanlines", () => { }, _updateSelectedScanlineZones);
                _myUndoRedo.Command("update estimate P32", () => { }, _updateEstimatedP32);


                _myUndoRedo.Command("Remove zone interval", () =>
                {
                    SelectedScanlineUndoRedo.Intervals.Remove(interval);
                    _updateScanlineNamesWithIntervals();
                }, () =>
                {
                    // Reinserts at the interval index held when the undo action runs.
                    SelectedScanlineUndoRedo.Intervals.Insert(SelectedScanlineIntervalIndexInternal, interval);
                    _updateScanlineNamesWithIntervals();
                });

                // With is_add false only the names are renumbered; the remaining zones keep their
                // depths. Removing Zone 2 of three renames the old Zone 3 to Zone 2 and leaves its
                // depths as they were.
                _updateIntervalsFromLast(SelectedScanlineInternal, false);
                UpdateP10sForEachInterval(SelectedScanlineInternal);

                _myUndoRedo.Command("Update selected scanlines", _updateSelectedScanlineZones, () => { });
                _myUndoRedo.Command("Update estimated P32", _updateEstimatedP32, () => { });

                _myUndoRedo.EndGroup();

                RemoveIntervalCommand.NotifyCanExecuteChanged();
            },
            () => SelectedScanlineInternal != null &&
                  SelectedScanlineIntervalIndexInternal >= 0 &&
                  SelectedScanlineIntervalIndexInternal < SelectedScanlineInternal.Intervals.Count);

        // Initialize derived collections

        _updateScanlineNamesWithIntervals();
        // Order matters here: the traverse name list is rebuilt first, because
        // _updateSelectedScanlineZones indexes into it and clears SelectedZoneNames, which must
        // already exist.
        SelectedZoneNames = new ObservableCollection<string>();
        _updateSelectedScanlineZones();

        // Compute initial estimated P32

        _updateEstimatedP32();

        // Estimate intervals on load

        foreach (var scanline in _scanlines)
        {
            // Per-interval estimates are computed once on load so the table shows values before
            // any edit.
            scanline.RefreshAllIntervalP32Estimates();
        }

        OnP32ZonesAvailabilityChanged();
    }

    /// <summary>
    /// The three flags derive from Mode and the interval counts and have no backing fields, so they
    /// are re-announced whenever any scanline's interval list changes.
    /// </summary>
    private void OnP32ZonesAvailabilityChanged()
    {
        OnPropertyChanged(nameof(P32NoZonesDefined));
        OnPropertyChanged(nameof(P32ShowEstimateValues));
        OnPropertyChanged(nameof(P32EstimationControlsEnabled));
    }

    private void _updateScanlineNamesWithIntervals()
    {
        // Replaces the collection instead of editing it, then raises the change so bindings pick
        // up the new instance. The stored estimating index is not adjusted and keeps its number,
        // not the traverse name.
        _scanlineNamesWithIntervals = _scanlines
            .Where(x => x.HasIntervals)
            .Select(x => x.Name)
            .ToObservableCollection();

        OnPropertyChanged(nameof(ScanlineNamesWithIntervals));
    }

    /// <summary>
    /// Called when a zone is added. If the stored traverse or zone index no longer fits the lists,
    /// both are reset to the first entry. Example: with no zones anywhere, adding one gives a name
    /// list of one traverse; index 0 is valid but the zone index is -1, so the zone index becomes 0
    /// and the estimate is recomputed.
    /// </summary>
    private void _ensureP32EstimateComboSelectionIfNeeded()
    {
        if (Mode != DFNBaecherWizardDefineIntervalsMode.P32) return;

        if (_scanlineNamesWithIntervals.Count == 0) return;

        // Rebuilds the zone names first, so the zone index is checked against the current
        // traverse's zones.
        _updateSelectedScanlineZones();

        bool eidxValid = SelectedEstimatingScanlineIndexInternal >= 0 &&
                         SelectedEstimatingScanlineIndexInternal < _scanlineNamesWithIntervals.Count;
        bool zidxValid = eidxValid &&
                         SelectedEstimatingScanlineZoneIndexInternal >= 0 &&
                         SelectedEstimatingScanlineZoneIndexInternal < SelectedZoneNames.Count;

        if (eidxValid && zidxValid)
            return;

        // Written to the field with a manual notification, so no separate undo command is recorded
        // for this reset.
        SelectedEstimatingScanlineIndexInternal = 0;
        OnPropertyChanged(nameof(SelectedEstimatingScanlineIndexUndoRedo));

        // Rebuilt again because the traverse index may have just changed to 0.
        _updateSelectedScanlineZones();

        if (SelectedZoneNames.Count > 0)
        {
            SelectedEstimatingScanlineZoneIndexInternal = 0;
            OnPropertyChanged(nameof(SelectedEstimatingScanlineZoneIndexUndoRedo));
        }

        _updateEstimatedP32();
    }

    /// <summary>
    /// Builds a new collection on every read, so bindings get a fresh copy rather than a live view
    /// of Scanlines.
    /// </summary>
    public ObservableCollection<string> ScanlineNames => _scanlines.Select(x => x.Name).ToObservableCollection();

    public ObservableCollection<string> ScanlineNamesWithIntervals => _scanlineNamesWithIntervals;

    public ObservableCollection<string> SelectedZoneNames { get; }

    public int SelectedEstimatingScanlineZoneIndexUndoRedo
    {
        get => SelectedEstimatingScanlineZoneIndexInternal;
        set
        {
            int prev = SelectedEstimatingScanlineZoneIndexInternal;
            // An unchanged value records no command, so reselecting the same zone adds nothing to
            // the undo history.
            if (prev == value) return;

            _myUndoRedo.Command(
                "Change estimating scanline zone",
                do_: () =>
                {
                    SetProperty(ref SelectedEstimatingScanlineZoneIndexInternal, value);
                    _updateEstimatedP32();
                },
                undo: () =>
                {
                    SetProperty(ref SelectedEstimatingScanlineZoneIndexInternal, prev);
                    _updateEstimatedP32();
                });
        }
    }

    public int SelectedEstimatingScanlineIndexUndoRedo
    {
        get => SelectedEstimatingScanlineIndexInternal;
        set
        {
            int prev = SelectedEstimatingScanlineIndexInternal;

            // Unlike the zone index setter, this one records a command even when the value is
            // unchanged.
            _myUndoRedo.Command(
                "Change selected estimating scanline",
                do_: () =>
                {
                    SetProperty(ref SelectedEstimatingScanlineIndexInternal, value);
                    // The zone names are rebuilt before estimating because that rebuild may reset
                    // the zone index to -1, which the estimate then treats as no selection.
                    _updateSelectedScanlineZones();
                    _updateEstimatedP32();
                },
                undo: () =>
                {
                    SetProperty(ref SelectedEstimatingScanlineIndexInternal, prev);
                    _updateSelectedScanlineZones();
                    _updateEstimatedP32();
                });
        }
    }

    // Renames the zones in order and, when a zone has been added, places it: the first zone covers the full scanline depth extent;
    // a later zone runs from the end of the previous zone to the extent end, halving the previous zone if it already reaches the end.
    private void _updateIntervalsFromLast(DFNScanlineVM row, bool is_add)
    {
        // A scanline with no intervals has nothing to name or place. Example on an extent of 0 to
        // 100: the first zone covers 0–100; adding a second halves the first to 0–50 and places
        // the new one at 50–100; adding a third halves Zone 2 to 50–75 and places Zone 3 at
        // 75–100.
        if (row.Intervals.Count == 0)
            return;

        // Number the zones in order

        for (int i = 0; i < row.Intervals.Count; i++)
        {
            // Names are rebuilt from position on every call, so after any add or remove they run
            // Zone 1, Zone 2 and so on in list order.
            row.Intervals[i].Name = $"Zone {i + 1}";
        }

        if (is_add)
        {
            if (row.Intervals.Count == 1)
            {
                // Add the first interval, which default to covering the full scanline depth extent.

                var interval = row.Intervals.First();
                // Set through the UndoRedo setters, so the placement is recorded in the caller's
                // open undo group.
                interval.DepthStartUndoRedo = row.DepthExtentStart;
                interval.DepthEndUndoRedo = row.DepthExtentEnd;
            }
            else
            {
                DFNScanlineIntervalVM interval2last = row.Intervals[^2];
                DFNScanlineIntervalVM lastInterval = row.Intervals.Last();

                // Add in interval that goes from the end of the most recent interval to the end

                lastInterval.DepthEndInternal = lastInterval.DepthStartInternal = row.DepthExtentEnd;

                // The previous zone counts as reaching the end when it is within 0.01 of it, so
                // there is no room left and it is split in two.
                if (Math.Abs(interval2last.DepthEndInternal - row.DepthExtentEnd) < 0.01)
                {
                    // Midpoint of the previous zone: a zone of 50 to 100 becomes 50 to 75, and the
                    // new zone starts at 75.
                    interval2last.DepthEndUndoRedo = _lerpd(interval2last.DepthStartInternal,
                        interval2last.DepthEndInternal, 0.5);
                    lastInterval.DepthStartUndoRedo = interval2last.DepthEndInternal;
                    lastInterval.DepthEndUndoRedo = row.DepthExtentEnd;
                }
                else
                {
                    // The previous zone ends before the extent end, for example at 80 after a
                    // drag, so the new zone fills the gap from 80 to the extent end without
                    // changing the previous zone.
                    lastInterval.DepthStartUndoRedo = interval2last.DepthEndInternal;
                    lastInterval.DepthEndUndoRedo = row.DepthExtentEnd;
                }
            }
        }
    }

    /// <summary>
    /// Recomputes the intersection count of each interval from the scanline's poles; the final
    /// argument is true only for the last interval, so that interval is handled with an inclusive
    /// end.
    /// </summary>
    public static void UpdateP10sForEachInterval(DFNScanlineVM scanline)
    {
        for (int i = 0; i < scanline.Intervals.Count; i++)
        {
            var interval = scanline.Intervals[i];
            // Recorded through the UndoRedo setter, so within an add or remove group the recount
            // is undone with it.
            interval.IntersectionCountUndoRedo = DFNTemplateEx.CalculateIntersectionCountForInterval(scanline.Poles, interval.DepthStartInternal, interval.DepthEndInternal, (i == scanline.Intervals.Count - 1));
        }
    }

    /// <summary>
    /// Linear interpolation: _lerpd(50, 100, 0.5) gives 75.
    /// </summary>
    private double _lerpd(double low, double high, double weight)
    {
        return (high - low) * weight + low;
    }

    public RelayCommand AddIntervalCommand { get; }

    public RelayCommand RemoveIntervalCommand { get; }

    /// <summary>
    /// Hidden, unlike Collapsed, keeps the combo's layout space, so the form does not shift when
    /// the P32 option changes.
    /// </summary>
    public Visibility ShowTraverseCombo =>
        SelectedP32DefinedByUndoRedo.Option == P32DefinedByOptions.SelectedZone ||
        SelectedP32DefinedByUndoRedo.Option == P32DefinedByOptions.AverageOfZonesOneBorehole
            ? Visibility.Visible
            : Visibility.Hidden;

    /// <summary>
    /// Only a single selected zone needs a zone choice; both averaging options hide this combo.
    /// </summary>
    public Visibility ShowZoneCombo =>
        SelectedP32DefinedByUndoRedo.Option == P32DefinedByOptions.SelectedZone
            ? Visibility.Visible
            : Visibility.Hidden;
    
    /// <summary>
    /// The last zone is found by position in its own scanline; if the interval is not in that list,
    /// IndexOf gives -1 and isLast is false.
    /// </summary>
    public double ChilisMethod(IList<PoleWithExtraData> poles, DFNScanlineIntervalVM interval,
    double minBiasAngleRad)
    {
        var parent = interval.ParentScanline;
        int idx = parent.Intervals.IndexOf(interval);
        bool isLast = idx >= 0 && idx == parent.Intervals.Count - 1;

        // Inclusive end interval when this span is the borehole's last zone.
        return DFNTemplateEx.CalculateP32ChilisEstimate(poles, interval.DepthStartInternal, interval.DepthEndInternal, isLast, minBiasAngleRad);
    }

    public void _updateEstimatedP32()
    {
        // The estimate is first reset to 0 and announced, so any early return below leaves 0 on
        // screen instead of a stale value.
        EstimatedP32Internal = 0;
        OnPropertyChanged(nameof(EstimatedP32UndoRedo));

        if (SelectedP32DefinedByInternal.Option == P32DefinedByOptions.SelectedZone)
        {
            // The traverse is found by name through ScanlineNamesWithIntervals, so the index must
            // fit that list rather than Scanlines.
            if (SelectedEstimatingScanlineIndexInternal < 0 ||
                SelectedEstimatingScanlineIndexInternal >= _scanlineNamesWithIntervals.Count)
                return;

            string scanlineName = _scanlineNamesWithIntervals[SelectedEstimatingScanlineIndexInternal];
            var scanline = _scanlines.FirstOrDefault(s => s.Name == scanlineName);
            if (scanline == null) return;

            if (SelectedEstimatingScanlineZoneIndexInternal < 0 ||
                SelectedEstimatingScanlineZoneIndexInternal >= scanline.Intervals.Count)
                return;

            var interval = scanline.Intervals[SelectedEstimatingScanlineZoneIndexInternal];
            // The angle is converted to radians here; for the default of 15 degrees this passes
            // about 0.2618.
            EstimatedP32Internal = ChilisMethod(scanline.Poles, interval, MinBiasAngleInternal * Math.PI / 180.0);
        }
        else if (SelectedP32DefinedByInternal.Option == P32DefinedByOptions.AverageOfZonesOneBorehole)
        {
            if (SelectedEstimatingScanlineIndexInternal < 0 ||
                SelectedEstimatingScanlineIndexInternal >= _scanlineNamesWithIntervals.Count)
                return;

            string scanlineName = _scanlineNamesWithIntervals[SelectedEstimatingScanlineIndexInternal];
            var scanline = _scanlines.FirstOrDefault(s => s.Name == scanlineName);

            double sum = 0;
            foreach (var interval in scanline.Intervals)
            {
                sum += ChilisMethod(scanline.Poles, interval, MinBiasAngleInternal * Math.PI / 180.0);
            }

            // A plain mean of the zone estimates of one traverse: zones estimating 2 and 4 give 3.
            sum /= scanline.Intervals.Count;

            EstimatedP32Internal = sum;
        }
        else
        {
            // Average across all boreholes/zones:

            int cnt = 0;
            double sum = 0;

            // Averages over every zone of every traverse with zones, each zone weighted equally.
            // Traverse A with zones at 1 and 3 and traverse B with one zone at 8 give (1 + 3 + 8)
            // / 3 = 4, not the mean of traverse means, 5.
            var scanlines = Scanlines
                .Where(s => s.Intervals.Count > 0);

            foreach (var scanline in scanlines)
            {
                foreach (var interval in scanline.Intervals)
                {
                    cnt++;
                    sum += ChilisMethod(scanline.Poles, interval, MinBiasAngleInternal * Math.PI / 180.0);
                }
            }

            sum /= cnt;

            EstimatedP32Internal = sum;
        }

        // Announced again so the binding shows the newly computed value.
        OnPropertyChanged(nameof(EstimatedP32UndoRedo));
    }


    public P32DefinedBy SelectedP32DefinedByUndoRedo
    {
        get => SelectedP32DefinedByInternal;
        set
        {
            var previousSelectedP32DefinedBy = SelectedP32DefinedByInternal;

            // ShowTraverseCombo and ShowZoneCombo derive from this choice and have no fields, so
            // both do and undo re-announce them before recomputing the estimate.
            _myUndoRedo.Command("Change selected P32 defined by",
                do_: () =>
                {
                    SetProperty(ref SelectedP32DefinedByInternal, value);
                    OnPropertyChanged(nameof(ShowTraverseCombo));
                    OnPropertyChanged(nameof(ShowZoneCombo));
                    _updateEstimatedP32();
                },
                undo: () =>
                {
                    SetProperty(ref SelectedP32DefinedByInternal, previousSelectedP32DefinedBy);
                    OnPropertyChanged(nameof(ShowTraverseCombo));
                    OnPropertyChanged(nameof(ShowZoneCombo));
                    _updateEstimatedP32();
                });
        }
    }

    public List<P32DefinedBy> P32DefinedByList => _p32DefinedByList;

    public double MinBiasAngleUndoRedo
    {
        get => MinBiasAngleInternal;
        set
        {
            // Negative input is clamped, so entering -5 records 0.
            var newValue = value < 0 ? 0 : value;
            var prev = MinBiasAngleInternal;
            _myUndoRedo.Command("Change min bias angle",
                () =>
                {
                    SetProperty(ref MinBiasAngleInternal, newValue);
                    // Refresh per-interval defaults for all scanlines

                    foreach (var scanline in _scanlines)
                    {
                        // Per-interval estimates read the angle through GetP32MinBiasAngle, so
                        // every scanline's intervals are refreshed after the angle changes, on
                        // undo as well.
                        scanline.RefreshAllIntervalP32Estimates();
                    }

                    _updateEstimatedP32();
                },
                () =>
                {
                    SetProperty(ref MinBiasAngleInternal, prev);
                    
                    foreach (var scanline in _scanlines)
                    {
                        scanline.RefreshAllIntervalP32Estimates();
                    }
                    
                    _updateEstimatedP32();
                });
        }
    }

    /// <summary>
    /// Null reads as 0. A value set here is replaced by the next _updateEstimatedP32, which runs
    /// after selection, option, angle and zone changes.
    /// </summary>
    public double EstimatedP32UndoRedo
    {
        get => EstimatedP32Internal.GetValueOrDefault();
        set
        {
            var prev = EstimatedP32Internal;
            _myUndoRedo.Command("Change estimated P32",
                () => SetProperty(ref EstimatedP32Internal, value),
                () => SetProperty(ref EstimatedP32Internal, prev));
        }
    }

    public IUndoRedoManager UndoRedoManager { get; }
    public bool IsModified { get; set; }
    public bool IsNewNoLocation => true;
    public Guid CleanActionID { get; set; }

    /// <summary>
    /// Read during construction after Mode is set; it selects the caption from the mode.
    /// </summary>
    public override string DefaultTitle => Mode == DFNBaecherWizardDefineIntervalsMode.P10 ? "Define P10 zones" : "Estimate P32 from traverse data";

    public ObservableCollection<DFNScanlineVM> Scanlines => _scanlines;

    /// <summary>
    /// Changing the scanline does not change the selected interval index, so the Remove button's
    /// enabled state is re-queried against the new scanline's interval count.
    /// </summary>
    public DFNScanlineVM SelectedScanlineUndoRedo
    {
        get => SelectedScanlineInternal;
        set
        {
            var previousSelectedScanlineRow = SelectedScanlineInternal;
            _myUndoRedo.Command(
                "Select scanline row",
                do_: () =>
                {
                    SetProperty(ref SelectedScanlineInternal, value);
                    RemoveIntervalCommand.NotifyCanExecuteChanged();
                },
                undo: () =>
                {
                    SetProperty(ref SelectedScanlineInternal, previousSelectedScanlineRow);
                    RemoveIntervalCommand.NotifyCanExecuteChanged();
                }
            );
        }
    }
    
    // Internal tracking of the selected scanline

    public DFNScanlineVM SelectedScanlineInternal;

    /// <summary>
    /// Index into SelectedScanlineInternal.Intervals; starts at 0 and is read by the viewport on
    /// every render to choose which zone gets draggable markers.
    /// </summary>
    private int SelectedScanlineIntervalIndexInternal;

    // Rebuild the zone names of the selected estimating scanline

    private void _updateSelectedScanlineZones()
    {
        // Captured before the list is cleared so a still-valid zone selection can be kept. If the
        // traverse index is out of range, the list is left empty and the zone index is neither
        // changed nor announced.
        int previousIndex = SelectedEstimatingScanlineZoneIndexInternal;

        SelectedZoneNames.Clear();

        if (SelectedEstimatingScanlineIndexInternal < 0 || SelectedEstimatingScanlineIndexInternal >= _scanlineNamesWithIntervals.Count)
            return;

        string scanlineName = _scanlineNamesWithIntervals[SelectedEstimatingScanlineIndexInternal];
        DFNScanlineVM? scanline = _scanlines.FirstOrDefault(x => x.Name == scanlineName);

        if (scanline != null)
        {
            // The names are copied in interval order, so index i here matches
            // scanline.Intervals[i] in _updateEstimatedP32.
            SelectedZoneNames.AddRange(scanline.Intervals.Select(i => i.Name));
        }

        // Preserve prior zone selection when still valid; otherwise clear the selection.

        if (scanline != null && SelectedZoneNames.Count > 0)
        {
            // Example: with zone 2 selected and the new traverse having only two zones, index 2 no
            // longer fits and the selection becomes -1.
            if (previousIndex >= 0 && previousIndex < SelectedZoneNames.Count)
                SelectedEstimatingScanlineZoneIndexInternal = previousIndex;
            else
                SelectedEstimatingScanlineZoneIndexInternal = -1;
        }
        else
        {
            SelectedEstimatingScanlineZoneIndexInternal = -1;
        }

        OnPropertyChanged(nameof(SelectedEstimatingScanlineZoneIndexUndoRedo));
    }

    public int SelectedScanlineIntervalIndexUndoRedo
    {
        get => SelectedScanlineIntervalIndexInternal;
        set
        {
            // An unchanged value records no command, so reclicking the selected row adds nothing
            // to the undo history.
            if (SelectedScanlineIntervalIndexInternal == value)
                return;
            var previousSelectedIntervalIndex = SelectedScanlineIntervalIndexInternal;
            _myUndoRedo.Command("Change interval index",
                () =>
                {
                    SetProperty(ref SelectedScanlineIntervalIndexInternal, value);
                    RemoveIntervalCommand.NotifyCanExecuteChanged();
                },
                () =>
                {
                    SetProperty(ref SelectedScanlineIntervalIndexInternal, previousSelectedIntervalIndex);
                    RemoveIntervalCommand.NotifyCanExecuteChanged();
                });
        }
    }

    public RelayCommand UndoCommand { get; }
    public RelayCommand RedoCommand { get; }

    /// <summary>
    /// Used for the depth column headers and, with the inverse label, for the P10 and P32 headers.
    /// </summary>
    public string LengthUnit => _project.UnitsVM.LengthUnitDefinition.Unit;

    /// <summary>Inverse of <see cref="LengthUnit"/>, e.g. <c>m</c> → <c>m⁻¹</c>; empty unit → <c>m⁻¹</c>.</summary>
    public string InverseLengthUnitLabel
    {
        get
        {
            var lu = _project.UnitsVM.LengthUnitDefinition.Unit;
            if (string.IsNullOrEmpty(lu))
                lu = "m";
            return lu + '\u207B' + '\u00B9';
        }
    }

    /// <summary>Label above the P32 estimate (e.g. <c>P32 Estimate (m⁻¹):</c>).</summary>
    public string P32EstimateLabelText => $"P32 Estimate ({InverseLengthUnitLabel}): ";

    /// <summary>
    /// False in P10 mode, so P32EstimationControlsEnabled is true there even when no zones exist.
    /// </summary>
    public bool P32NoZonesDefined
        => Mode == DFNBaecherWizardDefineIntervalsMode.P32 && _scanlines.All(s => s.Intervals.Count == 0);

    public bool P32ShowEstimateValues
        => Mode == DFNBaecherWizardDefineIntervalsMode.P32 && !P32NoZonesDefined;

    public bool P32EstimationControlsEnabled => !P32NoZonesDefined;
    
    public string DepthColumnHeader => $"Start Depth ({LengthUnit})";
    
    public string EndDepthColumnHeader => $"End Depth ({LengthUnit})";
    
    public string P10ColumnHeader => $"P10 ({InverseLengthUnitLabel})";
    
    public string P32TableColumnHeader => $"P32 ({InverseLengthUnitLabel})";
    
    public bool IsP32DefineIntervalsMode => Mode == DFNBaecherWizardDefineIntervalsMode.P32;

    public bool isResizable => true;
    
    public double DialogWidth => 748;
    
    public double DialogHeight => 748;

    /// <summary>
    /// Same bounds check as _updateEstimatedP32, so the hint names the same traverse the estimate
    /// used.
    /// </summary>
    private string? _getBoreholeNameOrNull()
    {
        if (SelectedEstimatingScanlineIndexInternal >= 0 && SelectedEstimatingScanlineIndexInternal < ScanlineNamesWithIntervals.Count)
            return ScanlineNamesWithIntervals[SelectedEstimatingScanlineIndexInternal];
        return null;
    }

    public string? _getSelectedZoneNameOrNull()
    {
        if (SelectedEstimatingScanlineZoneIndexInternal >= 0 && SelectedEstimatingScanlineZoneIndexInternal < SelectedZoneNames.Count)
            return SelectedZoneNames[SelectedEstimatingScanlineZoneIndexInternal];
        return null;
    }

    // Report the used textbox text as hint text (borehole and zone used for estimating P32):
    
    public string GetHintText()
    {
        // Examples: "Zone 2 (BH1)" for a selected zone; a missing name renders as empty inside the
        // text; when both names are missing, the result falls through to "".
        var op = SelectedP32DefinedByInternal;

        if (op.Option == P32DefinedByOptions.SelectedZone)
        {
            string? boreholeName = _getBoreholeNameOrNull();
            string? zoneName = _getSelectedZoneNameOrNull();

            if (boreholeName != null || zoneName != null)
                return $"{zoneName} ({boreholeName})";
        }
        else if (op.Option == P32DefinedByOptions.AverageOfZonesOneBorehole)
        {
            string? boreholeName = _getBoreholeNameOrNull();

            return $"Average of zones ({boreholeName})";
        }
        else if (op.Option == P32DefinedByOptions.AverageOfZonesAllBoreholes)
        {
            return "Average of all traverse zones";
        }

        // Fallback for other options or when names are unavailable:

        return "";
    }

    // Encapsulated plot-specific stuff

    private class PlotViewport
    {
        /// <summary>
        /// Drawing surface owned by this helper; its content is what the dialog hosts through
        /// ViewportControl.
        /// </summary>
        private DipsViewport _viewport;

        public object Control => _viewport.Content;

        // Resolve a theme SolidColorBrush to System.Drawing.Color for the LDViewport pipeline,
        // falling back to the supplied default if the key is missing (e.g. unit-test / headless runs).
        private static Color _themeBrushColor(string key, Color fallback)
        {
            try
            {
                // A missing key or a brush that is not a SolidColorBrush also gives the fallback
                // colour.
                if (System.Windows.Application.Current?.Resources[key] is System.Windows.Media.SolidColorBrush brush)
                {
                    var c = brush.Color;
                    return Color.FromArgb(c.A, c.R, c.G, c.B);
                }
            }
            catch { /* tests may not have a live Application */ }
            return fallback;
        }

        private DFNBaecherWizardDefineIntervalsVM _vm;
        
        private readonly DipsUnitsVM _unitsVm;

        /// <summary>
        /// Matches the static limiters on DFNScanlineIntervalVM: returns whether the depth was
        /// limited and gives the allowed depth in newValue.
        /// </summary>
        private delegate bool LimitDepthDelegate(DFNScanlineVM scanline, int intervalIndex, double startValue, out double newValue);
        
        private enum MovingDepth
        {
            None,
            Start,
            End,
        }
        
        /// <summary>
        /// Shared by the start and end markers drawn in one frame, so only one of them can be
        /// dragged at a time.
        /// </summary>
        private MovingDepth _movingDepth = MovingDepth.None;
        
        // Vector2 struct does not support a default null state, so track it manually with _movingDepth == None
        private Vector2 _movingDepthStartPos = Vector2.Zero;

        public PlotViewport(Project project, DFNBaecherWizardDefineIntervalsVM vm)
        {
            _unitsVm = project.UnitsVM;
            _vm = vm;
            _viewport = new DipsViewport();
            // All drawing and mouse handling happen in the Render callback; this class has no
            // other entry point.
            _viewport.Render += _onPlotRender;
        }

        private void _onPlotRender(Drawer drawer, float deltaSec)
        {
            drawer.Begin2D();

            // With the depth test off, later draw calls appear over earlier ones, so markers drawn
            // last sit on top of the curves.
            RLGL2.rlDisableDepthTest();

            // Theme colors plainly indexed off the active *Theme resource dictionary.
            System.Drawing.Color themeBg = _themeBrushColor("ProgramThemeColor",  Color.White);
            System.Drawing.Color themeBorder = _themeBrushColor("ProgramBorderColor", Color.FromArgb(100, 30, 30, 30));
            System.Drawing.Color themeText = _themeBrushColor("ProgramTextColor",   Color.Black);
            // Grid lines are the border colour made slightly more opaque: the fallback alpha of
            // 100 becomes 128, capped at 255.
            System.Drawing.Color gridLineColor = Color.FromArgb(Math.Min(255, themeBorder.A + 28),
                                                                themeBorder.R, themeBorder.G, themeBorder.B);

            drawer.ClearBackground(themeBg);

            var currentScanlineRow = _vm.SelectedScanlineUndoRedo;

            // Draw current scanline row distribution as a plot:
            if (currentScanlineRow == null)
                return;

            int w = _viewport.Width;
            int h = _viewport.Height;

            // Poles are sorted by depth and drawn with x as their rank and y as their depth, so
            // the curve rises steadily down the plot.
            var poles = currentScanlineRow.Poles
                .Where(p => p.Distance.HasValue)
                .OrderBy(p => p.Distance.Value).ToList();
            
            var poleDepths = poles.Select(p => p.Distance!.Value).ToList();

            // Canonical SI metres (start..end extent); borehole may not start at 0 - viewport uses global extent
            double Disp(double siMeters) => DfnSiLength.ToProject(siMeters, _unitsVm);

            // Depth axis range. Example: poles at 12.4 to 57.8 with extent end 60.3 give min 12
            // and range ceil(48.3) = 49. Without poles, the extent start and the rounded-up length
            // are used.
            double minDepthM, rangeDepthM;
            if (poleDepths.Count > 0)
            {
                minDepthM = Math.Floor(poleDepths.Min());
                rangeDepthM = Math.Ceiling(Math.Max(currentScanlineRow.DepthExtentEnd - minDepthM, 1e-9));
            }
            else
            {
                minDepthM = currentScanlineRow.DepthExtentStart;
                rangeDepthM = Math.Ceiling(currentScanlineRow.Length);
            }

            // A zero range would make every later depth weight divide by zero, so it is forced to
            // 1.
            if (rangeDepthM < 1e-9)
                rangeDepthM = 1;

            int textHeight = 16;
            
            // Compute text widths and offsets:
            // For simplicity, just use the larger of the two value's widths, as long as the plot margin can accommodate it properly.
            int maxDepthAbsolute = Math.Max(Math.Abs((int)Math.Ceiling(Disp(minDepthM))), Math.Abs((int)Math.Ceiling(Disp(currentScanlineRow.DepthExtentEnd))));
            // The wider of the first and last depth labels, in display units, sets the left margin
            // so that tick labels fit.
            int textDepthWidth = (int)drawer.MeasureText($"{maxDepthAbsolute}", textHeight).X;
            
            int plotMarginWidth = textDepthWidth + 40;
            // Room for two text lines plus 15 pixels: 16 * 2 + 15 = 47 pixels at top and bottom.
            int plotMarginHeight = textHeight * 2 + 15;
            
            string headerText = $"Depth ({_unitsVm.LengthUnitDefinition.Unit})";
            Vector2 headerSize = drawer.MeasureText(headerText, textHeight);
            // The axis title is rotated -90 degrees and centred at x = 20, halfway down the view;
            // the second title is centred along the top.
            drawer.DrawTextEx(headerSize.X / 2.0f, headerSize.Y / 2.0f, 20, h / 2, textHeight, headerText, -90.0f, themeText);
            
            string headertextHeightText = "Cumulative Fracture Intensity";
            Vector2 headerSizeYText = drawer.MeasureText(headertextHeightText, textHeight);
            drawer.DrawTextEx(headerSizeYText.X / 2.0f, headerSizeYText.Y / 2.0f,
                w / 2, 20, textHeight, headertextHeightText, 0.0f, themeText);

            // Plot area inside the margins
            Rectangle plotBounds = new Rectangle
            {
                X = plotMarginWidth,
                Y = plotMarginHeight,
                Width = w - plotMarginWidth * 2,
                Height = h - plotMarginHeight * 2,
            };
            // The plot area is inset by the margins on both sides, so the right and bottom margins
            // mirror the left and top.
            drawer.DrawRect(new Vector2(plotBounds.X, plotBounds.Y), new Vector2(plotBounds.X + plotBounds.Width, plotBounds.Y + plotBounds.Height), DrawMode.Outline, themeBorder);

            // Left and top axis lines
            drawer.DrawLine2D(new Vector2(plotBounds.X, plotBounds.Y), new Vector2(plotBounds.X, plotBounds.Y) + Vector2.Down * plotBounds.Height, themeBorder);
            drawer.DrawLine2D(new Vector2(plotBounds.X, plotBounds.Y), new Vector2(plotBounds.X, plotBounds.Y) + Vector2.Right * plotBounds.Width, themeBorder);

            int maxVerticalTicks = 30;
            // Example: a 600-pixel-high view gives 20 ticks; with a range of 49 the step is
            // round(2.45) = 2, and the step never falls below 1.
            int verticalTickCount = h / maxVerticalTicks;
            double yDelta = Math.Round(rangeDepthM / verticalTickCount);
            yDelta = Math.Max(yDelta, 1);
            for (double i = 0; i < rangeDepthM;)
            {
                double weight = i / rangeDepthM;
                float yPos = (float)(plotBounds.Y + plotBounds.Height * weight);
                // Labels show depth converted to project units and rounded up to an integer.
                string text = $"{(int)System.Math.Ceiling(Disp(minDepthM + i))}";
                // A tick label that would overlap the bottom edge stops the loop, since the end
                // depth label is drawn separately there.
                if (yPos + textHeight + 3.0f > plotBounds.Y + plotBounds.Height)
                {
                    break;
                }

                // Draw a horizontal grid line and the depth label for each tick
                drawer.DrawLine2D(new Vector2(plotBounds.X - 2, yPos), new Vector2(plotBounds.X + plotBounds.Width, yPos), gridLineColor);
                Vector2 textSize = drawer.MeasureText(text, textHeight);
                drawer.DrawText(plotBounds.X - textSize.X - 4, yPos - textSize.Y / 2.0f, textHeight, text, themeText);
                i += yDelta;
            }
            {
                // Draw the end depth label last
                string text = $"{(int)System.Math.Ceiling(Disp(currentScanlineRow.DepthExtentEnd))}";
                Vector2 textSize = drawer.MeasureText(text, textHeight);
                drawer.DrawText(plotBounds.X - textSize.X - 4,
                                plotBounds.Y + plotBounds.Height - textSize.Y / 2.0f,
                                textHeight, text, themeText);
            }

            // Minimum pixel spacing of the pole ticks. Example: w = 700 with a label width of 20
            // gives max(35, 50) + 10 = 60, so 11 ticks; 100 poles then give one label every 9
            // poles.
            int maxHorizTicks = Math.Max(w / textDepthWidth, 50) + 10;
            int horizTickCount = w / maxHorizTicks;
            {
                int poleCount = poles.Count;
                int tickDelta = Math.Max(poleCount / horizTickCount, 1);
                tickDelta = Math.Max(tickDelta, 1);
                for (int i = 0; i < poleCount;)
                {
                    // A single pole is centred horizontally instead of using a zero-length
                    // divisor.
                    float weight = poleCount > 1 ? (float)i / (poleCount - 1) : 0.5f;
                    float xPos = (float)(plotBounds.X + plotBounds.Width * weight);
                    // Pole index text
                    string pText = $"{i + 1}";
                    Vector2 textSize = drawer.MeasureText(pText, textHeight);
                    if (xPos + textSize.X + 3.0f > plotBounds.X + plotBounds.Width)
                    {
                        break;
                    }

                    // Draw line
                    drawer.DrawLine2D(new Vector2(xPos, plotBounds.Y + 2), new Vector2(xPos, plotBounds.Y + plotBounds.Height), gridLineColor);
                    drawer.DrawText(xPos - (textSize.X / 2.0f), plotBounds.Y - textSize.Y - 2, textHeight, pText, themeText);

                    i += tickDelta;
                }
                // Last value of text
                {
                    // The pole count is always written at the right edge, matching the last point
                    // of the curve.
                    string text = $"{poleCount}";
                    Vector2 textSize = drawer.MeasureText(text, textHeight);
                    drawer.DrawText(plotBounds.X + plotBounds.Width - textSize.X / 2.0f, plotBounds.Y - textSize.Y - 2, textHeight, text, themeText);
                }
            }

            // For each pole intersect, compute its position in the plot and draw a line from the previous pole intersect to the next one
            int pointCount = poles.Count;

            // One point per pole: x from its rank, y from its depth, with the weight clamped to
            // 0..1. Example: a pole at 36.5 with min 12 and range 49 has weight 0.5 and lands
            // halfway down the plot.
            List<(double, Vector2)> polyline = new List<(double, Vector2)>(pointCount);
            for (int i = 0; i < pointCount; i++)
            {
                var p = poles[i];
                float weight = (float)((p.Distance!.Value - minDepthM) / rangeDepthM);
                float finalWeight = weight < 0 ? 0 : weight > 1 ? 1 : weight;
                float weightX = pointCount > 1 ? (float)i / (pointCount - 1) : 0.5f;
                float x = plotBounds.X + plotBounds.Width * weightX;
                float y = plotBounds.Y + plotBounds.Height * finalWeight;
                polyline.Add((p.Distance!.Value, new Vector2(x, y)));
            }

            for (int i = 0; i < polyline.Count - 1; i++)
            {
                var p1 = polyline[i].Item2;
                var p2 = polyline[i+1].Item2;
                drawer.DrawLine2D(p1, p2, System.Drawing.Color.Blue, 2.0f);
            }

            // Compute the overlap between the selected interval and the polyline and draw that separately in green
            int selectedIntervalIndex = _vm.SelectedScanlineIntervalIndexUndoRedo;
            // The selected zone's part of the curve is redrawn in green over the blue line.
            if (selectedIntervalIndex >= 0 && selectedIntervalIndex < currentScanlineRow.Intervals.Count)
            {
                var intervalVm = currentScanlineRow.Intervals[selectedIntervalIndex];

                var overlapPart = _getSelectedPartOfPolyline(polyline, intervalVm);

                for (int i = 0; i < overlapPart.Count - 1; i++)
                {
                    var p1 = overlapPart[i].Item2;
                    var p2 = overlapPart[i+1].Item2;
                    drawer.DrawLine2D(p1, p2, System.Drawing.Color.DarkSeaGreen, 2.0f);
                }
            }

            // Draw rectangles that represent the intervals
            System.Drawing.Color defaultIntervalBoxColor = System.Drawing.Color.Red;
            // Zones other than the selected one get fixed red markers at their start and end
            // depths.
            for (int i = 0; i < currentScanlineRow.Intervals.Count; i++)
            {
                // Skip the selected one, it is drawn as a movable marker below
                if (i == selectedIntervalIndex)
                    continue;

                DFNScanlineIntervalVM intervalVm = currentScanlineRow.Intervals[i];

                System.Drawing.Color boxColor = defaultIntervalBoxColor;

                // Draw start pole if applicable

                var pi1 = _findPoleSegmentByDepth(polyline, intervalVm.DepthStartInternal);
                // Interpolates between the two neighbouring poles found for the depth, so the
                // marker lies on the curve even between poles.
                var intervalStart = (pi1.end - pi1.start) * pi1.weight + pi1.start;
                _drawRectFromCenter(drawer, intervalStart, boxColor);

                // Draw end pole:

                var pi2 = _findPoleSegmentByDepth(polyline, intervalVm.DepthEndInternal);
                var intervalEnd = (pi2.end - pi2.start) * pi2.weight + pi2.start;
                _drawRectFromCenter(drawer, intervalEnd, boxColor);
            }
            
            // If there is currently a selected scanline interval, draw a movable interval depth marker for it
            if (selectedIntervalIndex >= 0 && selectedIntervalIndex < currentScanlineRow.Intervals.Count)
            {
                // Start depth
                _drawAndDoInputForMovingDepthRect(drawer, polyline, MovingDepth.Start, currentScanlineRow, selectedIntervalIndex);
                
                // End depth
                _drawAndDoInputForMovingDepthRect(drawer, polyline, MovingDepth.End, currentScanlineRow, selectedIntervalIndex);
            }

            drawer.End2D();
        }

        /// <summary>
        /// Draw a depth marker for one interval and let the user drag it. The dragged depth is limited by the
        /// view-model so that intervals do not overlap each other.
        ///
        /// Note: This method may modify the interval's DepthStart/DepthEnd values when the drag ends.
        /// </summary>
        private void _drawAndDoInputForMovingDepthRect(Drawer drawer, List<(double depth, Vector2 pos)> polyline, MovingDepth movingDepth, DFNScanlineVM scanline, int intervalIndex)
        {
            if (movingDepth == MovingDepth.None)
                return;

            if (intervalIndex < 0 || intervalIndex >= scanline.Intervals.Count)
                return;

            var intervalVm = scanline.Intervals[intervalIndex];

            // Each call handles one marker; the caller runs it once for the start and once for the
            // end of the selected zone.
            double depthValue = movingDepth == MovingDepth.Start ? intervalVm.DepthStartInternal : intervalVm.DepthEndInternal;
            
            var pir = _findPoleSegmentByDepth(polyline, depthValue);
            Vector2 point = (pir.end - pir.start) * pir.weight + pir.start;
            var pmr = _drawRectFromCenter(drawer, point, Color.Green);
                
            // Allow the user to move start and end intervals

            Vector2 mousePos = drawer.InputManager.GetMousePosition();
            // Hover and the press that starts a drag are recognised only while no drag is in
            // progress, so the other marker cannot be grabbed during a drag.
            if (_movingDepth == MovingDepth.None && Utils.PointInsideRect(mousePos, new Vector2(pmr.X, pmr.Y), new Vector2(pmr.Width, pmr.Height)))
            {
                _drawRectFromCenter(drawer, point, Color.Yellow);
                if (drawer.InputManager.IsMouseJustDown(MouseButton.Left))
                {
                    _movingDepth = movingDepth;
                    _movingDepthStartPos = mousePos;
                }
            }

            // Moving a depth rectangle?

            if (_movingDepth == movingDepth)
            {
                // The interval's depth is not changed until release, so point is recomputed from
                // the original depth every frame and the total mouse offset since the press is
                // added to it.
                Vector2 mouseDelta = mousePos - _movingDepthStartPos;
                Vector2 pos = point + mouseDelta;

                // On the poly line in the plot, find the closest point we can clamp to.

                var closestData = _findPoleSegmentByPoint(polyline, pos);

                // Make the depth rectangle not go past other depth limits, so snap to the intervals.
                // For example, the minimum for the End depth rectangle should be the snapped position for the Start depth rectangle.
                // And the maximum for the Start depth rectangle should be the snapped position for the End depth rectangle.

                LimitDepthDelegate limitDepthDelegate;
                if (movingDepth == MovingDepth.Start)
                    limitDepthDelegate = DFNScanlineIntervalVM.LimitDepthStart;
                else
                    limitDepthDelegate = DFNScanlineIntervalVM.LimitDepthEnd;

                // Do the limiting by retrieving new limited depth values from the view-model and then moving the point to match.
                bool limited = limitDepthDelegate.Invoke(scanline, intervalIndex, closestData.depth, out double newDepth);
                if (limited && Math.Abs(closestData.depth - newDepth) > 0.001)
                {
                    var pJumpResult = _findPoleSegmentByDepth(polyline, newDepth);
                    var newPos = (pJumpResult.end - pJumpResult.start) * pJumpResult.weight + pJumpResult.start;
                    closestData.depth = newDepth;
                    closestData.pos = newPos;
                }
                    
                // Draw the depth line text
                string depthLineText = $"Depth {DfnSiLength.ToProject(closestData.depth, _unitsVm):F2} {_unitsVm.LengthUnitDefinition.Unit}";

                Vector2 textSize = drawer.MeasureText(depthLineText, 16);
                drawer.DrawText(closestData.pos.X - textSize.X / 2.0f, closestData.pos.Y - 30, 16, depthLineText, Color.Black);
                
                // Keep the rect near it for interactions
                _drawRectFromCenter(drawer, closestData.pos, Color.Yellow);

                // If the left mouse button is no longer down, commit the moved depth
                if (!drawer.InputManager.IsMouseDown(MouseButton.Left))
                {
                    // The depth is written once, on release, through the UndoRedo setter, so a
                    // drag is recorded as one change rather than one per frame.
                    if (_movingDepth == MovingDepth.Start)
                    {
                        intervalVm.DepthStartUndoRedo = closestData.depth;
                    }
                    else
                    {
                        intervalVm.DepthEndUndoRedo = closestData.depth;
                    }
                    
                    // Clearing the state ends the drag so either marker can be grabbed again.
                    _movingDepth = MovingDepth.None;
                }
            }
        }
        
        /// <summary>
        /// Builds the green overlay: the interpolated point at the zone start, every pole strictly
        /// inside the zone, then the interpolated point at the zone end. With poles at 10, 20, 30
        /// and 40 and a zone of 15 to 35, it yields points at 15, 20, 30 and 35.
        /// </summary>
        private List<(double depth, Vector2 pos)> _getSelectedPartOfPolyline(List<(double depth, Vector2 pos)> polyline, DFNScanlineIntervalVM interval)
        {
            // Compute prefix of polyline to slice:
            var polylineToSlice = new List<(double depth, Vector2 pos)>();

            // With fewer than two points there is no segment to interpolate on, so an empty
            // overlay is returned.
            if (polyline.Count < 2)
                return polylineToSlice; // Not enough poles for segmentation

            // Prefix polyline until we match the start depth of interval:
            double startDepth = interval.DepthStartInternal;

            var startPoleIntervalResult = _findPoleSegmentByDepth(polyline, startDepth);
            var startPoleInterval = startPoleIntervalResult.start + (startPoleIntervalResult.end - startPoleIntervalResult.start) * startPoleIntervalResult.weight;
            polylineToSlice.Add((startDepth, startPoleInterval));

            // Render all depths between start and end, including poles on the line for those depths:
            double endDepth = interval.DepthEndInternal;

            foreach (var pole in polyline)
            {
                if (pole.depth > startDepth && pole.depth < endDepth)
                    polylineToSlice.Add(pole);
            }
            
            // Add end depth pole:

            var endPoleIntervalResult = _findPoleSegmentByDepth(polyline, endDepth);
            var endPoleInterval = endPoleIntervalResult.start + (endPoleIntervalResult.end - endPoleIntervalResult.start) * endPoleIntervalResult.weight;
            polylineToSlice.Add((endDepth, endPoleInterval));

            return polylineToSlice;
        }
        
        // Find the segment of the polyline closest to the specified point by projecting the point onto each segment,
        // and return the interpolated depth and the projected point.
        private (double depth, Vector2 pos) _findPoleSegmentByPoint(List<(double depth, Vector2 pos)> polyline, Vector2 point)
        {
            // With no points the origin is returned at depth 0; with one point that point is
            // returned.
            if (polyline.Count == 0)
                return (0, Vector2.Zero);
            if (polyline.Count == 1)
                return (polyline[0].depth, polyline[0].pos);

            float closest = float.MaxValue;
            double bestDepth = polyline[0].depth;
            Vector2 bestPos = polyline[0].pos;

            for (int i = 0; i < polyline.Count - 1; ++i)
            {
                var p1 = polyline[i].pos;
                var p2 = polyline[i + 1].pos;
                double d1 = polyline[i].depth;
                double d2 = polyline[i + 1].depth;

                Vector2 delta   = p2 - p1;
                Vector2 toPoint = point - p1;

                float lenSq = delta.X * delta.X + delta.Y * delta.Y;
                // Fraction along the segment of the point's projection, clamped to 0..1; a segment
                // of zero length uses its start point.
                float t = lenSq < 1e-12f ? 0f : Math.Max(0, Math.Min(1, (toPoint.X * delta.X + toPoint.Y * delta.Y) / lenSq));

                Vector2 proj = p1 + delta * t;
                float dx = point.X - proj.X, dy = point.Y - proj.Y;
                float distSq = dx * dx + dy * dy;

                if (distSq < closest)
                {
                    closest = distSq;
                    // Depth is interpolated with the same fraction, so a projection a quarter of
                    // the way from depth 20 to depth 30 gives 22.5.
                    bestDepth = d1 + (d2 - d1) * t;
                    bestPos   = proj;
                }
            }
            return (bestDepth, bestPos);
        }

        /// <summary>
        /// Returns the two points bracketing a depth and the fraction between them. Example: depths
        /// [10, 20, 30] with depth 25 give the 20 and 30 points and weight 0.5. Depths outside the
        /// range use the first or last segment with a weight below 0 or above 1, and equal depths
        /// give weight 0.
        /// </summary>
        private (Vector2 start, Vector2 end, float weight) _findPoleSegmentByDepth(
            List<(double depth, Vector2 pos)> poles,
            double depth)
        {
            if (poles.Count == 0)
                return (Vector2.Zero, Vector2.Zero, 0f);
            if (poles.Count == 1)
                return (poles[0].pos, poles[0].pos, 0f);

            // Binary search: find the index i such that poles[i].depth <= depth < poles[i+1].depth
            // After the loop, hi == lo+1 and depth lies in [poles[lo].depth, poles[hi].depth).
            int lo = 0, hi = poles.Count - 1;
            // Keeps lo at or below the depth and hi above it, ending with adjacent indices; the
            // list must be sorted by depth for this to hold.
            while (lo < hi - 1)
            {
                int mid = (lo + hi) / 2;
                if (poles[mid].depth <= depth)
                    lo = mid;
                else
                    hi = mid;
            }

            var pA = poles[lo];
            var pB = poles[hi];

            double span = pB.depth - pA.depth;
            float weight = span > 0 ? (float)((depth - pA.depth) / span) : 0f;
            return (pA.pos, pB.pos, weight);
        }
        
        private Rectangle _drawRectFromCenter(Drawer drawer, Vector2 center, Color color)
        {
            // Half-size, so each marker is 10 by 10 pixels centred on the point.
            const float rectSize = 5;
            var rect = new Rectangle
            {
                X = center.X - rectSize,
                Y = center.Y - rectSize,
                Width = rectSize * 2,
                Height = rectSize * 2,
            };
            
            drawer.DrawRect(rect.X, rect.Y, rect.Width, rect.Height, color, DrawMode.Filled);
            drawer.DrawRect(rect.X, rect.Y, rect.Width, rect.Height, Color.Black, DrawMode.Outline); // Just line to dim it slightly
            // The rectangle is returned so callers can hit-test the mouse against the marker.
            return rect;
        }
    }

    /// <summary>
    /// One option for how the P32 estimate is defined, with its display label.
    /// </summary>
    public class P32DefinedBy
    {
        /// <summary>
        /// Text shown in the P32 option combo.
        /// </summary>
        public string Label { get; }
        /// <summary>
        /// Value compared by _updateEstimatedP32, the combo visibility properties and GetHintText.
        /// </summary>
        public P32DefinedByOptions Option { get; }

        public P32DefinedBy(string label, P32DefinedByOptions option)
        {
            Label = label;
            Option = option;
        }
    }

    /// <summary>
    /// Selects which zones feed the P32 estimate: one zone, all zones of one traverse, or all zones
    /// of all traverses.
    /// </summary>
    public enum P32DefinedByOptions
    {
        SelectedZone,
        AverageOfZonesOneBorehole,
        AverageOfZonesAllBoreholes
    }
}
