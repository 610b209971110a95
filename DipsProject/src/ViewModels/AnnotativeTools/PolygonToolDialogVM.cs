/*
 * Lets a user edit a polygon annotation's line format, fill format and vertex list, and sends each
 * change to the wrapped TempPolygonToolEntity. Format edits raise PropertyChanged, which rebuilds
 * a PolygonToolEntityInfo through GetModel and passes it to the entity's SourceEdited callback.
 * Vertices change either through the coordinates grid dialog or from the plot via
 * GraphicallyEdited; both paths replace Coordinates and the entity's Points together. Dispose
 * removes the three subscriptions made in the constructor.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsStereonet;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System.Collections;
using System.ComponentModel;

namespace DipsProject.ViewModels.AnnotativeTools;

public partial class PolygonToolDialogVM : DialogViewModelBase, IOkCancelDialogViewModel, IDisposable
{
    private readonly TempPolygonToolEntity ent;
    [ObservableProperty] private bool allowCommand = true;
    /// <summary>
    /// Resolved once, at construction, by a messenger request; reading Response throws if no
    /// recipient replied, so a launcher must already be registered.
    /// </summary>
    private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

    public PolygonToolDialogVM(TempPolygonToolEntity ent)
    {
        LineFormatVM = new LineFormatVM(ent.Model.LineFormat);
        FillFormatVM = new FillFormatVM(ent.Model.FillFormat);
        this.ent = ent;

        this.ent.GraphicallyEdited += OnGraphicallyEdited;
        LineFormatVM.PropertyChanged += OnSourceUpdated;
        FillFormatVM.PropertyChanged += OnSourceUpdated;

        // A model with null Points starts with an empty list rather than null.
        Coordinates = ent.Model.Points?.Select(p => new DipsStereonet.Vector2D(p.X, p.Y))
            .ToList() ?? [];
        showHelpButton = true;
    }

    public override string DefaultTitle => "Edit Polygon";
    public LineFormatVM LineFormatVM { get; }
    public FillFormatVM FillFormatVM { get; }
    public IList<DipsStereonet.Vector2D> Coordinates { get; private set; }

    /// <summary>
    /// Rebuilds the vertices from the grid, skipping rows with an empty X or Y, so rows (1,2),
    /// (null,3), (4,5) give (1,2) and (4,5). The whole polygon is checked against the drawable
    /// extents, and failures are shown in an error box before false is returned to the grid dialog.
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

        var result = Validators.Polygon2DInDrawableExtentsValidator.Instance.Validate(vertices);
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
        // IncludeProperties limits each cell check to the property mapped from the edited column:
        // X for the first header, Y for the second.
        vm.GridVM.CellValidator = (col, row) =>
        {
            var trend = new DipsAPI.Vector2D()
            {
                X = (double)vm.GridVM.GetData(row, col)!,
                Y = (double)vm.GridVM.GetData(row, col)!
            };
            var result = Validators.Vector2DInDrawableExtentsValidator.Instance.Validate(trend,
                options => options.IncludeProperties(columnHeader2PropertyNames[col]));
            return (result.IsValid, result.ToString());
        };
        dialogLauncher.ShowDialog(vm);
        // Cancelling leaves Coordinates and the entity untouched.
        if (vm.DialogResult)
        {
            // Uses the same empty-row skipping as the validator, so the stored list matches what
            // was validated.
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

            ent.Model.Points = [.. Coordinates.Select(c => new DipsAPI.Vector2D { X = c.X, Y = c.Y })];

            ent.SourceEdited?.Invoke(GetModel());
        }
    }

    public PolygonToolEntityInfo GetModel() => new()
    {
        IsVisible = true,
        Name = "Polygon",
        LineFormat = LineFormatVM.GetModel(),
        FillFormat = FillFormatVM.GetModel(),
        Points = [.. Coordinates.Select(c => new DipsAPI.Vector2D { X = c.X, Y = c.Y })],
    };

    /// <summary>
    /// The dragged vertices go into the entity and Coordinates without invoking SourceEdited, so
    /// nothing is sent back to the entity.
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
        FillFormatVM.PropertyChanged -= OnSourceUpdated;
    }
}
