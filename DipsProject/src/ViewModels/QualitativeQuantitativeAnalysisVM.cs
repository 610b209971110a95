/*
 * Edits settings for an analysis that either groups poles by the distinct text values of one
 * column (qualitative) or bins a numeric column (quantitative). Every property reads and writes
 * the base class's editCopy, and GetModel builds a fresh settings object from them. Choosing a
 * column rebuilds the checklist of distinct values with their counts. It also recomputes the
 * automatic min/max held by the nested CustomRangeVM, which a change of log or normal scale
 * recomputes too. The constructor restores saved ticks when a column was saved; otherwise every
 * value starts ticked.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsComputeFlow.Data;
using DipsProject.Validators;
using FluentValidation;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

namespace DipsProject.ViewModels
{
    public class QualitativeQuantitativeAnalysisVM : ValidateableVMBase<QualitativeQuantitativeAnalysisSettings>
    {
        private readonly IProvideColumnData columnData;
        private readonly IEnumerable<PoleWithExtraData> pweds;

        public QualitativeQuantitativeAnalysisVM(QualitativeQuantitativeAnalysisSettings model, IProvideColumnData columnData, IEnumerable<PoleWithExtraData> pweds, AbstractValidator<QualitativeQuantitativeAnalysisSettings> validator) : base(model, validator)
        {
            // CustomRangeVM and the two fields below must exist before SelectedColumn is first
            // assigned, because that setter reads columnData, pweds and
            // CustomRangeVM.ApplyCustomRange.
            this.CustomRangeVM = new CustomRangeVM(model.CustomRange, CustomRangeValidator.Instance);

            this.columnData = columnData;
            this.pweds = pweds;

            this.Model = model;

            this.Weighted = model.IsWeighted;

            var cols = columnData.GetColumns();
            this.Columns = new ObservableCollection<IColumnVM>(cols);
            this.ChecklistItems = new ObservableCollection<ChecklistAllocatedItem>();

            if (model.SelectedColumn is not null)
            {
                // An unresolvable descriptor falls back to the first column, and First throws when
                // GetColumns returned none. The assignment goes through the setter, which already
                // fills the checklist with every value ticked.
                this.SelectedColumn = columnData.GetColumnFromDescriptor(model.SelectedColumn.Value) ?? this.Columns.First();

                StringIfyingColumnVM stringifier = new StringIfyingColumnVM(this.SelectedColumn);

                // A null saved list becomes an empty set, so every row starts unticked; the set
                // also collapses duplicate names and gives quick lookups.
                var allocated = model.AllocatedItems is null ? [] : model.AllocatedItems.ToHashSet();
                // Stringified values are grouped and counted, then sorted by text: values "B",
                // "A", "B" give ("A", 1) and ("B", 2).
                var ordered = pweds.Select(x => stringifier.GetDataFromPole(x)).GroupBy(x => x).Select(x => (x.Key, x.Count())).OrderBy(x => x.Key);
                // Clears the all-ticked rows the setter just added, so only the saved ticks
                // remain.
                ChecklistItems.Clear();
                foreach (var item in ordered)
                {
                    ChecklistItems.Add(new(item.Key, allocated.Contains(item.Key), item.Item2));
                }
            }
            else
            {
                SelectedColumn = this.Columns.First();
                UpdateChecklistDefault();
            }

            UpdateMinMaxAutoRange();

            // The custom range can be edited only in quantitative mode; the two mode setters keep
            // this in step.
            CustomRangeVM.IsEnabled = model.AnalysisType == eAnalysisType.Quantitative;
            CustomRangeVM.IsLogarithmicMode = model.Logarithmic;

            SelectAllCommand = new RelayCommand(SelectAll);
            UnselectAllCommand = new RelayCommand(UnselectAll);
        }

        public QualitativeQuantitativeAnalysisSettings Model { get; }

        /// <summary>
        /// AllocatedItems lists the ticked names in checklist order, and SelectedColumn stores the
        /// current column's descriptor.
        /// </summary>
        public override QualitativeQuantitativeAnalysisSettings GetModel()
        {
            return new QualitativeQuantitativeAnalysisSettings
            {
                SelectedColumn = this.SelectedColumn.UnitType.Descriptor,
                AnalysisType = this.IsQualitativeSelected ? eAnalysisType.Qualitative : eAnalysisType.Quantitative,
                AllocatedItems = this.ChecklistItems.Where(x => x.IsChecked).Select(x => x.Name).ToList(),
                CustomRange = this.CustomRangeVM.GetModel(),
                IsWeighted = this.Weighted,
                Logarithmic = this.IsLogarithmicSelected,
                NumBins = this.NumBins,
            };
        }

        /// <summary>
        /// IsQualitativeSelected and IsQuantitativeSelected form a radio pair over one
        /// AnalysisType. Setting one true writes the type, then sets the other false, and that
        /// nested call finds nothing to change. Setting one false on its own leaves the type
        /// unchanged and only raises notices.
        /// </summary>
        public bool IsQualitativeSelected
        {
            get
            {
                return this.editCopy.AnalysisType == eAnalysisType.Qualitative;
            }
            set
            {
                if ((this.editCopy.AnalysisType == eAnalysisType.Qualitative) != value)
                {
                    if (value)
                    {
                        this.editCopy.AnalysisType = eAnalysisType.Qualitative;
                        IsQuantitativeSelected = false;
                    }
                    OnPropertyChanged(nameof(IsQualitativeSelected));
                    OnPropertyChanged(nameof(IsQuantitativeSelected));
                    CustomRangeVM.IsEnabled = this.IsQuantitativeSelected;
                }
            }
        }
        public bool IsQuantitativeSelected
        {
            get
            {
                return this.editCopy.AnalysisType == eAnalysisType.Quantitative;
            }
            set
            {
                if ((this.editCopy.AnalysisType == eAnalysisType.Quantitative) != value)
                {
                    if (value)
                    {
                        this.editCopy.AnalysisType = eAnalysisType.Quantitative;
                        IsQualitativeSelected = false;
                    }
                    OnPropertyChanged(nameof(IsQuantitativeSelected));
                    OnPropertyChanged(nameof(IsQualitativeSelected));
                    CustomRangeVM.IsEnabled = this.IsQuantitativeSelected;
                }
            }
        }

        /// <summary>
        /// Only double or nullable double columns can be binned as numbers.
        /// </summary>
        public bool CanQuant => this.SelectedColumn is IColumnVM<double> or IColumnVM<double?>;

        public bool Weighted
        {
            get
            {
                return this.editCopy.IsWeighted;
            }
            set
            {
                // Writes through to editCopy and raises the change notice only when the value
                // differs.
                SetProperty(this.editCopy.IsWeighted, value, this.editCopy, (m, v) => m.IsWeighted = v);
            }
        }

        public ObservableCollection<IColumnVM> Columns { get; }

        public IColumnVM SelectedColumn
        {
            get
            {
                // Resolved from the stored descriptor on every read. The constructor always
                // assigns a column, so the descriptor is set before any read.
                return columnData.GetColumnFromDescriptor(this.editCopy.SelectedColumn!.Value);
            }
            set
            {
                // Order matters here. The descriptor is stored and CanQuant re-announced first. A
                // non-numeric column then forces qualitative mode. Finally the checklist is
                // rebuilt with every value ticked, discarding earlier ticks, and the range is
                // refreshed.
                this.editCopy.SelectedColumn = value.UnitType.Descriptor;
                OnPropertyChanged(nameof(SelectedColumn));
                OnPropertyChanged(nameof(CanQuant));

                if (!CanQuant && IsQuantitativeSelected)
                {
                    IsQualitativeSelected = true;
                }

                UpdateChecklistDefault();
                UpdateMinMaxAutoRange();

                OnPropertyChanged(nameof(ChecklistItems));
            }
        }

        public ObservableCollection<ChecklistAllocatedItem> ChecklistItems { get; }

        /// <summary>
        /// Rebuilds the checklist from the selected column's values with every row ticked. Values
        /// "x", "y", "x" give rows x (count 2) and y (count 1).
        /// </summary>
        private void UpdateChecklistDefault()
        {
            var col = this.SelectedColumn;
            ChecklistItems.Clear();

            StringIfyingColumnVM stringifier = new StringIfyingColumnVM(col);

            var ordered = pweds.Select(x => stringifier.GetDataFromPole(x)).GroupBy(x => x).Select(x => (x.Key, x.Count())).OrderBy(x => x.Key);
            foreach (var item in ordered)
            {
                ChecklistItems.Add(new(item.Key, true, item.Item2));
            }
        }

        public ICommand SelectAllCommand { get; }
        public ICommand UnselectAllCommand { get; }
        /// <summary>
        /// Each item raises its own IsChecked notice, but only the items whose tick actually flips.
        /// </summary>
        private void SelectAll()
        {
            foreach (var x in ChecklistItems)
            {
                x.IsChecked = true;
            }
            OnPropertyChanged(nameof(ChecklistItems));
        }
        private void UnselectAll()
        {
            foreach (var x in ChecklistItems)
            {
                x.IsChecked = false;
            }
            OnPropertyChanged(nameof(ChecklistItems));
        }

        public CustomRangeVM CustomRangeVM { get; }

        [UseModelValidationRules(nameof(QualitativeQuantitativeAnalysisSettings.NumBins))]
        public int NumBins
        {
            get => this.editCopy.NumBins;
            set => SetProperty(this.editCopy.NumBins, value, this.editCopy, (m, v) => m.NumBins = v);
        }

        /// <summary>
        /// IsNormalSelected and IsLogarithmicSelected share one Logarithmic flag. Setting
        /// IsNormalSelected true first sets IsLogarithmicSelected false, which stores false,
        /// switches CustomRangeVM out of log mode and recomputes the range. It then stores false
        /// again and recomputes once more.
        /// </summary>
        public bool IsNormalSelected
        {
            get
            {
                return !this.editCopy.Logarithmic;
            }
            set
            {
                if (!this.editCopy.Logarithmic != value)
                {
                    if (value)
                    {
                        IsLogarithmicSelected = false;
                    }
                    this.editCopy.Logarithmic = !value;
                    OnPropertyChanged(nameof(IsNormalSelected));
                    UpdateMinMaxAutoRange();
                }
            }
        }
        public bool IsLogarithmicSelected
        {
            get
            {
                return this.editCopy.Logarithmic;
            }
            set
            {
                if (this.editCopy.Logarithmic != value)
                {
                    this.editCopy.Logarithmic = value;
                    OnPropertyChanged(nameof(IsLogarithmicSelected));
                    this.CustomRangeVM.IsLogarithmicMode = value;
                    if (this.editCopy.Logarithmic)
                    {
                        IsNormalSelected = false;
                    }
                    UpdateMinMaxAutoRange();
                }
            }
        }

        /// <summary>
        /// Refills CustomRangeVM's Min and Max only while no custom range is applied. In log mode
        /// only positive values count, and the bounds are base-10 logs. For values 1, 10 and 1000,
        /// log mode gives 0 to 3 and normal mode gives 1 to 1000.
        /// </summary>
        private void UpdateMinMaxAutoRange()
        {
            // Min and max need to be recaulcualted anytime:
            // - IsNormalSelected property changes
            // - SelectedColumn propert changes
            if (!CustomRangeVM.ApplyCustomRange)
            {
                // Starting from the opposite extremes lets the first value seen replace both
                // bounds.
                double min = double.MaxValue;
                double max = double.MinValue;

                // Assume Data is Pole-Based and Numeric
                if (SelectedColumn is IColumnVM<double> dCol)
                {

                    if (IsLogarithmicSelected)
                    {
                        foreach (var v in pweds.Select(x => dCol.GetDataFromPole(x)).Where(x => x > 0))
                        {
                            double l = Math.Log10(v);
                            min = Math.Min(min, l);
                            max = Math.Max(max, l);
                        }
                    }
                    else
                    {
                        foreach (var v in pweds.Select(x => dCol.GetDataFromPole(x)))
                        {
                            min = Math.Min(min, v);
                            max = Math.Max(max, v);
                        }
                    }
                }
                // Assume Data is Pole-Based and Numeric
                else if (SelectedColumn is IColumnVM<double?> dColNullable)
                {

                    if (IsLogarithmicSelected)
                    {
                        // Zero, negative and null values are skipped, since Log10 needs a positive
                        // number.
                        foreach (var v in pweds.Select(x => dColNullable.GetDataFromPole(x)).Where(x => x is not null && x > 0))
                        {
                            if (v is double dv)
                            {
                                double l = Math.Log10(dv);
                                min = Math.Min(min, l);
                                max = Math.Max(max, l);
                            }
                        }
                    }
                    else
                    {
                        // Null cells are skipped; every other value counts.
                        foreach (var v in pweds.Select(x => dColNullable.GetDataFromPole(x)))
                        {
                            if (v is double dv)
                            {
                                min = Math.Min(min, dv);
                                max = Math.Max(max, dv);
                            }
                        }
                    }
                }

                // A bound still at its starting extreme means no value qualified, whether the
                // column is not numeric, empty, or has no positive values in log mode. Both bounds
                // then fall back to 0.
                CustomRangeVM.Min = min == double.MaxValue ? 0 : min;
                CustomRangeVM.Max = max == double.MinValue ? 0 : max;
            }
        }
    }
}
