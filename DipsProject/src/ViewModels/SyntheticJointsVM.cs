/*
 * Edits the settings for generating synthetic joints. Joint sets live in a four-column grid whose
 * third column holds either a standard deviation cone angle or a Fisher K, depending on the
 * selected distribution definition. The constructor builds the grid for the model's definition,
 * and the scalar settings read and write an edit copy. GetModel assembles a new settings object
 * from the grid rows, the edit copy and the two angle editors. Switching the definition snapshots
 * the rows, converts them and replaces the grid with the other layout, then raises a change
 * notification so views rebind to the new grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DipsAPI;
using DipsData;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using UnitDefinition = DipsAPI.UnitDefinition;
using System.Collections;
using DipsAPI.CoreTypes;
using DipsProject.Validators;

namespace DipsProject.ViewModels
{
    public class SyntheticJointsVM: ValidateableVMBase<SyntheticJointsSettings>
    {
        public SyntheticJointsVM(SyntheticJointsSettings model) : base(
            model,
            SyntheticJointsSettingsValidator.Instance)
        {
            // GridVM has to exist before SelectedFisherDistributionDefinition is assigned below,
            // because that setter reads the current grid rows before it compares values.
            GridVM = model.FisherDistributionDefinition == eFisherDistributionDefinition.StandardDeviation
                ? GetJointSetsStandardDeviation(model.JointSets)
                : GetJointSetsFisherK(model.JointSets);
            GridVM.AddRow();
            DipErrorAngleVM = new AngleVM(model.DipError, LowerHemispherePlungeAngleValidator.Instance);
            DipDirectionErrorAngleVM = new AngleVM(model.DipDirectionError, CompassTrendAngleValidator.Instance);

            SelectedErrorType = ErrorTypeVM.FromEnumValue(model.ErrorType);
            SelectedFisherDistributionDefinition = FisherDistributionDefinitionVM.FromEnumValue(model.FisherDistributionDefinition);
        }

        public CoordinateDataGridVM GridVM { get; private set; }

        /// <summary>
        /// Builds the standard deviation layout. The dictionary maps each column header to the
        /// SyntheticJointSet property name, and it supplies both the grid's column list and,
        /// through the validator lambda, the property checked for each column. Column order here
        /// must match the indexes used by GetRow.
        /// </summary>
        private CoordinateDataGridVM GetJointSetsStandardDeviation(List<SyntheticJointSet> jointSets)
        {
            var columnHeader2PropertyNames = new Dictionary<ColumnHeader, string>
            {
                { new ColumnHeader("Mean Dip", UnitDefinition.AngleDegree.Unit, true, typeof(double), 0.0), "MeanDip" },
                {
                    new ColumnHeader("Mean Dip Direction", UnitDefinition.AngleDegree.Unit, true, typeof(double), 0.0),
                    "MeanDipDirection"
                },
                {
                    new ColumnHeader("Standard Deviation (Cone Angle)", UnitDefinition.AngleDegree.Unit, true,
                        typeof(double), 10.0), "StandardDeviation"
                },
                {
                    new ColumnHeader("Joint Quantity", UnitDefinition.Unitless.Unit, true, typeof(int), 0),
                    "JointQuantity"
                }
            };
            // Each joint set becomes one boxed row in column order. The three angles are rounded
            // to FPAngle.NumberOfDegreeDecimalPlaces, and the joint quantity stays an int.
            return new CoordinateDataGridVM(
                columnHeader2PropertyNames.Keys.ToList(),
                jointSets.Select(r => (IList)new[]
                {
                    Math.Round(r.MeanDip.Degrees, FPAngle.NumberOfDegreeDecimalPlaces),
                    Math.Round(r.MeanDipDirection.Degrees, FPAngle.NumberOfDegreeDecimalPlaces),
                    Math.Round(r.StandardDeviation.Degrees, FPAngle.NumberOfDegreeDecimalPlaces),
                    r.JointQuantity
                }).ToList(),
                (col, row) => CellValidator(columnHeader2PropertyNames, col, row));
        }

        /// <summary>
        /// Same layout as the standard deviation grid, except that the third column holds Fisher K
        /// as a unitless double, passed through without rounding.
        /// </summary>
        private CoordinateDataGridVM GetJointSetsFisherK(List<SyntheticJointSet> jointSets)
        {
            var columnHeader2PropertyNames = new Dictionary<ColumnHeader, string>
            {
                { new ColumnHeader("Mean Dip", UnitDefinition.AngleDegree.Unit, true, typeof(double), 0.0), "MeanDip" },
                {
                    new ColumnHeader("Mean Dip Direction", UnitDefinition.AngleDegree.Unit, true, typeof(double), 0.0),
                    "MeanDipDirection"
                },
                {
                    new ColumnHeader("Fisher K", UnitDefinition.Unitless.Unit, true,
                        typeof(double), 70.0), "FisherK"
                },
                {
                    new ColumnHeader("Joint Quantity", UnitDefinition.Unitless.Unit, true, typeof(int), 0),
                    "JointQuantity"
                }
            };
            return new CoordinateDataGridVM(
                columnHeader2PropertyNames.Keys.ToList(),
                jointSets.Select(r => (IList)new[]
                {
                    Math.Round(r.MeanDip.Degrees, FPAngle.NumberOfDegreeDecimalPlaces),
                    Math.Round(r.MeanDipDirection.Degrees, FPAngle.NumberOfDegreeDecimalPlaces),
                    r.FisherK,
                    r.JointQuantity
                }).ToList(),
                (col, row) => CellValidator(columnHeader2PropertyNames, col, row));
        }
        
        /// <summary>
        /// Validates one cell by rebuilding its whole row as a SyntheticJointSet and running the
        /// joint set validator restricted to that column's property, so only that property's rules
        /// can report. The same validator instance serves both layouts; in the Fisher K layout the
        /// included property is FisherK. A column that is not in the map counts as valid, with an
        /// empty message.
        /// </summary>
        private (bool isValid, string errorMessage) CellValidator(Dictionary<ColumnHeader, string> columnHeader2PropertyNames, ColumnHeader col, int row)
        {
            if (columnHeader2PropertyNames.TryGetValue(col, out var propName))
            {
                var validationResult = SyntheticJointSetStandardDeviationValidator.Instance.Validate(GetRow(row), x => x.IncludeProperties(propName));
                return (validationResult.IsValid, validationResult.ToString());
            }

            return (true, string.Empty);
        }


        public bool ApplyRandomJoints
        {
            get => editCopy.ApplyRandomJoints;
            // The value lives only in the edit copy: SetProperty writes it through the callback,
            // and the getter reads it back from there.
            set => SetProperty(editCopy.ApplyRandomJoints, value, editCopy, (m, v) => m.ApplyRandomJoints = v);
        }


        [UseModelValidationRules("RandomJointQuantity")]
        public int RandomJointQuantity
        {
            get => editCopy.RandomJointQuantity;
            set => SetProperty(editCopy.RandomJointQuantity, value, editCopy, (m, v) => m.RandomJointQuantity = v);
        }

        public bool ApplyError
        {
            get => editCopy.ApplyError;
            set => SetProperty(editCopy.ApplyError, value, editCopy, (m, v) => m.ApplyError = v);
        }

        public AngleVM DipErrorAngleVM { get; }
        public AngleVM DipDirectionErrorAngleVM { get; }


        public IEnumerable<ErrorTypeVM> ErrorTypes => ErrorTypeVM.AllOptions;

        public ErrorTypeVM SelectedErrorType
        {
            get => ErrorTypeVM.FromEnumValue(editCopy.ErrorType);
            // Only the enum value is stored; the getter rebuilds the wrapper with FromEnumValue on
            // each read.
            set => SetProperty(editCopy.ErrorType, value.enumValue, editCopy, (m, v) => m.ErrorType = v);
        }
        
        public IEnumerable<FisherDistributionDefinitionVM> FisherDistributionDefinitions => FisherDistributionDefinitionVM.AllOptions;

        public FisherDistributionDefinitionVM SelectedFisherDistributionDefinition
        {
            get => FisherDistributionDefinitionVM.FromEnumValue(editCopy.FisherDistributionDefinition);
            set
            {
                // The rows are captured before the definition changes, because GetRow decides what
                // the third column means from the selected definition. Read after the change, a
                // standard deviation cell would be taken as a Fisher K, or the reverse.
                var oldSelection = GetJointSets().ToList();
                // The grid is rebuilt only when SetProperty reports that the value actually
                // changed, so choosing the current definition again keeps the existing grid and
                // its edits.
                if (SetProperty(editCopy.FisherDistributionDefinition, value.enumValue, editCopy, (m, v) => m.FisherDistributionDefinition = v))
                {
                    // For example, a row with dip 30, dip direction 120, cone 15 and quantity 50
                    // becomes dip 30, dip direction 120, K 70 and quantity 50 when switching to
                    // Fisher K.
                    var jointSets = ConvertJointSetsForDistribution(oldSelection, value.enumValue);
                    GridVM = value.enumValue == eFisherDistributionDefinition.StandardDeviation
                        ? GetJointSetsStandardDeviation(jointSets)
                        : GetJointSetsFisherK(jointSets);
                    // GridVM is replaced with a new object, and its private setter raises nothing,
                    // so views bound to the old grid depend on this explicit notification.
                    OnPropertyChanged(nameof(GridVM));
                }
            }
        }
        
        /// <summary>
        /// Build joint sets for the target definition, keeping mean dip and mean dip direction and resetting SD / Fisher K of the target definition to its default
        /// </summary>
        /// <param name="jointSets">current joint sets</param>
        /// <param name="target">new definition</param>
        private static List<SyntheticJointSet> ConvertJointSetsForDistribution(List<SyntheticJointSet> jointSets, eFisherDistributionDefinition target)
        {
            // The two defaults, 10 degrees and 70, match the third-column values given to the
            // column headers of the two layouts. The field for the other definition is carried
            // over unchanged but is not shown in the new grid.
            if (target == eFisherDistributionDefinition.StandardDeviation)
            {
                return jointSets.Select(r => {
                    var newJointSet = new SyntheticJointSet
                    {
                        MeanDip = r.MeanDip, MeanDipDirection = r.MeanDipDirection, StandardDeviation = AngleData.FromDegrees(10.0), JointQuantity = r.JointQuantity, FisherK = r.FisherK
                    };

                    return newJointSet;

                }).ToList();
            }
            else
            {
                return jointSets.Select(r => {
                    
                    var newJointSet = new SyntheticJointSet
                    {
                        MeanDip = r.MeanDip, MeanDipDirection = r.MeanDipDirection, StandardDeviation = r.StandardDeviation, JointQuantity = r.JointQuantity, FisherK = 70
                    };

                    return newJointSet;

                }).ToList();

            }
        }
        
        /// <summary>
        /// Yields lazily, one joint set per grid row, reading the cells only when the sequence is
        /// enumerated. Callers that need a fixed snapshot, like the definition setter, materialize
        /// it with ToList before anything changes.
        /// </summary>
        private IEnumerable<SyntheticJointSet> GetJointSets()
        {
            for (var row = 0; row < GridVM.RowCount; row++)
            {
                yield return GetRow(row);
            }
        }
        
        /// <summary>
        /// Reads cells by column index and uses the selected definition to decide whether column 2
        /// is a cone angle in degrees or a Fisher K. The first three cells are cast straight to
        /// double, so they must hold boxed doubles. Joint quantity goes through Convert.ToInt32,
        /// which accepts an int and rounds a double to the nearest integer with ties to even, so
        /// 12.5 gives 12.
        /// </summary>
        private SyntheticJointSet GetRow(int row)
        {
            if (SelectedFisherDistributionDefinition.enumValue == eFisherDistributionDefinition.StandardDeviation)
            {
                return new SyntheticJointSet
                { 
                    MeanDip = AngleData.FromDegrees((double)GridVM.GetData(row, 0)),
                    MeanDipDirection = AngleData.FromDegrees((double)GridVM.GetData(row, 1)), 
                    StandardDeviation = AngleData.FromDegrees((double)GridVM.GetData(row, 2)),
                    JointQuantity =  Convert.ToInt32(GridVM.GetData(row, 3))
                };
            }
            else
            {
                return new SyntheticJointSet
                {
                    MeanDip = AngleData.FromDegrees((double)GridVM.GetData(row, 0)),
                    MeanDipDirection = AngleData.FromDegrees((double)GridVM.GetData(row, 1)), 
                    FisherK = (double)GridVM.GetData(row, 2),
                    JointQuantity =  Convert.ToInt32(GridVM.GetData(row, 3))
                };
            }
        }
        
        /// <summary>
        /// Returns a fresh settings object on each call. The joint sets come from the grid, the
        /// flags and the error type from the edit copy, and the two error angles from their own
        /// angle VMs rather than the edit copy.
        /// </summary>
        public override SyntheticJointsSettings GetModel()
        {
            return new SyntheticJointsSettings
            {
                JointSets = GetJointSets().ToList(), ApplyError = ApplyError, ApplyRandomJoints = ApplyRandomJoints,
                RandomJointQuantity = RandomJointQuantity,
                DipError = DipErrorAngleVM.GetModel(),
                DipDirectionError = DipDirectionErrorAngleVM.GetModel(), 
                ErrorType = SelectedErrorType.enumValue,
                FisherDistributionDefinition = SelectedFisherDistributionDefinition.enumValue
            };
        }
        
        /// <summary>
        /// Each static instance pairs one eSyntheticJointError value with the text shown for it;
        /// convertToSelf returns the instance itself to the generic base.
        /// </summary>
        public class ErrorTypeVM : EnumViewModel<eSyntheticJointError, ErrorTypeVM>
        {
            protected ErrorTypeVM(eSyntheticJointError enumValue, string displayName) : base(enumValue, displayName)
            {
            }

            public static readonly ErrorTypeVM Normal = new(eSyntheticJointError.Normal, "Normal");
            public static readonly ErrorTypeVM Uniform = new(eSyntheticJointError.Uniform, "Uniform");
            public static readonly ErrorTypeVM RoundOff = new(eSyntheticJointError.RoundOff, "Round Off");
            
            protected override ErrorTypeVM convertToSelf() => this;
        }
        
        public class FisherDistributionDefinitionVM : EnumViewModel<eFisherDistributionDefinition, FisherDistributionDefinitionVM>
        {
            protected FisherDistributionDefinitionVM(eFisherDistributionDefinition enumValue, string displayName) : base(enumValue, displayName)
            {
            }

            /// <summary>
            /// Despite their field names, these two instances hold the StandardDeviation and
            /// FisherK definitions.
            /// </summary>
            public static readonly FisherDistributionDefinitionVM Normal = new(eFisherDistributionDefinition.StandardDeviation, "Standard Deviation");
            public static readonly FisherDistributionDefinitionVM Uniform = new(eFisherDistributionDefinition.FisherK, "Fisher K");
            
            protected override FisherDistributionDefinitionVM convertToSelf() => this;
        }
    }
}
