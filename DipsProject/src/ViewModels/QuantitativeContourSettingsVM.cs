/*
 * Edits quantitative contour settings through a validating base class that works on an edit copy.
 * The column list offers only numeric columns. The selected column is stored as a descriptor and
 * looked up again through the column source each time it is read. The local angle lives in its own
 * AngleVM and is read only when GetModel builds a fresh settings object.
 */
using System.Collections.ObjectModel;
using DipsAPI;
using DipsData;
using DipsProject.Validators;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject.ViewModels;

public class QuantitativeContourSettingsVM : ValidateableVMBase<QuantitativeContourSettings>
{
    private readonly IProvideColumnData columnData;

    public QuantitativeContourSettingsVM(QuantitativeContourSettings model, IProvideColumnData columnData)
        : base(model, QuantitativeContourSettingsValidator.Instance)
    {
        this.columnData = columnData;
        // Non-numeric columns never appear as choices.
        var columns = columnData.GetColumns().Where(ColumnHelpers.IsColumnNumeric);
        Columns = new ObservableCollection<IColumnVM>(columns);

        ConeAngleVM = new AngleVM(model.LocalAngle, ConeAngleValidator.Instance);
    }

    public override QuantitativeContourSettings GetModel()
    {
        // This builds a new object from the current fields rather than returning the edit copy;
        // with no column selected, SelectedColumn stays null.
        return new QuantitativeContourSettings
        {
            SelectedColumn = SelectedColumn?.UnitType.Descriptor,
            Interpolation = SelectedInterpolationType.enumValue,
            LocalAngle = ConeAngleVM.GetModel()
        };
    }

    public IEnumerable<IColumnVM> Columns { get; }
    public IColumnVM SelectedColumn
    {
        get
        {
            // Only the descriptor is stored, so the column VM is looked up again on every read.
            return editCopy.SelectedColumn == null ? null : columnData.GetColumnFromDescriptor(editCopy.SelectedColumn.Value);
        }
        set
        {
            // Unlike the other setters, this raises PropertyChanged even when the value is
            // unchanged.
            editCopy.SelectedColumn = value?.UnitType.Descriptor;
            OnPropertyChanged();
        }
    }

    public IEnumerable<InterpolationTypeVM> InterpolationTypes => EnumViewModel<eInterpolation, InterpolationTypeVM>.AllOptions;
    public InterpolationTypeVM SelectedInterpolationType
    {
        get => EnumViewModel<eInterpolation, InterpolationTypeVM>.FromEnumValue(editCopy.Interpolation);
        set
        {
            // The selected value must not be null, because its enumValue is read before comparing.
            SetProperty(editCopy.Interpolation, value.enumValue, editCopy, (m, v) => m.Interpolation = v);
        }
    }

    public AngleVM ConeAngleVM { get; }

    /// <summary>
    /// InverseDistance is the only option declared in this class.
    /// </summary>
    public class InterpolationTypeVM : EnumViewModel<eInterpolation, InterpolationTypeVM>
    {
        public static readonly InterpolationTypeVM InverseDistance = new(eInterpolation.InverseDistance, "Inverse Distance");

        protected InterpolationTypeVM(eInterpolation enumValue, string displayName) : base(enumValue, displayName) { }

        protected override InterpolationTypeVM convertToSelf() => this;
    }
}
