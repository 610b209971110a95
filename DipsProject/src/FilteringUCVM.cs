/*
 * A dialog view model for editing a list of named data filters. It works on the caller's filter
 * list in place and tracks one selected filter, exposing that filter's name and filter string for
 * binding. Commands add, delete, duplicate, import and export filters, or create a new file from
 * the selected filter string. Changing the selection raises the dependent property notifications
 * and refreshes the CanExecute state of the selection-bound commands. OkayAction validates every
 * filter and closes the dialog only when all of them pass. DataFilterVM wraps a DataFilter model,
 * editing its edit copy and validating it with a shared validator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using FluentValidation.Results;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Validation;

namespace DipsProject
{
    public partial class FilteringUCVM : DialogViewModelBase, IResizableDialogViewModel
    {
        /// <summary>
        /// Holds the rows returned by processedData.GetData() and is exposed unchanged as
        /// FilterSource.
        /// </summary>
        private readonly IList data;
        private Func<DataFilterVM, IEnumerable<string>> viewsUsingFilter;
        private readonly Action<string> createNewDipsFileFromFilter;
        private DataFilterVM selectedDataFilter;
        /// <summary>
        /// Filled in during field initialisation by sending a request through the default
        /// WeakReferenceMessenger and taking whatever launcher the recipient returns.
        /// </summary>
        private readonly IDialogLauncher dialogLauncher = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

        public FilteringUCVM(IList<DataFilterVM> dataFilters, IList<FilterableData> filterableData, IProvideProcessedDipsData processedData, Func<DataFilterVM, IEnumerable<string>> viewsUsingFilter, Action<string> createNewDipsFileFromFilter)
        {
            data = processedData.GetData();
            this.filterableData = filterableData;
            this.dataFilters = dataFilters;
            this.viewsUsingFilter = viewsUsingFilter;

            // dataFilters must be assigned before this point, because AddFilter reads the existing
            // names from it. An empty list therefore still opens the dialog with one new, selected
            // filter.
            SelectedDataFilter = dataFilters.FirstOrDefault();

            if (SelectedDataFilter == null)
            {
                AddFilter();
            }

            this.createNewDipsFileFromFilter = createNewDipsFileFromFilter;
        }

        public override void OkayAction()
        {
            // ToList runs each filter's validation once, pairing the filter's name with its result
            // for both the check and the message.
            var validationResults = dataFilters.Select(x => (x.Name, x.RunValidateModel())).ToList();

            if (validationResults.All(x => x.Item2.IsValid))
            {
                base.OkayAction();
            }
            else
            {
                // Builds one line per filter in list order, showing the filter name followed by
                // the ValidationResult text, and joins the lines with newlines.
                dialogLauncher.ShowErrorMessageBox(DefaultTitle, string.Join("\n", validationResults.Select(x => $"Filter '{x.Item1}': {x.Item2}")));
            }
        }

        public IList FilterSource => data;
        public IList<FilterableData> filterableData { get; }

        public IList<DataFilterVM> dataFilters { get; set; }

        public DataFilterVM SelectedDataFilter
        {
            get => selectedDataFilter;
            set
            {
                // The comparison is by reference, so reassigning the same filter raises nothing.
                // Any other change refreshes the name, filter string, HasSelectedDataFilter and
                // the four commands guarded by IsSelected.
                if (selectedDataFilter != value)
                {
                    selectedDataFilter = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(FilterName));
                    OnPropertyChanged(nameof(FilterString));
                    OnPropertyChanged(nameof(HasSelectedDataFilter));
                    CreateNewFileCommand.NotifyCanExecuteChanged();
                    DeleteFilterCommand.NotifyCanExecuteChanged();
                    ExportFilterCommand.NotifyCanExecuteChanged();
                    DuplicateFilterCommand.NotifyCanExecuteChanged();
                }
            }
        }

        public bool HasSelectedDataFilter => selectedDataFilter != null;

        public string FilterString
        {
            get => selectedDataFilter?.FilterString;
            set
            {
                // A null or unchanged value is ignored. PropertyChanged is still raised in every
                // case, so a bound view re-reads the stored value even when its input was
                // rejected.
                if (selectedDataFilter != null && selectedDataFilter.FilterString != value && value != null)
                {
                    selectedDataFilter.FilterString = value;
                }
                OnPropertyChanged(nameof(FilterString));
            }
        }

        public string FilterName
        {
            get => selectedDataFilter?.Name;
            set
            {
                // A null name or a missing selection is ignored. No PropertyChanged is raised on
                // this view model for FilterName.
                if (selectedDataFilter != null && value != null)
                {
                    selectedDataFilter.Name = value;
                }
            }
        }

        /// <summary>
        /// Called when editing the name of the filter
        /// </summary>
        /// <param name="name"></param>
        /// <returns>true if the name is valid and unique amongst dataFilters</returns>
        public bool IsFilterNameUnique(string name)
        {
            if (!dataFilters.Any())
            {
                return true; // Data filters are empty
            }
            // Treat empty string as empty data filter.
            if (dataFilters.Any() && string.IsNullOrWhiteSpace(name))
            {
                return false;
            }
            // The selected-name shortcut compares case-sensitively, but the final check does not.
            // For example, if "Filter 1" is selected, the name "filter 1" skips this shortcut and
            // then matches the selected filter itself, so it returns false.
            if (selectedDataFilter?.Name == name)
            {
                return true; // The provided name is the same of the current selected filter
            }
            return !dataFilters.Any(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); // The selected filter name is unique to the rest of the filters
        }

        /// <summary>
        /// Exposes the uniqueness check as a delegate so it can be bound or passed on.
        /// </summary>
        public Func<string, bool> IsNameUniqueFunc => IsFilterNameUnique;

        [RelayCommand]
        private void AddFilter()
        {
            // The new filter gets a default name derived from "Filter" and the existing names,
            // plus an empty filter string. It is appended to the list and becomes the selection.
            var filter = new DataFilterVM(new DataFilter()
            {
                Name = NameGenerationHelper.GetNextUniqueDefaultName("Filter", dataFilters.Select(x => x.Name)),
                FilterString = string.Empty,
            });

            dataFilters.Add(filter);
            SelectedDataFilter = filter;
        }

        /// <summary>
        /// Backs CanExecute for the delete, create, export and duplicate commands. It is
        /// re-evaluated only when the SelectedDataFilter setter calls NotifyCanExecuteChanged.
        /// </summary>
        private bool IsSelected => SelectedDataFilter != null;

        [RelayCommand(CanExecute = nameof(IsSelected))]
        private void DeleteFilter()
        {
            if (SelectedDataFilter != null)
            {
                // Asks the supplied callback which views use this filter. Declining the
                // confirmation returns early and leaves the list unchanged.
                var views = viewsUsingFilter(SelectedDataFilter).ToList();
                if (views.Any())
                {
                    if (!dialogLauncher.ShowYesNoMessageBox("Filter Options", $"The filter '{SelectedDataFilter.Name}' is used in the following view(s): {string.Join(", ", views)}.\nDeleting this filter will clear the applied filter from those view(s).\n\nDo you want to proceed?", out var _))
                        return;
                }

                // The index is captured before removal so the selection can move to the previous
                // item. Removing index 2 of [A, B, C] selects B, removing index 0 selects the new
                // first item B, and an emptied list selects null.
                var index = dataFilters.IndexOf(SelectedDataFilter);
                var previous = SelectedDataFilter;
                dataFilters.Remove(previous);
                SelectedDataFilter = dataFilters.Any() ? dataFilters.ElementAt(Math.Max(0, index - 1)) : null;
            }
        }

        [RelayCommand(CanExecute = nameof(IsSelected))]
        private void CreateNewFile()
        {
            // The command stays enabled when a filter is selected, but an empty filter string
            // makes it do nothing.
            if (SelectedDataFilter != null && !string.IsNullOrEmpty(SelectedDataFilter.FilterString))
            {
                createNewDipsFileFromFilter.Invoke(SelectedDataFilter.FilterString);
            }
        }

        [RelayCommand(CanExecute = nameof(IsSelected))]
        private void ExportFilter()
        {
            if (SelectedDataFilter != null && !string.IsNullOrEmpty(SelectedDataFilter.FilterString))
            {
                // Uses the file dialog filter format of description|pattern pairs separated by
                // bars.
                var filter = "Dips data filter files (*.datafilter)|*.datafilter|All Files (*.*)|*.*";
                if (dialogLauncher.ShowSaveFileDialog("DataFilter", filter, out var filename))
                {
                    // Only the name and filter string are copied into a fresh DataFilter before
                    // writing.
                    Dips9DataFilterFile.WriteFile(new DataFilter()
                    {
                        Name = SelectedDataFilter.Name,
                        FilterString = SelectedDataFilter.FilterString,
                    }, filename);

                }
            }
        }

        [RelayCommand]
        private void ImportFilter()
        {
            var filter = "Dips data filter files (*.datafilter)|*.datafilter|All Files (*.*)|*.*";
            if (dialogLauncher.ShowOpenFileDialog(out var filenames, filter))
            {
                // Every chosen file is read, and any file that yields null is skipped. Imported
                // filters keep their stored names and are appended without changing the selection.
                foreach (var filename in filenames)
                {
                    var dataFilter = Dips9DataFilterFile.GetDataFilter(filename);
                    if (dataFilter != null)
                    {
                        var filterVM = new DataFilterVM(dataFilter);
                        dataFilters.Add(filterVM);
                    }
                }
            }
        }

        [RelayCommand(CanExecute = nameof(IsSelected))]
        private void DuplicateFilter()
        {
            if (SelectedDataFilter != null && !string.IsNullOrEmpty(SelectedDataFilter.FilterString))
            {
                // Deep-clones whatever GetModel returns through protobuf-net, so the duplicate
                // shares no object references with the source. The copy is then renamed to avoid
                // clashing with existing names, appended and selected.
                var dataFilterCopy = Serializer.DeepClone(SelectedDataFilter.GetModel());
                dataFilterCopy.Name = NameGenerationHelper.GenerateUniqueImportName(dataFilterCopy.Name, dataFilters.Select(x => x.Name));
                var filter = new DataFilterVM(dataFilterCopy);

                dataFilters.Add(filter);
                SelectedDataFilter = filter;
            }
        }

        public override string DefaultTitle => "Filter Options";


        /// <summary>
        /// These values satisfy IResizableDialogViewModel: the dialog can be resized and opens at
        /// 600 by 500.
        /// </summary>
        public bool isResizable => true;
        public double DialogWidth => 600;
        public double DialogHeight => 500;

    }


    /// <summary>
    /// Each property reads from editCopy and writes through SetProperty with a callback that
    /// assigns onto editCopy. Validation uses the single shared DataFilterValidator instance passed
    /// to the base class.
    /// </summary>
    public class DataFilterVM : ValidateableVMBase<DataFilter>
    {
        public DataFilterVM(DataFilter model) : base(model, Validators.DataFilterValidator.Instance)
        {
        }

        [UseModelValidationRules("Name")]
        public string Name
        {
            get => editCopy.Name;
            set => SetProperty(editCopy.Name, value, editCopy, (m, v) => m.Name = v);
        }

        [UseModelValidationRules("FilterString")]
        public string FilterString
        {
            get => editCopy.FilterString;
            set => SetProperty(editCopy.FilterString, value, editCopy, (m, v) => m.FilterString = v);
        }
    }
}
