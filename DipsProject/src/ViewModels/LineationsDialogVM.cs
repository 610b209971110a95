/*
 * Edits a list of lineations, each an angle and an up or down direction, in a resizable OK/Cancel
 * table. Each row is a LineationVM that writes edits straight into its wrapped Lineation.
 * LineationList is a new collection, so added or deleted rows do not change the list passed in. OK
 * validates every lineation and closes only when all of them pass.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;
using System.Collections.ObjectModel;

namespace DipsProject.ViewModels
{

    public partial class LineationsDialogVM : DialogViewModelBase, IResizableDialogViewModel, IOkCancelDialogViewModel

    {
        public bool isResizable => true;

        public double DialogWidth => 300;

        public double DialogHeight => 400;

        private ObservableCollection<int> _selectedRows = new();
        
        public class LineationVM : ObservableObject
        {
            public record LineationDirectionOption(eLineationDirection Value, string Name);

            public readonly Lineation Lineation;

            /// <summary>
            /// One static list is shared by every row, so all combo boxes bind to the same two
            /// options.
            /// </summary>
            private static readonly ObservableCollection<LineationDirectionOption> _lineationDirections = new ObservableCollection<LineationDirectionOption>(new List<LineationDirectionOption>()
            {
                new LineationDirectionOption(eLineationDirection.Up, "Up"),
                new LineationDirectionOption(eLineationDirection.Down, "Down"),

            });

            public LineationVM(Lineation lineation)
            {
                Lineation = lineation;

            }

            public ObservableCollection<LineationDirectionOption> LineationDirections => _lineationDirections;
             
            public double Angle
            {
                // Degrees are rounded for display, but the setter stores the typed value exactly,
                // and it raises a change even when the value is the same.
                get => Math.Round(Lineation.Angle.Degrees, FPAngle.NumberOfDegreeDecimalPlaces);
                set
                {
                    Lineation.Angle = AngleData.FromDegrees(value);
                    OnPropertyChanged(nameof(Angle));
                }
            }

            public LineationDirectionOption Direction
            {
                // First throws if the lineation's direction is neither Up nor Down, because no
                // option would match.
                get => LineationDirections.First(x => x.Value == Lineation.Direction);
                set
                {
                    Lineation.Direction = value.Value;
                    OnPropertyChanged(nameof(Direction));
                }
            }
        }

        /// <summary>
        /// Resolved once at construction through a messenger request. A handler must already answer
        /// DialogLauncherRequestMessage, otherwise Response throws.
        /// </summary>
        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        public LineationsDialogVM(IList<Lineation> lineations)
        {
            #region Init Explicit Members

            LineationList = new ObservableCollection<LineationVM>(
                lineations.Select(x => new LineationVM(x)));

            #endregion


            showHelpButton = true;
        }

        public override string DefaultTitle => "Lineations";

        public ObservableCollection<LineationVM> LineationList { get; }

        [RelayCommand()]
        public void AddRow()
        {
            // A new row starts at 0 radians pointing Up.
            LineationList.Add(new LineationVM(new Lineation()
            {
                Angle = AngleData.FromRadians(0),
                Direction = eLineationDirection.Up,
            }));
        }

        [RelayCommand()]
        public void DeleteRows()
        {
            // Removing from the highest index down keeps the lower indices valid. For example,
            // with {1, 3} selected, index 3 goes first; removing 1 first would shift the old row 3
            // to index 2.
            foreach (var row in SelectedRows.OrderByDescending(x => x).ToList())
                LineationList.RemoveAt(row);
        }

        public ObservableCollection<int> SelectedRows
        {
            get { return _selectedRows; }
            set { SetProperty(ref _selectedRows, value); }
        }

        public override void OkayAction()
        {
            var validator = new InlineValidator<IList<Lineation>>();
            // RuleForEach applies LineationValidator to every item. Failures are joined by
            // result.ToString into the error box text.
            validator.RuleForEach(x => x).SetValidator(LineationValidator.Instance);
            var result = validator.Validate(this.LineationList.Select(x => x.Lineation).ToList());
            if (result.IsValid)
                base.OkayAction();
            else
                this.dialogLauncher.ShowErrorMessageBox(this.DefaultTitle, result.ToString());

        }
    }
}
