/*
 * Backs a dialog that edits a fold window made of two freehand polygons, a primary and a
 * secondary, each held in a TempWindowEntity given to the constructor. Name and colour read and
 * write through the primary entity, while the wrap flag lives only on the secondary window. Each
 * polygon can be drawn on screen or typed into a coordinate grid. Drawing disables AllowCommand
 * until the entity's Added event fires. Grid rows are converted from the current orientation
 * convention to trend/plunge and handed back through SourceEdited. On OK, GetModel builds an API
 * model of both polygons for validation.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI.CoreTypes;
using DipsData.FeatureAnalysis;
using DipsProject.Validators;
using DipsProject.ViewModels.EntityViewModels;
using FluentValidation.Results;
using MessageBox = System.Windows.MessageBox;
using LORRAVIA.CommonCode;
using System;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows;
using DipsData.BearingData;

namespace DipsProject.ViewModels
{
  public partial class FreehandFoldWindowDialogVM : DialogViewModelBase, IOkCancelDialogViewModel
  {
    #region Fields
    /// <summary>
    /// Fetched from the messenger when the instance is created; EditCoordinatesValidator uses it to
    /// report polygon errors.
    /// </summary>
    private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

    /// <summary>
    /// Read through Value at each conversion, so the grid columns and the conversion back both
    /// follow the convention current at that moment.
    /// </summary>
    private readonly DynamicValue<DipsAPI.eOrientationConvention> _convention;
    #endregion Fields

    #region Properties
    /// <summary>
    /// Set to false by Draw while a polygon is being drawn, and back to true when that drawing's
    /// Added handler runs.
    /// </summary>
    [ObservableProperty] private bool allowCommand = true;
    #endregion Properties
    public FreehandFoldWindowDialogVM(TempWindowEntity primaryEnt, TempWindowEntity secondaryEnt, DynamicValue<DipsAPI.eOrientationConvention> convention, Func<string,bool> nameValidator)
    {
      this.primaryEnt = primaryEnt;
      this.secondaryEnt = secondaryEnt;
      _convention = convention;
      IsNameUniqueFunc = nameValidator;
      showHelpButton = true;
    }

    #region Overrides
    public override string DefaultTitle => "Edit Freehand Fold Window";

    private TempWindowEntity primaryEnt { get; }
    private TempWindowEntity secondaryEnt { get; }

    public FreehandWindow PrimaryWindow => (FreehandWindow)primaryEnt.Window;
    public FreehandWindow SecondaryWindow => (FreehandWindow)secondaryEnt.Window;

    /// <summary>
    /// Function used to determine whether an edited setting is unique (only those which need to be unique)
    /// </summary>
    public Func<string,bool> IsNameUniqueFunc { get; }

    /// <summary>
    /// Returns a model representing the current state of this VM
    /// </summary>
    public DipsAPI.FoldWindowEntityInfo GetModel()
    {
      // Each vertex's Trend and Plunge are read as radians and wrapped in AngleData; the ID comes
      // from the primary entity, and each window keeps its own IsWrapped flag.
      return new DipsAPI.FoldWindowEntityInfo
      {
        Color = EntityColor,
        WrappedFreehandFoldWindow = new DipsAPI.WrappedFreehandWindow
        {
          ID = Name,
          PrimaryWindow = new DipsAPI.FreehandWindow
          {
            Polygon = PrimaryWindow.Polygon.Select(tp => new DipsAPI.TrendPlunge { Trend = DipsAPI.CoreTypes.AngleData.FromRadians(tp.Trend), Plunge = DipsAPI.CoreTypes.AngleData.FromRadians(tp.Plunge) }).ToList(),
            IsWrapped = PrimaryWindow.IsWrapped
          },
          SecondaryWindow = new DipsAPI.FreehandWindow
          {
            Polygon = SecondaryWindow.Polygon.Select(tp => new DipsAPI.TrendPlunge { Trend = DipsAPI.CoreTypes.AngleData.FromRadians(tp.Trend), Plunge = DipsAPI.CoreTypes.AngleData.FromRadians(tp.Plunge) }).ToList(),
            IsWrapped = SecondaryWindow.IsWrapped
          }
        }
      };
    }

    public override void OkayAction()
    {
      // The name is checked, then the whole model, name, colour and both polygons, is validated,
      // and the dialog closes only when both pass; otherwise the errors are shown and it stays open.
      ValidationResult validationResult = FoldWindowEntityInfoValidator.Instance.Validate(GetModel());
      // Model validation runs before the name check, but its errors are used only when NameError
      // returns null, so a name problem hides any polygon errors.
      OkayUnless(RenameDialogVM.NameError(Name, IsNameUniqueFunc) ?? ErrorsOf(validationResult));
    }
    #endregion Overrides

    #region Property Handling
    public string Name
    {
      get => primaryEnt.EntityID;
      // SetProperty compares against the current ID and raises change notification only when the
      // value differs.
      set => SetProperty(primaryEnt.EntityID, value, primaryEnt, (m,a) => primaryEnt.EntityID = a);
    }

    public Color EntityColor
    {
      get => primaryEnt.Color;
      // The lambda's m parameter is primaryEnt itself, so this writes the entity's colour.
      set => SetProperty(primaryEnt.Color, value, primaryEnt, (m, a) => m.Color = a);
    }
    public bool IsWrapped
    {
      get {return SecondaryWindow.IsWrapped;}
      set
      {
        // FreehandWindow is rebuilt with the same polygon rather than changed in place, and only
        // the secondary window is touched; the primary keeps its own flag.
        if (SecondaryWindow.IsWrapped != value)
        {
          secondaryEnt.Window = new FreehandWindow(SecondaryWindow.Polygon, value); ;
          OnPropertyChanged(nameof(IsWrapped));
        }
      }
    }

    #endregion Property Handling

    #region Commands
    [RelayCommand] public void DrawPrimaryWindow() => Draw(primaryEnt);
    [RelayCommand] public void EditCoordinatesPrimaryWindow() => EditCoordinates(primaryEnt);

    [RelayCommand] public void DrawSecondaryWindow() => Draw(secondaryEnt);
    [RelayCommand] public void EditCoordinatesSecondaryWindow() => EditCoordinates(secondaryEnt);

    /// <summary>
    /// Puts the entity into Add mode and waits for one Added event, then returns it to Idle and
    /// lets commands run again.
    /// </summary>
    private void Draw(TempWindowEntity ent)
    {
      AllowCommand = false;
      ent.DrawingStarted?.Invoke();
      ent.EntityMode = eEntityMode.Add;
      // Assigned null first so the lambda can refer to itself and unsubscribe after the first
      // call.
      Action<bool> handler = null!;
      handler = (success) =>
      {
        ent.EntityMode = eEntityMode.Idle;
        ent.Added -= handler;

        if (!success)
        {
          // A failed drawing leaves an empty, unwrapped polygon rather than the previous one.
          ent.Window = new FreehandWindow(new List<TrendPlunge>(), false);
        }

        AllowCommand = true;
      };
      ent.Added += handler;
    }


    /// <summary>
    /// Builds the polygon from the grid and checks it as a whole, showing the errors in a message
    /// box; the result goes back to EditCoordinatesDialogVM.
    /// </summary>
    private bool EditCoordinatesValidator(CoordinateDataGridVM gridVM)
    {
      List<DipsAPI.TrendPlunge> trendPlunges = new();
      for (int i = 0; i < gridVM.RowCount; i++)
      {
        // A row missing either angle is skipped; for example, a row with only a trend filled in
        // adds no vertex.
        if (gridVM.GetData(i,0) is not double slipTrend || gridVM.GetData(i,1) is not double slipPlunge)
          continue;

        TrendPlunge swapped = SphericalConverter.ConvertToTrendPlunge(slipTrend, slipPlunge, _convention.Value);

        // Add to list
        DipsAPI.TrendPlunge entity = DipsAPI.TrendPlunge.FromRadianTrendPlunge(swapped.Trend, swapped.Plunge);
        trendPlunges.Add(entity);
      }

      var validationResult = TrendPlungePolygonValidator.Instance.Validate(trendPlunges);

      if(!validationResult.IsValid)
      {
        dialogLauncher.ShowErrorMessageBox("Edit Coordinates", validationResult.ToString());
      }

      return validationResult.IsValid;
    }

    private void EditCoordinates(TempWindowEntity ent)
    {
      // Windows that are not freehand open no editor.
      if (ent.Window is FreehandWindow freehand)
      {
        ent.EntityMode = eEntityMode.Edit;

        var (orientationLabel1,orientationLabel2) = SphericalConverter.GetLabels(_convention.Value);
        bool isAzimuthFirst = SphericalConverter.IsAzimuthFirstCoordinate(_convention.Value);

        Dictionary<ColumnHeader, string> colKeyMapping = new()
        {
          { new ColumnHeader(orientationLabel1, DipsAPI.UnitDefinition.AngleDegree.Unit??string.Empty, true, typeof(double)), "Orient1" },
          { new ColumnHeader(orientationLabel2, DipsAPI.UnitDefinition.AngleDegree.Unit??string.Empty, true, typeof(double)), "Orient2" },
        };

        // Existing vertices are shown in the convention's two angles, rounded to
        // NumberOfDegreeDecimalPlaces; a null polygon gives an empty grid.
        var vm = new EditCoordinatesDialogVM(colKeyMapping.Keys.ToList(), (freehand.Polygon ?? new List<TrendPlunge>()).Select(r =>
        {
          var trendPlungeData = SphericalConverter.ConvertFromTrendPlunge(r, _convention.Value);
          return new double[] {
            Math.Round(trendPlungeData.Item1, DipsData.FPAngle.NumberOfDegreeDecimalPlaces),
            Math.Round(trendPlungeData.Item2, DipsData.FPAngle.NumberOfDegreeDecimalPlaces)
          };
        }).ToList<IList>(), EditCoordinatesValidator);

        // Each column gets its own angle range: compass trend limits for the azimuth column,
        // otherwise lower-hemisphere plunge limits.
        vm.GridVM.CellValidator = (ColumnHeader col, int row) =>
        {
          double value = (double)vm.GridVM.GetData(row, col);
          // With azimuth first, the Orient1 column is the azimuth; otherwise Orient2 is. For
          // example, isAzimuthFirst false and Orient2 gives false == false, which is true.
          bool isAzimuthColumn = isAzimuthFirst == (colKeyMapping[col] == "Orient1");

          var orientationValidationResult = isAzimuthColumn ? CompassTrendAngleValidator.Instance.Validate(AngleData.FromDegrees(value)) 
            : LowerHemispherePlungeAngleValidator.Instance.Validate(AngleData.FromDegrees(value));

          return (orientationValidationResult.IsValid, orientationValidationResult.ToString()!);
        };

        var dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        vm.Closing += (o, e) =>
        {
          // The grid is read again only when the dialog closed with a true result; rows with an
          // empty cell are dropped.
          if (vm.DialogResult)
          {
            List<TrendPlunge> freehandPolygon = new();
            for (int i = 0; i < vm.GridVM.RowCount; i++)
            {
              object? slipTrend = vm.GridVM.GetData(i, 0);
              object? slipPlunge = vm.GridVM.GetData(i, 1);

              if (slipTrend != null && slipPlunge != null)
              {
                TrendPlunge swapped = SphericalConverter.ConvertToTrendPlunge((double)slipTrend, (double)slipPlunge, _convention.Value);
                freehandPolygon.Add(swapped);
              }
            }
            // The rebuilt window is always unwrapped, whatever the previous IsWrapped value was.
            ent.SourceEdited?.Invoke(new FreehandWindow(freehandPolygon,false));
          }
          // Runs on both OK and cancel, so the entity never stays in Edit mode after the dialog
          // closes.
          ent.EntityMode = eEntityMode.Idle;
        };

        dialogLauncher.ShowDialog(vm, true);
      }
    }
    #endregion Commands
  }
}
