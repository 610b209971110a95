/*
 * Lets a user edit a polyline annotation's line format and vertex list, and sends each change to
 * the wrapped TempPolylineToolEntity. A format change raises PropertyChanged, OnSourceUpdated
 * rebuilds a PolylineToolEntityInfo with GetModel, and the entity's SourceEdited callback receives
 * it. Vertices come either from the coordinates grid dialog, after validation and OK, or from the
 * plot through GraphicallyEdited; each path replaces both Coordinates and the entity's Points.
 * Dispose removes the two subscriptions the constructor makes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.Validators;
using DipsStereonet;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System.Collections;
using System.ComponentModel;

namespace DipsProject.ViewModels.AnnotativeTools;

public partial class PolylineToolDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
{
    private readonly TempPolylineToolEntity ent;
    [ObservableProperty] private bool allowCommand = true;
    /// <summary>
    /// Obtained by a messenger request when the object is built; Response throws if nothing
    /// replied, so a launcher must be registered first.
    /// </summary>
    private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

    public PolylineToolDialogVM(TempPolylineToolEntity ent)
    {
        LineFormatVM = new LineFormatVM(ent.Model.LineFormat);
        this.ent = ent;

        this.ent.GraphicallyEdited += OnGraphicallyEdited;
        LineFormatVM.PropertyChanged += OnSourceUpdated;

        // Null Points on the model gives an empty vertex list.
        Coordinates = ent.Model.Points?.Select(p => new DipsStereonet.Vector2D(p.X, p.Y))
            .ToList() ?? [];
        showHelpButton = true;
    }

    public override string DefaultTitle => "Edit Polyline";
    public LineFormatVM LineFormatVM { get; }
    public IList<DipsStereonet.Vector2D> Coordinates { get; private set; }

    /// <summary>
    /// Only rows with both X and Y filled become vertices; for rows (0,0), (2,null), (3,1) the
    /// polyline checked is (0,0), (3,1). An invalid result is shown in an error box and false goes
    /// back to the grid dialog.
    /// </summary>
    private bool EditCoordinatesValidator(CoordinateDataGridVM gridVM)
    {
        var vertices = new List<DipsAPI.Vector2D>();
        for (int i = 0; i < gridVM.RowCount; i++)
        {
            var autoDx = gridVM.GetData(i, 0);
            var autoDy = gridVM.GetData(i, 1);

            if (autoDx is not null && autoDy is not null)
            {
                vertices.Add(new DipsAPI.Vector2D() { X = (double)autoDx, Y = (double)autoDy });
            }
        }

        var result = Polyline2DInDrawableExtentsValidator.Instance.Validate(vertices);
        if (!result.IsValid)
        {
            //A somewhat hacky to prevent OK if any row is invalid.
            dialogLauncher.ShowErrorMessageBox("Edit Coordinates", result.ToString());
        }

        return result.IsValid;
    }

    [RelayCommand]
    public void EditCoordinates()
    {
        var columnHeader2PropertyNames = new Dictionary<ColumnHeader, string>
        {
            {new ColumnHeader("X"), nameof(DipsAPI.Vector2D.X)},
            {new ColumnHeader("Y"), nameof(DipsAPI.Vector2D.Y)}
        };
        var vm = new EditCoordinatesDialogVM(columnHeader2PropertyNames.Keys.ToList(),
            Coordinates.Select(r => (IList)new double[]
            {
                r.X, r.Y
            }).ToList(), EditCoordinatesValidator);
        // Each cell is validated only for the property mapped from its column, through
        // IncludeProperties.
        vm.GridVM.CellValidator = (col, row) =>
        {
            var trend = new DipsAPI.Vector2D()
            {
                X = (double)vm.GridVM.GetData(row, col)!,
                Y = (double)vm.GridVM.GetData(row, col)!
            };
            var result = Vector2DInDrawableExtentsValidator.Instance.Validate(trend,
                options => options.IncludeProperties(columnHeader2PropertyNames[col]));
            return (result.IsValid, result.ToString());
        };
        dialogLauncher.ShowDialog(vm);
        if (vm.DialogResult)
        {
            // Rows with an empty cell are dropped here exactly as in the validator.
            Coordinates = new List<DipsStereonet.Vector2D>();
            for (int i = 0; i < vm.GridVM.RowCount; i++)
            {
                var autoDx = vm.GridVM.GetData(i, 0);
                var autoDy = vm.GridVM.GetData(i, 1);

                if (autoDx is not null && autoDy is not null)
                {
                    Coordinates.Add(new DipsStereonet.Vector2D((double)autoDx, (double)autoDy));
                }
            }

            // Points is updated before SourceEdited fires so the entity holds the same vertices it
            // is notified with.
            ent.Model.Points = [.. Coordinates.Select(c => new DipsAPI.Vector2D { X = c.X, Y = c.Y })];

            ent.SourceEdited?.Invoke(GetModel());
        }
    }

    /// <summary>
    /// Fresh point objects are built on every call from Coordinates.
    /// </summary>
    public PolylineToolEntityInfo GetModel() => new()
    {
        IsVisible = true,
        Name = "Polyline",
        LineFormat = LineFormatVM.GetModel(),
        Points = [.. Coordinates.Select(c => new DipsAPI.Vector2D { X = c.X, Y = c.Y })]
    };

    /// <summary>
    /// Plot edits update state without raising SourceEdited, so the change is not echoed to the
    /// entity.
    /// </summary>
    private void OnGraphicallyEdited(DipsAPI.Vector2D[] vertices)
    {
        ent.Model.Points = vertices.ToList();
        Coordinates = vertices.Select(v => new DipsStereonet.Vector2D(v.X, v.Y)).ToList();
    }

    private void OnSourceUpdated(object? sender, PropertyChangedEventArgs e)
    {
        ent.SourceEdited?.Invoke(GetModel());
    }

    public void Dispose()
    {
        ent.GraphicallyEdited -= OnGraphicallyEdited;
        LineFormatVM.PropertyChanged -= OnSourceUpdated;
    }
}
