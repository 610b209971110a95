/*
 * Edits a circular set window held by a temporary entity and keeps the dialog's angle fields and
 * the drawn window in step in both directions. The constructor loads the window's normalized
 * center and its cone angle into three AngleVMs. It then listens to their changes and to the
 * entity's GraphicallyEdited event. Typing in a field rebuilds a CircularWindow and sends it out
 * through SourceEdited. A graphical edit writes the new angles back into the fields with the field
 * handlers detached, so nothing is sent back. Name and color write straight onto the entity,
 * GetModel packs the current state for the API, and Dispose drops every subscription.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Numerics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject.Validators;
using LORRAVIA.CommonCode;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using CircularWindow = DipsData.FeatureAnalysis.CircularWindow;

namespace DipsProject.ViewModels;

public class CircularSetWindowDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
{

    public CircularSetWindowDialogVM(TempWindowEntity ent, SetStatisticsSettings settings, DynamicValue<eOrientationConvention> convention, Func<string, bool> nameValidator)
    {
        this.ent = ent;
        // The constructor requires the entity to hold a CircularWindow; any other window type
        // makes this cast throw InvalidCastException.
        var window = (CircularWindow)ent.Window;
        // The center is passed through the same range normalization as in OnGraphicallyEdited, so
        // opening the dialog and dragging the window show a bearing in the same form.
        var circle = TrendPlunge.EnsureBearingValidRange(window.Center, false);
        CenterTrendAngleVM = new(AngleData.FromRadians(circle.Trend), CompassTrendAngleValidator.Instance);
        CenterPlungeAngleVM = new AngleVM(AngleData.FromRadians(circle.Plunge), LowerHemispherePlungeAngleValidator.Instance);
        ConeAngleVM = new(AngleData.FromRadians(window.ConeAngle), LowerHemispherePlungeAngleValidator.Instance);
        SetStatistics = new(settings);

        // Handlers are attached only after all three AngleVMs exist, because OnSourceUpdated reads
        // every one of them.
        CenterTrendAngleVM.PropertyChanged += OnSourceUpdated;
        CenterPlungeAngleVM.PropertyChanged += OnSourceUpdated;
        ConeAngleVM.PropertyChanged += OnSourceUpdated;
        // The entity keeps a reference to this handler, which is why Dispose must remove it.
        this.ent.GraphicallyEdited += OnGraphicallyEdited;
        IsNameUniqueFunc = nameValidator;

        showHelpButton = true;
    }

    public override string DefaultTitle => "Edit Circular Set Window";

    /// <summary>
    /// ID comes from Name, which reads the entity's EntityID, so a rename made in the dialog is
    /// already on the entity when this is built.
    /// </summary>
    public SetWindowEntityInfo GetModel()
    {
        return new SetWindowEntityInfo
        {
            Color = EntityColor,
            SetWindowType = eSetWindowType.Circular,
            CircularSetWindow = new DipsAPI.CircularWindow
            {
                ID = Name,
                Center = new DipsAPI.TrendPlunge
                {
                    Trend = CenterTrendAngleVM.GetModel(),
                    Plunge = CenterPlungeAngleVM.GetModel(),
                },
                ConeAngle = ConeAngleVM.GetModel(),
            },

            StatisticsSettings = SetStatistics.GetModel(),
        };
    }

    public Func<string, bool> IsNameUniqueFunc { get; }

    /// <summary>
    /// The dialog closes only if RenameDialogVM.NameError finds no problem with the current name
    /// under the supplied uniqueness check.
    /// </summary>
    public override void OkayAction() => OkayUnless(RenameDialogVM.NameError(Name, IsNameUniqueFunc));

    private TempWindowEntity ent { get; }

    public string Name
    {
        get { return ent.EntityID; }
        set
        {
            // The toolkit's SetProperty overload compares the old and new names and runs the
            // write-back and raises PropertyChanged only when they differ.
            SetProperty(ent.EntityID, value, ent, (m, a) => ent.EntityID = a);
        }
    }

    public Color EntityColor
    {
        get => ent.Color;
        set => SetProperty(ent.Color, value, ent, (m, a) => m.Color = a);
    }

    public AngleVM CenterTrendAngleVM { get; }
    public AngleVM CenterPlungeAngleVM { get; }
    public AngleVM ConeAngleVM { get; }
    public SetStatisticsVM SetStatistics { get; set; }

    /// <summary>
    /// Other property notifications from the AngleVMs are ignored. Each edit converts all three
    /// current fields to radians and sends a whole new window, so the listener never gets a partial
    /// update. SourceEdited may be null, in which case nothing is sent.
    /// </summary>
    private void OnSourceUpdated(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AngleVM.AngleDegrees))
        {
            var center = new TrendPlunge(CenterTrendAngleVM.GetModel().AngleRadians, CenterPlungeAngleVM.GetModel().AngleRadians);
            var cone = ConeAngleVM.GetModel().AngleRadians;

            ent.SourceEdited?.Invoke(new CircularWindow(center, cone));
        }
    }

    /// <summary>
    /// Windows of any other type are ignored. The field handlers are detached first so the three
    /// assignments below do not each raise SourceEdited with a half-updated window, for example a
    /// new trend still paired with the old plunge.
    /// </summary>
    private void OnGraphicallyEdited(IPoleWindow window)
    {
        if (window is CircularWindow circular)
        {
            CenterTrendAngleVM.PropertyChanged -= OnSourceUpdated;
            CenterPlungeAngleVM.PropertyChanged -= OnSourceUpdated;
            ConeAngleVM.PropertyChanged -= OnSourceUpdated;

            var centerBearing = TrendPlunge.EnsureBearingValidRange(circular.Center, false);
            CenterTrendAngleVM.AngleDegrees = DipsUtility.RadianToDegree(centerBearing.Trend);
            CenterPlungeAngleVM.AngleDegrees = DipsUtility.RadianToDegree(centerBearing.Plunge);
            ConeAngleVM.AngleDegrees = DipsUtility.RadianToDegree(circular.ConeAngle);
            // The entity stores the window as received; only the values shown in the fields are
            // normalized.
            ent.Window = circular;

            CenterTrendAngleVM.PropertyChanged += OnSourceUpdated;
            CenterPlungeAngleVM.PropertyChanged += OnSourceUpdated;
            ConeAngleVM.PropertyChanged += OnSourceUpdated;
        }
    }

    /// <summary>
    /// Removes the entity subscription and the three field subscriptions that the constructor
    /// added.
    /// </summary>
    public void Dispose()
    {
        ent.GraphicallyEdited -= OnGraphicallyEdited;
        CenterTrendAngleVM.PropertyChanged -= OnSourceUpdated;
        CenterPlungeAngleVM.PropertyChanged -= OnSourceUpdated;
        ConeAngleVM.PropertyChanged -= OnSourceUpdated;

    }
}
