/*
 * Backs a dialog that edits a wrapped freehand set window built from two polygons, each held by
 * its own temporary entity. Name and color are stored on the primary entity and the wrap flag on
 * the secondary window, so edits change those entities at once. A polygon changes either by
 * drawing, which puts its entity in add mode until the Added event reports back, or through a
 * coordinate grid that is shown and read in the current orientation convention. OK packs
 * everything into one SetWindowEntityInfo and validates it before closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;

using DipsProject.ViewModels.EntityViewModels;

using DipsProject.Validators;

using LORRAVIA.CommonCode;

using TrendPlunge = DipsAPI.TrendPlunge;
using FreehandWindow = DipsData.FeatureAnalysis.FreehandWindow;

namespace DipsProject.ViewModels;

public partial class FreehandSetWindowDialogVM : DialogViewModelBase, IOkCancelDialogViewModel {

    /// <summary>
    /// The entities are edited in place, and nameValidator tells whether a candidate name is free.
    /// </summary>
    public FreehandSetWindowDialogVM(TempWindowEntity primaryEnt, TempWindowEntity secondaryEnt, SetStatisticsSettings settings, DynamicValue<eOrientationConvention> convention, Func<string, bool> nameValidator) {
        this.primaryEnt = primaryEnt;
        this.secondaryEnt = secondaryEnt;
        this._convention = convention;
        SetStatistics = new SetStatisticsVM(settings);
        IsNameUniqueFunc = nameValidator;
        showHelpButton = true;
    }

    public override string DefaultTitle => "Edit Freehand Set Window";

    private readonly DynamicValue<eOrientationConvention> _convention;

    private TempWindowEntity primaryEnt { get; }

    private TempWindowEntity secondaryEnt { get; }

    public FreehandWindow PrimaryWindow => (FreehandWindow)primaryEnt.Window;

    public FreehandWindow SecondaryWindow => (FreehandWindow)secondaryEnt.Window;

    public Func<string, bool> IsNameUniqueFunc { get; }

    /// <summary>
    /// Vertices are stored in radians and become angle values, so a trend of π/2 becomes a 90°
    /// AngleData. Each window keeps its own wrap flag.
    /// </summary>
    public SetWindowEntityInfo GetModel() {
        return new SetWindowEntityInfo {
            Color = EntityColor,
            SetWindowType = eSetWindowType.WrappedFreehand,
            WrappedFreehandSetWindow = new WrappedFreehandWindow {
                ID = Name,
                PrimaryWindow = new() {
                    Polygon = PrimaryWindow.Polygon.Select(tp => new TrendPlunge() {
                        Trend = AngleData.FromRadians(tp.Trend),
                        Plunge = AngleData.FromRadians(tp.Plunge)
                    }).ToList(),
                    IsWrapped = PrimaryWindow.IsWrapped,
                },
                SecondaryWindow = new() {
                    Polygon = SecondaryWindow.Polygon.Select(tp => new TrendPlunge() {
                        Trend = AngleData.FromRadians(tp.Trend),
                        Plunge = AngleData.FromRadians(tp.Plunge)
                    }).ToList(),
                    IsWrapped = SecondaryWindow.IsWrapped,
                }
            },
            StatisticsSettings = SetStatistics.GetModel()
        };
    }

    /// <summary>
    /// The dialog only closes on a name that passes its check and a valid model; otherwise the
    /// name's error or all validation messages are shown together and the dialog stays open.
    /// </summary>
    public override void OkayAction() {
        // Validation runs even when the name is rejected. The name error still wins because of the
        // null-coalescing order.
        var validationResult = SetWindowEntityInfoValidator.Instance.Validate(GetModel());
        OkayUnless(RenameDialogVM.NameError(Name, IsNameUniqueFunc) ?? ErrorsOf(validationResult));
    }

    public string Name {
        get => primaryEnt.EntityID;
        set => SetProperty(primaryEnt.EntityID, value, primaryEnt, (m, a) => { primaryEnt.EntityID = a; });
    }

    public Color EntityColor {
        get => primaryEnt.Color;
        set => SetProperty(primaryEnt.Color, value, primaryEnt, (m, a) => m.Color = a);
    }

    /// <summary>
    /// Only the secondary window's flag is read and written here. The primary window's flag reaches
    /// the model unchanged.
    /// </summary>
    public bool IsWrapped {
        get => SecondaryWindow.IsWrapped;
        set {
            if (SecondaryWindow.IsWrapped != value) {
                // The window is replaced, keeping the polygon but taking the new flag. Notice is
                // raised only on a real change.
                secondaryEnt.Window = new FreehandWindow(SecondaryWindow.Polygon, value);
                OnPropertyChanged(nameof(IsWrapped));
            }
        }
    }

    /// <summary>
    /// Blocks commands until drawing finishes. The one-shot handler then restores idle mode and
    /// reenables commands whether or not drawing succeeded.
    /// </summary>
    private void Draw(TempWindowEntity ent) {
        AllowCommand = false;
        ent.DrawingStarted?.Invoke();
        ent.EntityMode = eEntityMode.Add;
        // Declared first so the lambda can unsubscribe itself, which stops a later drawing from
        // firing it again.
        Action<bool>? handler = null;
        handler = (bool success) => {
            ent.EntityMode = eEntityMode.Idle;
            ent.Added -= handler;
            if (!success) {
                // A failed drawing leaves an empty, unwrapped polygon, not the previous one.
                ent.Window = new FreehandWindow(new List<DipsData.BearingData.TrendPlunge>(), false);
            }
            AllowCommand = true;
        };
        ent.Added += handler;
    }

    /// <summary>
    /// Whole-grid check for the coordinate dialog. Rows are converted to trend and plunge, the
    /// polygon is validated, and a failure is shown in a message box before false is returned.
    /// </summary>
    private bool EditCoordinatesValidator(CoordinateDataGridVM gridVM) { 
        List<TrendPlunge> tps = [];
        for (var r = 0; r < gridVM.RowCount; r++) {
            // Rows with an empty cell are skipped, as the closing handler drops them.
            if (gridVM.GetData(r, 0) is not double orient1 || gridVM.GetData(r, 1) is not double orient2) {
                continue;
            }
            var tpRad = SphericalConverter.ConvertToTrendPlunge(orient1, orient2, _convention.Value);
            var tp = TrendPlunge.FromRadianTrendPlunge(tpRad.Trend, tpRad.Plunge);
            tps.Add(tp);
        }
        var wVal = TrendPlungePolygonValidator.Instance.Validate(tps);
        if (!wVal.IsValid) {
            dialogLauncher.ShowErrorMessageBox("Edit Coordinates", wVal.ToString());
        }
        return wVal.IsValid;
    }

    /// <summary>
    /// Does nothing unless the entity holds a freehand window. The entity stays in edit mode until
    /// the dialog closes.
    /// </summary>
    private void EditCoordinates(TempWindowEntity ent) {
        if (ent.Window is FreehandWindow window) {
            ent.EntityMode = eEntityMode.Edit;

            var (label1, label2) = SphericalConverter.GetLabels(_convention.Value);
            var isAzimuthFirst = SphericalConverter.IsAzimuthFirstCoordinate(_convention.Value);
            var dict = new Dictionary<ColumnHeader, string> {
                [new ColumnHeader(label1, DipsAPI.UnitDefinition.AngleDegree.Unit ?? string.Empty, true, typeof(double))] = "Orient1",
                [new ColumnHeader(label2, DipsAPI.UnitDefinition.AngleDegree.Unit ?? string.Empty, true, typeof(double))] = "Orient2",
            };
            EditCoordinatesDialogVM vm = new(
                    dict.Keys.ToList(),
                    (window.Polygon ?? new List<DipsData.BearingData.TrendPlunge>()).Select(r => {
                        var tp = SphericalConverter.ConvertFromTrendPlunge(r, _convention.Value);
                        return (IList)new double[] { Math.Round(tp.Item1, FPAngle.NumberOfDegreeDecimalPlaces), Math.Round(tp.Item2, FPAngle.NumberOfDegreeDecimalPlaces) };
                    }).ToList(),
                    EditCoordinatesValidator);

            // The cell check picks its rule by column: the compass trend rule for the azimuth
            // column and the lower-hemisphere plunge rule for the other column.
            vm.GridVM.CellValidator = (col, row) => {
                double val = (double)vm.GridVM.GetData(row, col)!;
                // With azimuth first, Orient1 gives true == true and takes the trend rule, while
                // Orient2 takes the plunge rule. With azimuth second the two columns swap rules.
                var res = (dict[col] == "Orient1") == isAzimuthFirst ? CompassTrendAngleValidator.Instance.Validate(AngleData.FromDegrees(val)) : LowerHemispherePlungeAngleValidator.Instance.Validate(AngleData.FromDegrees(val));
                return (res.IsValid, res.ToString());
            };
            vm.Closing += (o, e) => {
                // Only an accepted dialog yields a new window, which is handed to SourceEdited
                // rather than assigned here. Rows missing a value are dropped, and the result is
                // unwrapped.
                if (vm.DialogResult) {
                    var list = new List<DipsData.BearingData.TrendPlunge>();
                    for (var r = 0; r < vm.GridVM.RowCount; r++) {
                        var t = vm.GridVM.GetData(r, 0);
                        var p = vm.GridVM.GetData(r, 1);
                        if (t is not null && p is not null) {
                            var tp = SphericalConverter.ConvertToTrendPlunge((double)t, (double)p, _convention.Value);
                            list.Add(tp);
                        }
                    }
                    ent.SourceEdited?.Invoke(new FreehandWindow(list, false));
                }
                // Runs on cancel as well, so closing always ends edit mode.
                ent.EntityMode = eEntityMode.Idle;
            };
            dialogLauncher.ShowDialog(vm, true, true);
        }
    }

    /// <summary>
    /// The four commands route the same draw and edit logic to the primary or the secondary entity.
    /// </summary>
    [RelayCommand]
    public void DrawPrimaryWindow() {
        Draw(primaryEnt);
    }

    [RelayCommand]
    public void EditCoordinatesPrimaryWindow() {
        EditCoordinates(primaryEnt);
    }

    [RelayCommand]
    public void DrawSecondaryWindow() {
        Draw(secondaryEnt);
    }

    [RelayCommand]
    public void EditCoordinatesSecondaryWindow() {
        EditCoordinates(secondaryEnt);
    }

    private IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

    /// <summary>
    /// Cleared by Draw and set again by its completion handler.
    /// </summary>
    [ObservableProperty]
    private bool allowCommand = true;

    public SetStatisticsVM SetStatistics { get; set; }
}
