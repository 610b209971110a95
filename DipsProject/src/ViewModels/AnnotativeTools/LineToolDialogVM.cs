using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System.ComponentModel;

namespace DipsProject.ViewModels.AnnotativeTools;

public class LineToolDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
{
    private readonly TempLineToolEntity ent;

    /// <summary>
    /// Both anchor points share one projection mode, so changing it affects how both are shown.
    /// </summary>
    public LineToolDialogVM(TempLineToolEntity ent, DynamicValue<StereonetProjectionMode> projectionMode)
    {
        AnchorPointVM = new AnchorPointVM(ent.Model.AnchorPoint, projectionMode) { HeaderLabel = "First point position" };
        AnchorPointSecondaryVM = new AnchorPointVM(ent.Model.AnchorPointSecondary, projectionMode) { HeaderLabel = "Second point position" };
        LineFormatVM = new LineFormatVM(ent.Model.LineFormat);
        this.ent = ent;

        // Handlers are attached after all child view models exist, so no change event fires before
        // ent is set.
        this.ent.GraphicallyEdited += OnGraphicallyEdited;
        AnchorPointVM.PropertyChanged += OnSourceUpdated;
        // Trend, plunge and the logical point raise their own change events, so they are
        // subscribed apart from the anchor point.
        AnchorPointVM.TrendAngleVM.PropertyChanged += OnSourceUpdated;
        AnchorPointVM.PlungeAngleVM.PropertyChanged += OnSourceUpdated;
        AnchorPointVM.LogicalVM.PropertyChanged += OnSourceUpdated;
        AnchorPointSecondaryVM.PropertyChanged += OnSourceUpdated;
        AnchorPointSecondaryVM.TrendAngleVM.PropertyChanged += OnSourceUpdated;
        AnchorPointSecondaryVM.PlungeAngleVM.PropertyChanged += OnSourceUpdated;
        AnchorPointSecondaryVM.LogicalVM.PropertyChanged += OnSourceUpdated;
        LineFormatVM.PropertyChanged += OnSourceUpdated;

        showHelpButton = true;
    }

    public override string DefaultTitle => "Edit Line";

    public AnchorPointVM AnchorPointVM { get; }
    public AnchorPointVM AnchorPointSecondaryVM { get; }
    public LineFormatVM LineFormatVM { get; }

    /// <summary>
    /// Builds a new info object on every call, so each live update sends a full snapshot of both
    /// points and the line format.
    /// </summary>
    public LineToolEntityInfo GetModel() => new()
    {
        IsVisible = true,
        Name = "Line",
        AnchorPoint = AnchorPointVM.GetModel(),
        AnchorPointSecondary = AnchorPointSecondaryVM.GetModel(),
        LineFormat = LineFormatVM.GetModel()
    };

    /// <summary>
    /// Detaching the first point's handler keeps a graphical drag from echoing straight back to the
    /// plot; only that one handler is detached, so the second point and the angle and logical point
    /// view models can still raise updates.
    /// </summary>
    private void OnGraphicallyEdited((AnchorPoint anchorPoint, AnchorPoint secondAnchorPoint) anchorPoint)
    {
        AnchorPointVM.PropertyChanged -= OnSourceUpdated;
        AnchorPointVM.UpdateFromAnchorPoint(anchorPoint.anchorPoint);
        AnchorPointSecondaryVM.UpdateFromAnchorPoint(anchorPoint.secondAnchorPoint);
        AnchorPointVM.PropertyChanged += OnSourceUpdated;
    }

    private void OnSourceUpdated(object? sender, PropertyChangedEventArgs e)
    {
        // Every property change pushes the whole model, which is what keeps the plot live.
        ent.SourceEdited?.Invoke(GetModel());
    }

    /// <summary>
    /// Unsubscribes so the entity no longer holds this dialog through its event; the angle and
    /// logical point view model handlers are not removed here.
    /// </summary>
    public void Dispose()
    {
        ent.GraphicallyEdited -= OnGraphicallyEdited;
        AnchorPointVM.PropertyChanged -= OnSourceUpdated;
        AnchorPointSecondaryVM.PropertyChanged -= OnSourceUpdated;
        LineFormatVM.PropertyChanged -= OnSourceUpdated;
    }

}
