/*
 * Drives a dialog that edits the two poles of a plane intersection calculator entity and shows the
 * plane derived from them. Four angle view models hold the trends and plunges. Each degree change
 * is pushed to the entity's SourceEdited callback, after which ComputePlane recomputes the plane
 * and the validity flags are re-announced. Graphical edits come in through GraphicallyEdited and
 * are written into the angle view models with the push handlers detached, followed by the same
 * recompute. _plane is the shared state behind Plane.Bearing, IsPlaneValid and IsPlaneInvalid.
 */
using System;
using System.ComponentModel;
using CSharpFunctionalExtensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DipsAPI;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject.Validators;
using LORRAVIA.CommonCode;
using TrendPlunge = DipsAPI.TrendPlunge;
using Plane = DipsData.FeatureAnalysis.Plane;

namespace DipsProject.ViewModels;

public class PlaneLineIntersectionCalculatorDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
{
    #region Properties

    private readonly TempPlaneIntersectionCalculatorToolEntity ent;

    /// <summary>
    /// Holds None until ComputePlane runs. It stays None whenever the two poles yield no plane.
    /// </summary>
    private Maybe<Plane> _plane = Maybe<Plane>.None;

    #endregion

    #region Constructors

    public PlaneLineIntersectionCalculatorDialogVM(TempPlaneIntersectionCalculatorToolEntity ent, DynamicValue<eOrientationConvention> convention)
    {
        Trend1AngleVM = new AngleVM(ent.Model.Pole1.Trend, CompassTrendAngleValidator.Instance);
        Plunge1AngleVM = new AngleVM(ent.Model.Pole1.Plunge, UpperAndLowerHemispherePlungeAngleValidator.Instance);
        Trend2AngleVM = new AngleVM(ent.Model.Pole2.Trend, CompassTrendAngleValidator.Instance);
        Plunge2AngleVM = new AngleVM(ent.Model.Pole2.Plunge, UpperAndLowerHemispherePlungeAngleValidator.Instance);

        // Plane must exist before ComputePlane runs, because a successful computation writes into
        // Plane.Bearing. It starts at trend 0, plunge 0.
        Plane = new SphericalCoordinatesVM(new DipsData.BearingData.TrendPlunge(TrendBearing.ANGLE_0, PlungeBearing.ANGLE_0), convention, true, true);

        // Runs before ent is stored. This order works because ComputePlane reads only the angle
        // view models.
        ComputePlane();

        this.ent = ent;
        this.ent = ent;
        this.ent.GraphicallyEdited += OnGraphicallyEdited;

        Trend1AngleVM.PropertyChanged += OnSourceUpdated;
        Plunge1AngleVM.PropertyChanged += OnSourceUpdated;
        Trend2AngleVM.PropertyChanged += OnSourceUpdated;
        Plunge2AngleVM.PropertyChanged += OnSourceUpdated;

        showHelpButton = true;
    }

    #endregion

    #region Overrides

    //set the name of the dialog
    public override string DefaultTitle => "Plane Intersection Calculator";

    #endregion

    #region Public Properties

    public SphericalCoordinatesVM Plane { get; set; }

    public AngleVM Trend1AngleVM { get; }
    public AngleVM Plunge1AngleVM { get; }
    public AngleVM Trend2AngleVM { get; }
    public AngleVM Plunge2AngleVM { get; }

    #endregion

    #region Private Methods

    /// <summary>
    /// Both poles are passed in radians. When the result is None, Plane.Bearing is left as it was,
    /// so the displayed plane keeps its last value while IsPlaneInvalid is true.
    /// </summary>
    private void ComputePlane()
    {
        _plane = PlaneIntersectionCalculatorToolEntity.ComputePlane(new DipsData.BearingData.TrendPlunge(Trend1AngleVM.GetModel().AngleRadians, Plunge1AngleVM.GetModel().AngleRadians),
                                                                    new DipsData.BearingData.TrendPlunge(Trend2AngleVM.GetModel().AngleRadians, Plunge2AngleVM.GetModel().AngleRadians));
        if (_plane.HasValue)
        {
            Plane.Bearing = _plane.Value;
        }
    }

