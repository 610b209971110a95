/*
 * Backs the automatic cluster analysis input form. It exposes the analysis settings as bindable
 * properties over the base class's edit copy, and each property is validated when it changes. It
 * also offers a choice of data filter and of extra custom columns, which are split into numeric
 * and categorical lists. The constructor restores a saved filter and column selection. Changes to
 * categorical column selection re-raise the qualitative clustering warning, and
 * GetSelectedExtraColumnHeaders hands the chosen columns back for saving.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsData.PoleData;
using LORRAVIA.CommonCode.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DipsProject.AutomaticClusterAnalysis
{
    public partial class AutomaticClusterInputsVM : ValidateableVMBase<AutomaticClusterAnalysisSettings>
    {
        private readonly IProvideColumnData _columnDataProvider;

        /// <summary>
        /// The toolkit attribute generates a SelectedFilterOption property that raises change
        /// notification.
        /// </summary>
        [ObservableProperty]
        private FilterOption selectedFilterOption;

        [ObservableProperty]
        private bool areInputsEnabled = true;

        /// <summary>
        /// Being private and static, this value is shared by every instance of the view model. It
        /// gates both the categorical section and the warning.
        /// </summary>
        private static bool EnableQualitativeData { get; set; } = true;

        public AutomaticClusterInputsVM(
            AutomaticClusterAnalysisSettings settings,
            FluentValidation.AbstractValidator<AutomaticClusterAnalysisSettings> validator,
            IEnumerable<FilterOption> filterOptions,
            IProvideColumnData columnDataProvider,
            Func<AppAPI.ProtoReference<DataFilter>, IEnumerable<Pole>> getPoles,
            AppAPI.ProtoReference<DataFilter> selectedFilter,
            HashSet<FullDataFormat> selectedExtraColumnHeaders)
            : base(settings, validator)
        {
            _columnDataProvider = columnDataProvider;
            FilterOptions = new ObservableCollection<FilterOption>(filterOptions);

            if (selectedFilter != null)
            {
                // Options whose Filter is null count as non-matching rather than throwing.
                SelectedFilterOption = FilterOptions.FirstOrDefault(f => f.Filter?.Equals(selectedFilter) ?? false);
            }
            // This is the fallback when no filter was saved or none matched. It can still be null
            // if no option is unfiltered.
            if (SelectedFilterOption == null)
            {
                SelectedFilterOption = FilterOptions.FirstOrDefault(f => f.IsUnfiltered);
            }

            NumericExtraColumns = new ObservableCollection<ExtraColumnOption>();
            CategoricalExtraColumns = new ObservableCollection<ExtraColumnOption>();
            InitializeExtraColumns();

            // Saved selections are restored only from a non-empty set. Otherwise each column keeps
            // the IsSelected state that ExtraColumnOption gives it.
            if(selectedExtraColumnHeaders is not null && selectedExtraColumnHeaders.Any())
            {
                foreach(ExtraColumnOption column in NumericExtraColumns.Concat(CategoricalExtraColumns))
                {
                    // Each column is matched by descriptor data name and data format, not by set
                    // equality, and every column is assigned. Columns absent from the saved set
                    // are therefore explicitly deselected. For example, if a column shares a saved
                    // entry's data name but has a different format, it ends up unselected.
                    column.IsSelected = selectedExtraColumnHeaders.Any(savedFormat => savedFormat.Descriptor.DataName == column.Column.UnitType.Descriptor.DataName
                        && savedFormat.Format.DataFormat == column.Column.UnitType.Format.DataFormat);
                }
            }

            // Raised after the restore so bindings re-read the warning against the restored
            // selection.
            OnPropertyChanged(nameof(ShowQualitativeClusteringWarning));
        }

        public ObservableCollection<FilterOption> FilterOptions { get; }

        /// <summary>
        /// Gets or sets whether to use a weighted eigen cluster analysis
        /// </summary>
        [UseModelValidationRules("IsWeighted")]
        public bool Weighted
        {
            get => editCopy.IsWeighted;
            set
            {
                // SetProperty writes into editCopy through the lambda and returns true only when
                // the value actually differs. Validation therefore runs only on real changes.
                if (SetProperty(editCopy.IsWeighted, value, editCopy, (m, v) => m.IsWeighted = v))
                    ValidateProperty(value);
            }
        }

        /// <summary>
        /// Gets or sets the minimum number of clusters
        /// </summary>
        [UseModelValidationRules("MinNumClusters")]
        public int MinNumClusters
        {
            get => editCopy.MinNumClusters;
            set
            {
                if (SetProperty(editCopy.MinNumClusters, value, editCopy, (m, v) => m.MinNumClusters = v))
                    ValidateProperty(value);
            }
        }

        /// <summary>
        /// Gets or sets the maximum number of clusters
        /// </summary>
        [UseModelValidationRules("MaxNumClusters")]
        public int MaxNumClusters
        {
            get => editCopy.MaxNumClusters;
            set
            {
                if (SetProperty(editCopy.MaxNumClusters, value, editCopy, (m, v) => m.MaxNumClusters = v))
                    ValidateProperty(value);
            }

        }

        /// <summary>
        /// Gets or sets the minimum membership degree
        /// </summary>
        [UseModelValidationRules("MinimumMembershipDegreePercent")]
        public double MinMembDegree
        {
            get => editCopy.MinimumMembershipDegreePercent;
            set
            {
                if (SetProperty(editCopy.MinimumMembershipDegreePercent, value, editCopy, (m, v) => m.MinimumMembershipDegreePercent = v))
                    ValidateProperty(value);
            }
        }

        /// <summary>
        /// Gets or sets the confidence interval
        /// </summary>
        [UseModelValidationRules("ConfidenceInterval")]
        public double ConfidenceInterval
        {
            get => editCopy.ConfidenceInterval;
            set
            {
                if (SetProperty(editCopy.ConfidenceInterval, value, editCopy, (m, v) => m.ConfidenceInterval = v))
                    ValidateProperty(value);
            }
        }

        public ObservableCollection<ExtraColumnOption> NumericExtraColumns { get; }
        public ObservableCollection<ExtraColumnOption> CategoricalExtraColumns { get; }

        /// <summary>
        /// The == true comparison turns a null collection into false instead of null.
        /// </summary>
        public bool HasNumericColumns => NumericExtraColumns?.Any() == true;
        public bool HasCategoricalColumns => CategoricalExtraColumns?.Any() == true;

        public bool ShowCategoricalSection
        {
            get
            {
                return EnableQualitativeData;
            }
        }
        public bool ShowQualitativeClusteringWarning
        {
            get
            {
                // The warning appears only when the categorical section is shown and at least one
                // categorical column is ticked.
                return ShowCategoricalSection && CategoricalExtraColumns.Any(c => c.IsSelected);
            }
        }

        /// <summary>
        /// This handler is attached only to categorical options, so ticking a numeric column never
        /// re-evaluates the warning.
        /// </summary>
        private void OnCategoricalExtraColumnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ExtraColumnOption.IsSelected))
            {
                OnPropertyChanged(nameof(ShowQualitativeClusteringWarning));
            }
        }

        private void InitializeExtraColumns()
        {
            // Handlers are detached before the lists are cleared, so a repeated call neither
            // leaves the old options subscribed nor double-subscribes.
            foreach (var column in CategoricalExtraColumns)
            {
                column.PropertyChanged -= OnCategoricalExtraColumnPropertyChanged;
            }
            NumericExtraColumns.Clear();
            CategoricalExtraColumns.Clear();

            var customColumns = _columnDataProvider.GetCustomColumns();
            foreach (var columnVM in customColumns)
            {
                var option = new ExtraColumnOption(columnVM);
                // IsNumeric on the option decides which of the two lists a provider column joins.
                if (option.IsNumeric)
                {
                    NumericExtraColumns.Add(option);
                }
                else
                {
                    CategoricalExtraColumns.Add(option);
                }
            }
            foreach (var column in CategoricalExtraColumns)
            {
                column.PropertyChanged += OnCategoricalExtraColumnPropertyChanged;
            }

            // The computed properties have no backing fields, so they are raised by hand after the
            // lists are rebuilt.
            OnPropertyChanged(nameof(HasNumericColumns));
            OnPropertyChanged(nameof(HasCategoricalColumns));
            OnPropertyChanged(nameof(ShowCategoricalSection));
            OnPropertyChanged(nameof(ShowQualitativeClusteringWarning));
        }

        public HashSet<FullDataFormat> GetSelectedExtraColumnHeaders()
        {
            // Numeric and categorical selections are merged into one set of column unit types.
            // Duplicates collapse according to FullDataFormat's equality.
            return NumericExtraColumns.Concat(CategoricalExtraColumns).Where(c => c.IsSelected).Select(c => c.Column.UnitType).ToHashSet();
        }
    }
}
