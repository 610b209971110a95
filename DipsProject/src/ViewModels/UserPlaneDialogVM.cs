/*
 * Links a user plane edit dialog to a temporary plane entity. Name and color are written straight
 * onto the entity, and the orientation is edited through a spherical coordinates view model. A
 * bearing change sends a new plane through the entity's SourceEdited callback. A move on the
 * graphic arrives through GraphicallyEdited and is written back into the coordinates and the
 * entity. Okay passes the name and the supplied uniqueness function to NameError.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using DipsAPI;
using DipsData.FeatureAnalysis;
using LORRAVIA.CommonCode;
using DipsAPI.CoreTypes;
using Plane = DipsData.FeatureAnalysis.Plane;

namespace DipsProject.ViewModels
{
    public class UserPlaneDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        public UserPlaneDialogVM(TempPlaneEntity ent, DynamicValue<eOrientationConvention> convention, Func<string, bool> nameValidator)
        {
            this.ent = ent;
            PlaneOrientation = new SphericalCoordinatesVM(ent.Plane, convention, true, true);
            PlaneOrientation.PropertyChanged += OnUpdateCoordinates;
            this.ent.GraphicallyEdited += OnGraphicallyEdited;
            IsNameUniqueFunc = nameValidator;

            showHelpButton = true;
        }

        public override string DefaultTitle => "Edit User Plane";

        public Func<string, bool> IsNameUniqueFunc { get; }

        public override void OkayAction() => OkayUnless(RenameDialogVM.NameError(Name, IsNameUniqueFunc));
        private TempPlaneEntity ent { get; }
        public string Name { get => ent.PlaneID; set => SetProperty(ent.PlaneID, value, ent, (m, a) => ent.PlaneID = a); }

        public Color EntityColor { get => ent.Color; set => SetProperty(ent.Color, value, ent, (m, a) => (m).Color = a); }

        public SphericalCoordinatesVM PlaneOrientation { get; set; }

        private void OnUpdateCoordinates(object? sender, PropertyChangedEventArgs e)
        {
            // Only changes to Bearing are forwarded; changes to other properties of the
            // coordinates view model send nothing.
            if (e.PropertyName == nameof(PlaneOrientation.Bearing))
            {
                ent.SourceEdited?.Invoke(new Plane(PlaneOrientation.Bearing));
            }
        }
        private void OnGraphicallyEdited(Plane plane)
        {
            // The handler is detached first so that setting the bearing from the graphic isn't
            // sent back through SourceEdited to where it came from. It is reattached once both
            // values are set.
            PlaneOrientation.PropertyChanged -= OnUpdateCoordinates;
            PlaneOrientation.Bearing = plane;
            // The entity's plane is set as well, so it matches what the coordinates now show.
            ent.Plane = plane;
            PlaneOrientation.PropertyChanged += OnUpdateCoordinates;
        }
        public void Dispose()
        {
            ent.GraphicallyEdited -= OnGraphicallyEdited;
            PlaneOrientation.PropertyChanged -= OnUpdateCoordinates;
        }
    }
}
