/*
 * Backs the ellipse edit dialog, which edits the line format, fill format and two logical corner
 * points of a temporary ellipse entity. Each change in those view models resends the whole
 * EllipseToolEntityInfo from GetModel to the entity's SourceEdited callback. Graphical edits of
 * the ellipse write the new corners back into the two corner editors.
 */
using System;
using System.ComponentModel;
using DipsAPI;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.AnnotativeTools
{
    public class EllipseToolDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        private readonly TempEllipseToolEntity ent;

        public EllipseToolDialogVM(TempEllipseToolEntity ent)
        {
            LineFormatVM = new LineFormatVM(ent.Model.LineFormat);
            FillFormatVM = new FillFormatVM(ent.Model.FillFormat);
            // Corners are validated against the drawable extents, in the same way as the arrow's
            // logical anchors.
            Logical1 = new Vector2DVM(ent.Model.FirstCorner, Validators.Vector2DInDrawableExtentsValidator.Instance);
            Logical2 = new Vector2DVM(ent.Model.SecondCorner, Validators.Vector2DInDrawableExtentsValidator.Instance);

            this.ent = ent;

            // Subscriptions are attached only after ent is set and every editor exists, so the
            // initial values raise nothing.
            this.ent.GraphicallyEdited += OnGraphicallyEdited;

            LineFormatVM.PropertyChanged += OnSourceUpdated;
            FillFormatVM.PropertyChanged += OnSourceUpdated;
            Logical1.PropertyChanged += OnSourceUpdated;
            Logical2.PropertyChanged += OnSourceUpdated;
            showHelpButton = true;
        }

        public override string DefaultTitle => "Edit Ellipse";

        public LineFormatVM LineFormatVM { get; }
        public FillFormatVM FillFormatVM { get; }
        public Vector2DVM Logical1 { get; }
        public Vector2DVM Logical2 { get; }


        public EllipseToolEntityInfo GetModel()
        {
            var ret = new EllipseToolEntityInfo()
            {
                IsVisible = true,
                Name = "Ellipse",
                LineFormat = LineFormatVM.GetModel(),
                FillFormat = FillFormatVM.GetModel(),
                FirstCorner = Logical1.GetModel(),
                SecondCorner = Logical2.GetModel()
            };

            return ret;
        }

        /// <summary>
        /// Unlike the arrow dialog's head update, no handler is detached while the corners are
        /// written here.
        /// </summary>
        private void OnGraphicallyEdited((Vector2D point1, Vector2D point2) corners)
        {
            Logical1.X = corners.point1.X;
            Logical1.Y = corners.point1.Y;
            Logical2.X = corners.point2.X;
            Logical2.Y = corners.point2.Y;
        } 
        
        private void OnSourceUpdated(object sender, PropertyChangedEventArgs e)
        {
            ent.SourceEdited?.Invoke(GetModel());
        }

        /// <summary>
        /// Detaches every handler that the constructor attached.
        /// </summary>
        public void Dispose()
        {
            ent.GraphicallyEdited -= OnGraphicallyEdited;
            LineFormatVM.PropertyChanged -= OnSourceUpdated;
            FillFormatVM.PropertyChanged -= OnSourceUpdated;
            Logical1.PropertyChanged -= OnSourceUpdated;
            Logical2.PropertyChanged -= OnSourceUpdated;
        }
    }
}
