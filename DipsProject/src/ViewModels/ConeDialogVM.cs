/*
 * Edits a cone tool entity and keeps its angle fields and the drawn cone in step in both
 * directions. The three AngleVMs start from the AngleData already held in the entity's model.
 * Field edits send a full ConeToolEntityInfo through SourceEdited. A graphical edit fills the
 * fields and replaces the model's cone with the field handlers detached, so nothing is sent back.
 * Two flags set at construction only decide which groups of fields the view shows. Dispose must be
 * called to drop the subscriptions.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject.Validators;
using LORRAVIA.CommonCode;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using Cone = DipsAPI.Cone;

namespace DipsProject.ViewModels;

public class ConeDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
{
    private readonly TempConeToolEntity ent;
    /// <summary>
    /// These are fixed for the dialog's lifetime and exposed read-only as IsCenterVisible and
    /// IsAngleVisible.
    /// </summary>
    private readonly bool showCenter;
    private readonly bool showAngle;

    public ConeDialogVM(TempConeToolEntity ent, bool showCenter, bool showAngle)
    {
        this.ent = ent;
        this.showCenter = showCenter;
        this.showAngle = showAngle;

        CenterTrendAngleVM = new AngleVM(ent.Model.Cone.Center.Trend, CompassTrendAngleValidator.Instance);
        CenterPlungeAngleVM = new AngleVM(ent.Model.Cone.Center.Plunge, LowerHemispherePlungeAngleValidator.Instance);
        // The cone angle is checked by its own validator, separate from the plunge rule used for
        // the center.
        ConeAngleVM = new AngleVM(ent.Model.Cone.ConeAngle, ConeAngleValidator.Instance);

        CenterTrendAngleVM.PropertyChanged += OnSourceUpdated;
        CenterPlungeAngleVM.PropertyChanged += OnSourceUpdated;
        ConeAngleVM.PropertyChanged += OnSourceUpdated;
        this.ent.GraphicallyEdited += OnGraphicallyEdited;

        showHelpButton = true;
    }

    public override string DefaultTitle => "Edit Cone";

    public Color EntityColor
    {
        get => ent.Model.Color;
        // The lambda writes to ent.Model, which is the same object passed as the model argument,
        // so a changed color goes straight to the entity.
        set => SetProperty(ent.Model.Color, value, ent.Model, (m, v) => ent.Model.Color = v);
    }

    public bool IsCenterVisible => showCenter;
    public bool IsAngleVisible => showAngle;

    public AngleVM CenterTrendAngleVM { get; }
    public AngleVM CenterPlungeAngleVM { get; }
    public AngleVM ConeAngleVM { get; }

    /// <summary>
    /// The name is always the constant "Cone", and visibility is copied from the entity. The !
    /// operators only silence nullable warnings and add no runtime check.
    /// </summary>
    public ConeToolEntityInfo GetModel()
    {
        return new ConeToolEntityInfo
        {
            IsVisible = ent.IsVisible,
            Name = "Cone",
            Color = EntityColor,
            Cone = new Cone
            {
                Center = new DipsAPI.TrendPlunge
                {
                    Trend = CenterTrendAngleVM.GetModel()!,
                    Plunge = CenterPlungeAngleVM.GetModel()!,
                },
                ConeAngle = ConeAngleVM.GetModel()!,
            },
        };
    }


    /// <summary>
    /// Every cone is accepted here, with no type test. Handlers are detached so the three field
    /// writes do not each send a partly updated cone. The model's cone is rebuilt from the
    /// normalized center, so the model matches what the fields show.
    /// </summary>
    private void OnGraphicallyEdited(ICone cone)
    {
        CenterTrendAngleVM.PropertyChanged -= OnSourceUpdated;
        CenterPlungeAngleVM.PropertyChanged -= OnSourceUpdated;
        ConeAngleVM.PropertyChanged -= OnSourceUpdated;

        var centerBearing = TrendPlunge.EnsureBearingValidRange(cone.Center, false);
        CenterTrendAngleVM.AngleDegrees = DipsUtility.RadianToDegree(centerBearing.Trend);
        CenterPlungeAngleVM.AngleDegrees = DipsUtility.RadianToDegree(centerBearing.Plunge);
        ConeAngleVM.AngleDegrees = DipsUtility.RadianToDegree(cone.ConeAngle);
        ent.Model.Cone = new Cone
        {
            Center = DipsAPI.TrendPlunge.FromRadianTrendPlunge(centerBearing.Trend, centerBearing.Plunge),
            ConeAngle = AngleData.FromRadians(cone.ConeAngle)
        };

        CenterTrendAngleVM.PropertyChanged += OnSourceUpdated;
        CenterPlungeAngleVM.PropertyChanged += OnSourceUpdated;
        ConeAngleVM.PropertyChanged += OnSourceUpdated;
    }

    /// <summary>
    /// The whole model is sent, including color and visibility, not just the changed angle.
    /// </summary>
    private void OnSourceUpdated(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(AngleVM.AngleDegrees))
        {
            ent.SourceEdited?.Invoke(GetModel());
        }
    }

    /// <summary>
    /// Mirrors the four subscriptions made in the constructor.
    /// </summary>
    public void Dispose()
    {
        ent.GraphicallyEdited -= OnGraphicallyEdited;
        CenterTrendAngleVM.PropertyChanged -= OnSourceUpdated;
        CenterPlungeAngleVM.PropertyChanged -= OnSourceUpdated;
        ConeAngleVM.PropertyChanged -= OnSourceUpdated;
    }
}