    /// <summary>
    /// Both flags are read from _plane without raising notifications, so every caller of
    /// ComputePlane raises PropertyChanged for them itself.
    /// </summary>
    public bool IsPlaneValid => _plane.HasValue;
    public bool IsPlaneInvalid => _plane.HasNoValue;

    #endregion

    //get the current state of the ViewModel, which is the model used to persist between dialogs
    //Used primarily for interchanging temp objects
    public PlaneIntersectionCalculatorToolEntityInfo GetModel()
    {
        // Color and visibility are copied from ent.Model rather than from the dialog. Only the
        // poles reflect what was edited here.
        return new PlaneIntersectionCalculatorToolEntityInfo()
        {
            Color = ent.Model.Color,
            IsVisible = ent.Model.IsVisible,
            Name = "Plane Intersection Calculator",
            Pole1 = new TrendPlunge
            {
                Trend = Trend1AngleVM.GetModel(),
                Plunge = Plunge1AngleVM.GetModel()
            },
            Pole2 = new TrendPlunge
            {
                Trend = Trend2AngleVM.GetModel(),
                Plunge = Plunge2AngleVM.GetModel()
            },
        };
    }

    #region Source Update Methods

    private void OnGraphicallyEdited((TrendPlunge Pole1, TrendPlunge Pole2) poles)
    {
        // Detaching the angle models' handlers while the poles are rewritten stops the graphical
        // edit from being sent back to the entity as a source edit.
        Trend1AngleVM.PropertyChanged -= OnSourceUpdated;
        Plunge1AngleVM.PropertyChanged -= OnSourceUpdated;
        Trend2AngleVM.PropertyChanged -= OnSourceUpdated;
        Plunge2AngleVM.PropertyChanged -= OnSourceUpdated;

        // The degrees are taken as given, with no convention conversion, unlike the pitch grid
        // dialog.
        Trend1AngleVM.AngleDegrees = poles.Pole1.Trend.Degrees;
        Plunge1AngleVM.AngleDegrees = poles.Pole1.Plunge.Degrees;
        Trend2AngleVM.AngleDegrees = poles.Pole2.Trend.Degrees;
        Plunge2AngleVM.AngleDegrees = poles.Pole2.Plunge.Degrees;
        // Safe to run while the handlers are detached, since ComputePlane writes only _plane and
        // Plane, never the angle view models.
        ComputePlane();
        Trend1AngleVM.PropertyChanged += OnSourceUpdated;
        Plunge1AngleVM.PropertyChanged += OnSourceUpdated;
        Trend2AngleVM.PropertyChanged += OnSourceUpdated;
        Plunge2AngleVM.PropertyChanged += OnSourceUpdated;
        OnPropertyChanged(nameof(IsPlaneInvalid));
        OnPropertyChanged(nameof(IsPlaneValid));
        OnPropertyChanged(nameof(IsPlaneInvalid));
    }

    private void OnSourceUpdated(object? sender, PropertyChangedEventArgs e)
    {
        // Only AngleDegrees changes count. Any other notification from the angle view models is
        // ignored.
        if (e.PropertyName == nameof(AngleVM.AngleDegrees))
        {
            // The entity receives the edited poles before the local plane is recomputed.
            ent.SourceEdited?.Invoke(GetModel());
            ComputePlane();
            OnPropertyChanged(nameof(IsPlaneValid));
            OnPropertyChanged(nameof(IsPlaneInvalid));
        }
    }
    #endregion

    /// <summary>
    /// Unhooks the entity event and all four angle handlers added in the constructor.
    /// </summary>
    public void Dispose()
    {
        ent.GraphicallyEdited -= OnGraphicallyEdited;

        Trend1AngleVM.PropertyChanged -= OnSourceUpdated;
        Plunge1AngleVM.PropertyChanged -= OnSourceUpdated;
        Trend2AngleVM.PropertyChanged -= OnSourceUpdated;
        Plunge2AngleVM.PropertyChanged -= OnSourceUpdated;
    }
}
