/*
 * Drives the dialog that edits a curved set window held by a temporary window entity. Name and
 * color are written straight to the entity, the two corners are edited through coordinate view
 * models, and the statistics settings through their own view model. Each change to a corner
 * bearing is pushed to the entity as a new CurvedWindow through SourceEdited. Graphical edits
 * arriving from the entity are copied back into the corners with those handlers detached, so they
 * are not sent back again. The wrapped flag records whether exactly one corner has a negative
 * plunge and decides whether the second corner is reversed on the way out.
 */
using DipsAPI;
using DipsData.FeatureAnalysis;
using DipsData.BearingData;
using System;
using System.ComponentModel;
using System.Drawing;
using CommunityToolkit.Mvvm.ComponentModel;
using LORRAVIA.CommonCode;
using CurvedWindow = DipsData.FeatureAnalysis.CurvedWindow;

namespace DipsProject.ViewModels
{
    public class CurvedSetWindowDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
    {
        private bool isWrapped;
        public CurvedSetWindowDialogVM(TempWindowEntity ent, SetStatisticsSettings settings, DynamicValue<eOrientationConvention> convention, Func<string, bool> nameValidator)
        {
            this.ent = ent;
            CurvedWindow c = (CurvedWindow)ent.Window;
            FirstCorner = new SphericalCoordinatesVM(c.FirstCorner, convention, true, true);
            SecondCorner = new SphericalCoordinatesVM(c.SecondCorner, convention, true, true);
            SetStatistics = new SetStatisticsVM(settings);
            // The window counts as wrapped when the corner plunges differ in sign. Plunges of 0.3
            // and -0.2 give true, while two positive or two negative plunges give false; a zero
            // plunge counts as non-negative.
            isWrapped = (c.FirstCorner.Plunge < 0) != (c.SecondCorner.Plunge < 0);

            FirstCorner.PropertyChanged += OnUpdateCoordinates;
            SecondCorner.PropertyChanged += OnUpdateCoordinates;
            this.ent.GraphicallyEdited += OnGraphicallyEdited;

            IsNameUniqueFunc = nameValidator;

            showHelpButton = true;
        }

        public override string DefaultTitle => "Edit Curved Set Window";

        public SetWindowEntityInfo GetModel()
        {
            // When wrapped, the second corner is reversed before export, matching what
            // SourceEdited receives; bearings are held in radians and converted to API angles.
            var secondCorner = IsWrapped ? SecondCorner.Bearing.ReverseDirection() : SecondCorner.Bearing;
            return new SetWindowEntityInfo() {
                Color = EntityColor,
                SetWindowType = eSetWindowType.Curved,
                CurvedSetWindow = new DipsAPI.CurvedWindow(){
                    ID = Name,
                    FirstCorner = new DipsAPI.TrendPlunge() {
                        Trend = DipsAPI.CoreTypes.AngleData.FromRadians(FirstCorner.Bearing.Trend),
                        Plunge = DipsAPI.CoreTypes.AngleData.FromRadians(FirstCorner.Bearing.Plunge)
                    },
                    SecondCorner = new DipsAPI.TrendPlunge() {
                        Trend = DipsAPI.CoreTypes.AngleData.FromRadians(secondCorner.Trend),
                        Plunge = DipsAPI.CoreTypes.AngleData.FromRadians(secondCorner.Plunge)
                    }
                },
                StatisticsSettings = SetStatistics.GetModel()
                
            };
        }

        public Func<string, bool> IsNameUniqueFunc { get; }

        /// <summary>
        /// OK is refused while the name check reports an error for the current name under the
        /// supplied uniqueness function.
        /// </summary>
        public override void OkayAction() => OkayUnless(RenameDialogVM.NameError(Name, IsNameUniqueFunc));

        private TempWindowEntity ent { get; }
        public string Name
        {
            get => ent.EntityID;
            set => SetProperty(ent.EntityID, value, ent, (m, a) => ent.EntityID = a);
        }
        public Color EntityColor
        {
            get => ent.Color;
            set => SetProperty(ent.Color, value, ent, (m, a) => m.Color = a);
        }
        public SphericalCoordinatesVM FirstCorner { get; set; }
        public SphericalCoordinatesVM SecondCorner { get; set; }
        public bool IsWrapped
        {
            get => isWrapped;
            set
            {
                if(SetProperty(ref isWrapped, value, nameof(IsWrapped)))
                {
                    // Toggling the flag re-sends the window with the second corner reversed or
                    // restored, so the entity follows the change at once.
                    ent.SourceEdited?.Invoke(new CurvedWindow(FirstCorner.Bearing, value ? SecondCorner.Bearing.ReverseDirection() : SecondCorner.Bearing));
                }
            }
        }
        public SetStatisticsVM SetStatistics { get; set; }

        private void OnUpdateCoordinates(object sender, PropertyChangedEventArgs e)
        {
            // Only Bearing changes are forwarded; other property notifications from the corner
            // view models are ignored.
            if(e.PropertyName == nameof(SphericalCoordinatesVM.Bearing))
            {
                ent.SourceEdited?.Invoke(new CurvedWindow(FirstCorner.Bearing, IsWrapped ? SecondCorner.Bearing.ReverseDirection() : SecondCorner.Bearing));
            }
        }
        private void OnGraphicallyEdited(IPoleWindow window)
        {
            if (window is CurvedWindow c)
            {
                // The corner handlers are detached while the new bearings are written; otherwise
                // each assignment would call SourceEdited and send the graphical edit back to the
                // entity.
                FirstCorner.PropertyChanged -= OnUpdateCoordinates;
                SecondCorner.PropertyChanged -= OnUpdateCoordinates;
                FirstCorner.Bearing = c.FirstCorner.EnsureBearingValidRange(allowNegativePlunge: true);
                SecondCorner.Bearing = c.SecondCorner.EnsureBearingValidRange(allowNegativePlunge: true);
                ent.Window = c;
                FirstCorner.PropertyChanged += OnUpdateCoordinates;
                SecondCorner.PropertyChanged += OnUpdateCoordinates;
                // The field is set directly rather than through IsWrapped, whose setter would also
                // invoke SourceEdited, and the notification is raised by hand instead.
                isWrapped = (c.FirstCorner.Plunge < 0) != (c.SecondCorner.Plunge < 0);
                OnPropertyChanged(nameof(IsWrapped));
            }
        }

        public void Dispose()
        {
            // Detaches the corner handlers so the corner view models no longer call back into this
            // dialog.
            FirstCorner.PropertyChanged -= OnUpdateCoordinates;
            SecondCorner.PropertyChanged -= OnUpdateCoordinates;
        }
    }
}
