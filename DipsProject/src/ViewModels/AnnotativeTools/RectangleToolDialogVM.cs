/*
 * Keeps a rectangle-editing dialog and a temporary rectangle entity in step in both directions.
 * Child view-models for line format, fill format and the two corners are built from the entity's
 * model. Any property change on them rebuilds a whole model through GetModel and passes it to the
 * entity's SourceEdited callback. Graphical edits reported by the entity are written back into the
 * corner view-models, and Dispose detaches each handler the constructor attached.
 */
using System;
using System.ComponentModel;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.ViewModels.AnnotativeTools
{
    /// <summary>
    /// The VM for the rectangle tool dialog.
    /// </summary>
    public class RectangleToolDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        private readonly TempRectangleToolEntity ent;

        public RectangleToolDialogVM(TempRectangleToolEntity ent)
        {
            LineFormatVM = new LineFormatVM(ent.Model.LineFormat);
            FillFormatVM = new FillFormatVM(ent.Model.FillFormat);
            // Both corners share the same validator instance.
            Logical1 = new Vector2DVM(ent.Model.FirstCorner, Vector2DInDrawableExtentsValidator.Instance);
            Logical2 = new Vector2DVM(ent.Model.SecondCorner, Vector2DInDrawableExtentsValidator.Instance);

            this.ent = ent;

            // Handlers are attached only after every child view-model exists, so no callback can
            // run against an unset property.
            this.ent.GraphicallyEdited += OnGraphicallyEdited;
            LineFormatVM.PropertyChanged += OnSourceUpdated;
            FillFormatVM.PropertyChanged += OnSourceUpdated;
            Logical1.PropertyChanged += OnSourceUpdated;
            Logical2.PropertyChanged += OnSourceUpdated;

            showHelpButton = true;
        }

        public override string DefaultTitle => "Edit Rectangle";

        public LineFormatVM LineFormatVM { get; }

        public FillFormatVM FillFormatVM { get; }

        public Vector2DVM Logical1 { get; }

        public Vector2DVM Logical2 { get; }

        public RectangleToolEntityInfo GetModel()
        {
            // Each call builds a new object, with visibility fixed to true and the name fixed to
            // "Rectangle".
            return new RectangleToolEntityInfo
            {
                IsVisible = true,
                Name = "Rectangle",
                LineFormat = LineFormatVM.GetModel(),
                FillFormat = FillFormatVM.GetModel(),
                FirstCorner = Logical1.GetModel(),
                SecondCorner = Logical2.GetModel(),
            };
        }

        private void OnGraphicallyEdited((Vector2D, Vector2D) corners)
        {
            // Coordinates are written one at a time through the corner view-models, so any change
            // notification they raise reaches OnSourceUpdated just as typed edits do.
            Logical1.X = corners.Item1.X;
            Logical1.Y = corners.Item1.Y;
            Logical2.X = corners.Item2.X;
            Logical2.Y = corners.Item2.Y;
        }

        private void OnSourceUpdated(object sender, PropertyChangedEventArgs e)
        {
            // The null-conditional call does nothing when no SourceEdited delegate is set.
            ent.SourceEdited?.Invoke(GetModel());
        }

        public void Dispose()
        {
            // Until Dispose runs, the entity's event keeps a reference to this view-model.
            ent.GraphicallyEdited -= OnGraphicallyEdited;
            LineFormatVM.PropertyChanged -= OnSourceUpdated;
            FillFormatVM.PropertyChanged -= OnSourceUpdated;
            Logical1.PropertyChanged -= OnSourceUpdated;
            Logical2.PropertyChanged -= OnSourceUpdated;
        }
    }
}
