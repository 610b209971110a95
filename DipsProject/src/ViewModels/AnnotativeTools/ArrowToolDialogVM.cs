/*
 * Backs the arrow edit dialog. It wraps a temporary arrow entity with head and tail
 * AnchorPointVMs, a LineFormatVM and two arrow-visibility flags. Any property change on these,
 * including changes on the nested angle and logical view models, rebuilds the full
 * ArrowToolEntityInfo through GetModel and passes it to the entity's SourceEdited callback. In the
 * other direction, the entity's GraphicallyEdited event pushes dragged anchor positions back into
 * the anchor view models. Dispose detaches the handlers it lists when the dialog is closed.
 */
using System;
using System.ComponentModel;
using DipsAPI;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.AnnotativeTools
{
    public class ArrowToolDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        private readonly TempArrowToolEntity ent;

        private bool showArrow = false;
        private bool showArrowSecondary = false;

        public ArrowToolDialogVM(TempArrowToolEntity ent, DynamicValue<StereonetProjectionMode> projectionMode)
        {
            // Both anchor editors share one projection mode value, so coordinate conversions in
            // the head and the tail agree.
            AnchorPointVM = new AnchorPointVM(ent.Model.AnchorPoint, projectionMode)
            {
                HeaderLabel = "Head position"
            };

            AnchorPointSecondaryVM = new AnchorPointVM(ent.Model.AnchorPointSecondary, projectionMode)
            {
                HeaderLabel = "Tail position"
            };

            LineFormatVM = new LineFormatVM(ent.Model.LineFormat);

            // The flags are copied into their backing fields rather than through the setters, so
            // construction does not fire SourceEdited.
            showArrow = ent.Model.ShowArrow;
            showArrowSecondary = ent.Model.ShowArrowSecondary;

            // ent must be assigned before any handler below is attached, because OnSourceUpdated
            // and the flag setters call ent.SourceEdited.
            this.ent = ent;

            this.ent.GraphicallyEdited += OnGraphicallyEdited;

            AnchorPointVM.PropertyChanged += OnSourceUpdated;
            // Angle and logical point changes fire on the nested view models, not on the anchor, so
            // each one is subscribed separately.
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

        public override string DefaultTitle => "Edit Arrow";

        public AnchorPointVM AnchorPointVM { get; }
        public AnchorPointVM AnchorPointSecondaryVM { get; }
        public LineFormatVM LineFormatVM { get; }

        public bool ShowArrow
        {
            get => showArrow;
            set
            {
                // SourceEdited fires only when the flag's value actually changes.
                if (SetProperty(ref showArrow, value))
                {
                    ent.SourceEdited?.Invoke(GetModel());
                }
            }
        }

        public bool ShowArrowSecondary
        {
            get => showArrowSecondary;
            set
            {
                if (SetProperty(ref showArrowSecondary, value))
                {
                    ent.SourceEdited?.Invoke(GetModel());
                }
            }
        }

        public ArrowToolEntityInfo GetModel()
        {
            // In the model built here IsVisible is always true and Name is always "Arrow"; each
            // call builds fresh objects from the current editor state.
            var ret = new ArrowToolEntityInfo()
            {
                IsVisible = true,
                Name = "Arrow",
                AnchorPoint = AnchorPointVM.GetModel(),
                AnchorPointSecondary = AnchorPointSecondaryVM.GetModel(),
                LineFormat = LineFormatVM.GetModel(),
                ShowArrow = ShowArrow,
                ShowArrowSecondary = ShowArrowSecondary
            };

            return ret;
        }

        /// <summary>
        /// Only the head's own PropertyChanged is detached while updating. Tail changes and nested
        /// angle and logical point changes still raise SourceEdited during a graphical edit.
        /// </summary>
        private void OnGraphicallyEdited((AnchorPoint point1, AnchorPoint point2) anchorPoint)
        {
            AnchorPointVM.PropertyChanged -= OnSourceUpdated;
            AnchorPointVM.UpdateFromAnchorPoint(anchorPoint.point1);
            AnchorPointSecondaryVM.UpdateFromAnchorPoint(anchorPoint.point2);
            // Reattached after both updates, so later head edits reach SourceEdited again.
            AnchorPointVM.PropertyChanged += OnSourceUpdated;
        }

        /// <summary>
        /// Ignores which property changed; every change resends the complete model.
        /// </summary>
        private void OnSourceUpdated(object sender, PropertyChangedEventArgs e)
        {
            ent.SourceEdited?.Invoke(GetModel());
        }

        /// <summary>
        /// The nested angle and logical point view model subscriptions are not removed here.
        /// </summary>
        public void Dispose()
        {
            ent.GraphicallyEdited -= OnGraphicallyEdited;
            AnchorPointVM.PropertyChanged -= OnSourceUpdated;
            AnchorPointSecondaryVM.PropertyChanged -= OnSourceUpdated;
            LineFormatVM.PropertyChanged -= OnSourceUpdated;
        }
    }
}
