/*
 * Drives the discontinuity step of a CSV import wizard. It builds the column layout for the chosen
 * orientation data type and convention, lets the user switch the optional Quantity, XYZ and
 * Persistence columns on or off, and validates the read rows before the wizard can finish.
 * SetOrientationType rebuilds the convention options first and then the column list from the
 * static GetRequiredColumns, so the columns depend on the type, the selected convention and the
 * settings model. OnFinish reads the rows and checks values, column names and traverse references
 * against the traverse step held in TraverseVM. AssignColumnData turns one string row into a
 * traverse name and a DiscontinuityData.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using DipsAPI;
using DipsProject.ViewModels;
using EngineeringUnits.Units;
using ProtoBuf;
using LORRAVIA.CommonCode;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;


namespace DipsProject.ImportCSV
{
    public partial class ImportCSVDiscontinuitiesDataVM : CSVImportBase, IWizardPageBase, IWizardFinish
    {
        /// <summary>
        /// Deep copy of the model taken at construction, so ResetToDefaults can restore the
        /// starting settings after the live model has been edited.
        /// </summary>
        private ImportCSVDiscontinuitiesDataSettings _defaultSettings;

        public void ResetToDefaults()
        {
            // Clones again so later edits to the reset model leave the stored defaults untouched.
            var settings = Serializer.DeepClone(_defaultSettings);
            // When the orientation type has a default convention, it replaces the convention
            // stored in the defaults.
            if (orientationDataType.DefaultDiscontinuityConvention.HasValue)
            {
                settings.SelectedOrientationConvention = orientationDataType.DefaultDiscontinuityConvention.Value;
            }

            // settingsVM is null only when the constructor's cast of modelVM fails; in that case
            // nothing is reset.
            if (settingsVM != null)
            {
                settingsVM.ResetModelTo(settings);
                // Both column collections and the custom columns are emptied before
                // SetOrientationType rebuilds the list, which takes the optional columns' import
                // flags from the reset settings.
                columns.Clear();
                modelVM.columns.Clear();
                modelVM.customColumns.Clear();

                SetOrientationType(orientationDataType);

                // These properties read from the replaced model, so bindings need an explicit
                // change notification.
                OnPropertyChanged(nameof(startRow));
                OnPropertyChanged(nameof(selectedDelimiter));
                OnPropertyChanged(nameof(selectedOrientationConvention));
            }
        }

        public string Description => "Discontinuities data import settings";
        public string Header => "Discontinuities Data";

        /// <summary>
        /// This is the final wizard page: Next is disabled and hidden, Finish is enabled and shown,
        /// and CanGoForward follows CanNext, so it is false.
        /// </summary>
        public bool CanBack => true;
        public bool CanCancel => true;
        public bool CanFinish => true;
        public bool CanNext => false;
        public bool ShowBack => true;
        public bool ShowCancel => true;
        public bool ShowFinish => true;
        public bool ShowNext => false;
        public bool CanGoForward => CanNext;

        [ObservableProperty]
        private object? goToPage;

        /// <summary>
        /// The checks run only when mapped rows exist. Otherwise the page finishes without reading
        /// data. The checks run in order: parse validation, duplicate names, empty names, then
        /// traverse references. The first failing check sets e.Cancel to keep the wizard open,
        /// shows its message and returns, leaving allData and DidFinish unchanged.
        /// </summary>
        public void OnFinish(CancelEventArgs e)
        {
            if (mappedColumnDataRows?.Any() == true)
            {
                // The raw string rows must be stored first, because GetDiscontinuityTraverseNames
                // reads traverse names from them further down.
                allDataWithoutBeingEnfuckulated = ReadAllDataStrings();
                var data = ReadAllData();
                // The dialog handler comes back as the response to a messenger request and is used
                // only to show error boxes.
                var handler = WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>().Response;

                // Only columns marked for import take part in value validation.
                var columnsToImport = columns.Where(c => c.import).Cast<ICSVColumnSetup>().ToList();

                if (!ValidateReadData(data, columnsToImport, out var error))
                {
                    e.Cancel = true;
                    handler.ShowErrorMessageBox("Error", error);
                    return;
                }

                // Validate column names are unique
                var columnNames = columns.Select(c => c.parameterName).ToList();
                // The comparison ignores case, so "Dip" and "dip" count as duplicates. All columns
                // are checked, not just imported ones.
                var duplicates = columnNames.GroupBy(name => name, StringComparer.OrdinalIgnoreCase)
                                           .Where(g => g.Count() > 1)
                                           .Select(g => g.Key)
                                           .ToList();

                if (duplicates.Any())
                {
                    e.Cancel = true;
                    handler.ShowErrorMessageBox("Duplicate Column Names",
                        $"The following column names are duplicated. Please ensure all column names are unique:\n\n{string.Join("\n", duplicates)}");
                    return;
                }

                // Validate no empty column names
                var emptyNames = columns.Where(c => string.IsNullOrWhiteSpace(c.parameterName)).ToList();
                // Whitespace-only names count as empty here.
                if (emptyNames.Any())
                {
                    e.Cancel = true;
                    handler.ShowErrorMessageBox("Empty Column Names",
                        "All columns must have a name. Please provide names for all columns.");
                    return;
                }

                // With no traverse step linked, the existing set is empty, so every referenced
                // traverse name, including an empty one from a blank Traverse cell, is reported as
                // missing.
                var existingTraverseNames = GetTraverseNamesFromPreviousSteps();
                var discontinuityTraverseNames = GetDiscontinuityTraverseNames();

                // Find traverses that don't exist
                var missingTraverses = discontinuityTraverseNames.Except(existingTraverseNames).ToList();

                if (missingTraverses.Any())
                {
                    e.Cancel = true;
                    var errorMessage = $"The following traverses are referenced in discontinuity data but don't exist:\n{string.Join(", ", missingTraverses)}\n";

                    handler.ShowErrorMessageBox("Invalid Traverse References", errorMessage);
                    return;
                }

                // Typed data is published only after every check has passed.
                allData = data;
            }
            // Also reached when no columns were mapped, so finishing without data still counts as
            // a finish.
            DidFinish = true;
        }

        /// <summary>
        /// Returns a hash set of all traverse names that will be read from previous steps in the wizard.
        /// </summary>
        private HashSet<string> GetTraverseNamesFromPreviousSteps()
        {
            // Duplicate traverse names across rows collapse into one set entry.
            var traverseNames = new HashSet<string>();


            // Only get traverse names from previous steps if TraverseVM exists
            if (TraverseVM?.allDataWithoutBeingEnfuckulated?.Any() == true)
            {
                // The traverse step's own imported columns and raw rows are used, and its
                // GetTraverseName derives one name per row.
                var names = TraverseVM.allDataWithoutBeingEnfuckulated.Select(data => ImportCSVTraverseDataVM.GetTraverseName(TraverseVM.columns.Where(c => c.import).ToList(), data));
                traverseNames.UnionWith(names);
            }
            return traverseNames;
        }

        /// <summary>
        /// Returns a hash set of all traverse names referenced in the discontinuity data being imported.
        /// </summary>
        private HashSet<string> GetDiscontinuityTraverseNames()
        {
            // With no raw rows an empty set comes back, so the missing-traverse check in OnFinish
            // finds nothing.
            if (allDataWithoutBeingEnfuckulated == null || !allDataWithoutBeingEnfuckulated.Any())
                return new HashSet<string>();

            var discontinuityColumnsToImport = columns.ToList().Where(c => c.import).ToList();
            // Each row is fully parsed through AssignColumnData with the current convention, but
            // only the traverse name is kept.
            return allDataWithoutBeingEnfuckulated.Select(data => AssignColumnData(discontinuityColumnsToImport, data, selectedOrientationConvention).traverseName).ToHashSet();
        }


        public bool DidFinish { get; set; }

        /// <summary>
        /// Links this page to the traverse step; null leaves no traverse names to compare against.
        /// </summary>
        public ImportCSVTraverseDataVM? TraverseVM { get; set; }

        /// <summary>
        /// Refilled by SetOrientationType from the orientation type's discontinuity conventions.
        /// </summary>
        public ObservableCollection<OrientationConventionVM> conventionOptions { get; private set; } = new ObservableCollection<OrientationConventionVM>();


        /// <summary>
        /// The base receives the settings view model and a factory for extra-data handlers that
        /// create a row's ExtraData on first use. settingsVM is cast from the modelVM the base
        /// stores, and SetOrientationType builds the first column list before the grid is
        /// refreshed.
        /// </summary>
        public ImportCSVDiscontinuitiesDataVM(ImportCSVDiscontinuitiesDataSettings model, IProvideDipsUnits dipsUnits, OrientationDataTypeVM initialType) : base(dipsUnits, new ImportCSVDiscontinuitiesDataSettingsVM(model), (s) => new ExtraDataColumnHandler<DiscontinuityData>(item => item.ExtraData ??= new CustomRowRawData(), s))
        {
            orientationDataType = initialType;
            settingsVM = this.modelVM as ImportCSVDiscontinuitiesDataSettingsVM;
            _defaultSettings = Serializer.DeepClone(model);

            SetOrientationType(initialType);
            DataGridUpdate();
            
            OnPropertyChanged(nameof(selectedOrientationConvention));
            OnPropertyChanged(nameof(orientationConventionDisplayText));
        }

        private OrientationDataTypeVM orientationDataType { get; set; }

        private ImportCSVDiscontinuitiesDataSettingsVM settingsVM { get; }
        /// <summary>
        /// The value is stored in the settings model. Only when it actually changes are the display
        /// text and data grid refreshed. With a null settingsVM, reads give null and writes are
        /// ignored.
        /// </summary>
        public OrientationConventionVM? selectedOrientationConvention { get => settingsVM?.selectedOrientationConvention; set { if (settingsVM != null) { if (SetProperty(settingsVM.selectedOrientationConvention, value, settingsVM, (m, v) => m.selectedOrientationConvention = v)) { OnPropertyChanged(nameof(orientationConventionDisplayText)); DataGridUpdate(); } } } }
        public bool anyConventionOptions => conventionOptions.Any();

        /// <summary>
        /// Shows "&lt;None&gt;" when the type offers no conventions, and an empty string when
        /// options exist but none is selected.
        /// </summary>
        public string orientationConventionDisplayText => !anyConventionOptions ? "<None>" : selectedOrientationConvention?.DisplayName ?? string.Empty;

        /// <summary>
        /// True only when all three coordinate columns exist and are imported, so types without XYZ
        /// columns always report false. The setter updates whichever of the three exist.
        /// </summary>
        public bool IncludeXYZ
        {
            get
            {
                // Columns are matched by exact parameter name, so a column the user has renamed is
                // no longer found by these flags.
                return columns.FirstOrDefault(x => x.parameterName == "X (East)")?.import == true
                    && this.columns.FirstOrDefault(x => x.parameterName == "Y (North)")?.import == true
                    && this.columns.FirstOrDefault(x => x.parameterName == "Z (Elev.)")?.import == true;
            }
            set
            {
                var columnX = columns.FirstOrDefault(x => x.parameterName == "X (East)");
                if (columnX != null)
                {
                    columnX.import = value;
                }

                var columnY = columns.FirstOrDefault(x => x.parameterName == "Y (North)");
                if (columnY != null)
                {
                    columnY.import = value;
                }

                var columnZ = columns.FirstOrDefault(x => x.parameterName == "Z (Elev.)");
                if (columnZ != null)
                {
                    columnZ.import = value;
                }
                OnPropertyChanged(nameof(IncludeXYZ));
            }
        }

        public bool IncludePersistence
        {
            // False when the type has no Persistence column.
            get { return columns.FirstOrDefault(x => x.parameterName == "Persistence")?.import == true; }
            set {
                var column = columns.FirstOrDefault(x => x.parameterName == "Persistence");

                if (column != null)
                {
                    column.import = value;
                }
                OnPropertyChanged(nameof(IncludePersistence));
            }
        }

        public bool IncludeQuantity
        {
            // False when the type has no Quantity column.
            get { return columns.FirstOrDefault(x => x.parameterName == "Quantity")?.import == true; }
            set {

                var column = columns.FirstOrDefault(x => x.parameterName == "Quantity");

                if (column != null)
                {
                    column.import = value;
                }
                OnPropertyChanged(nameof(IncludeQuantity));
            }
        }


        /// <summary>
        /// The previous convention is kept only if it is still among the new options. Otherwise the
        /// first option is chosen, or null when there are none. The column list is then rebuilt for
        /// the new type.
        /// </summary>
        public void SetOrientationType(OrientationDataTypeVM orientationDataType)
        {
            this.orientationDataType = orientationDataType;

            // The selection lives in the settings model, so it survives clearing the options list
            // and can be compared afterwards.
            var prev = selectedOrientationConvention;
            conventionOptions.Clear();
            if (orientationDataType.ConventionsForDiscontinuity != null && orientationDataType.ConventionsForDiscontinuity.Any())
            {
                foreach (var discontinuityConvention in orientationDataType.ConventionsForDiscontinuity)
                {
                    conventionOptions.Add(OrientationConventionVM.FromEnumValue(discontinuityConvention.enumValue));
                }
            }

            
            if (prev == null || !conventionOptions.Contains(prev))
            {
                // Assigning through the property refreshes the grid and display text when the
                // value changes.
                selectedOrientationConvention = conventionOptions.FirstOrDefault();
            }
            else
            {
                selectedOrientationConvention = prev;

            }
            
            
            OnPropertyChanged(nameof(anyConventionOptions));
            OnPropertyChanged(nameof(orientationConventionDisplayText));
            // These flags follow what the orientation type supports and drive the visibility of
            // the XYZ and distance options.
            ShowXYZ = orientationDataType.hasDiscontinuityXYZCoordinates;
            ShowDistance = orientationDataType.hasDiscontinuityDistance;
            // The columns are rebuilt after the convention is settled because the orientation
            // column names come from the selected convention.
            columns.Clear();

            foreach (var column in GetRequiredColumns())
            {
                columns.Add(column);
            }

            DataGridUpdate();
        }

        [ObservableProperty]
        private bool showXYZ;
        [ObservableProperty]
        private bool showDistance;

        protected override List<CSVColumnSetupVM> GetRequiredColumns()
        {            
            // Passes the current state to the static builder; a null dipsUnits gives a null length
            // unit.
            return GetRequiredColumns(selectedOrientationConvention, orientationDataType, dipsUnits?.length, settingsVM.model);
        }

        /// <summary>
        /// Generates the list of required CSVColumnSetupVM columns.
        /// </summary>
        /// <param name="orientationConvention"> Orientation convention of the data</param>
        public static List<CSVColumnSetupVM> GetRequiredColumns(OrientationConventionVM orientationConvention, OrientationDataTypeVM orientationDataType, LengthUnit? lengthUnit, ImportCSVDiscontinuitiesDataSettings settings)
        {
            // Columns are numbered in a fixed order, and optional columns take a position even
            // when not imported. For example, a two-angle convention with every optional feature
            // gives Traverse 1, the two angles 2 and 3, Quantity 4, Distance 5, X 6, Y 7, Z 8 and
            // Persistence 9.
            var toReturn = new List<CSVColumnSetupVM>();
            int columnIndex1Based = 1;

            // Falls back to "m" when the unit definition has no unit text.
            var lengthUnitStr = DipsUnitsVM.UnitDefinitionFromUnitTypebase(lengthUnit).Unit ?? "m";

            // Traverse column - will store the name of the parameter for the traverse
            toReturn.Add(new CSVColumnSetupVM(
                new CSVColumnSetup
                {
                    ParameterName = "Traverse",
                    AssignedColumn1Based = columnIndex1Based++,
                    DataType = eDataType.String,
                    Unit = "",
                    IsRequired = true,
                    Import = true
                },
                isDataTypeEnabled: false,
                isUnitEnabled: false,
                colHandler: new DataHandler<string, DiscontinuityData>
                (get: _ => string.Empty,  // This is never set, only used in the read
                 set: (_,  __)  => { }, // This is never set, only used in the read
                convert: (s) => s?.ToString()
                )));

            // Need an orientation convention
            if (orientationDataType.ConventionsForDiscontinuity == null || !orientationDataType.ConventionsForDiscontinuity.Any())
            {
                // A type with no discontinuity conventions yields only the Traverse column.
                return toReturn;
            }

            // With no selected convention, the orientation columns are left out but the remaining
            // columns are still added.
            if (orientationConvention != null)
            {
                toReturn.Add(new CSVColumnSetupVM(
                   new CSVColumnSetup
                   {
                       ParameterName = orientationConvention.Orient1Name,
                       AssignedColumn1Based = columnIndex1Based++,
                       DataType = eDataType.Angle,
                       Unit = "°",
                       IsRequired = true,
                       Import = true
                   }, false, false, DiscontinuityColumnHandler.Orientation1));

                // Single-angle conventions add only the first orientation column, which shifts
                // every later default position down by one.
                if (orientationConvention.hasOrient2)
                {
                    toReturn.Add(new CSVColumnSetupVM(
                    new CSVColumnSetup
                    {
                        ParameterName = orientationConvention.Orient2Name,
                        AssignedColumn1Based = columnIndex1Based++,
                        DataType = eDataType.Angle,
                        Unit = "°",
                        IsRequired = true,
                        Import = true
                    }, false, false, DiscontinuityColumnHandler.Orientation2));
                }
            }

            if (orientationDataType.hasDiscontinuityQuantity)
            {
                // Optional columns take their initial import state from the settings model, not
                // from the current grid.
                var import = settings.IncludeQuantity;

                toReturn.Add(new CSVColumnSetupVM(
                    new CSVColumnSetup
                    {
                        ParameterName = "Quantity",
                        AssignedColumn1Based = columnIndex1Based++,
                        DataType = eDataType.Integer,
                        Unit = "",
                        IsRequired = false,
                        Import = import
                    }, isDataTypeEnabled: false, isUnitEnabled: false, colHandler: DiscontinuityColumnHandler.Quantity));
            }

            // Distance is required whenever the type supports it, and it is one of the columns
            // whose unit can be edited.
            if (orientationDataType.hasDiscontinuityDistance)
            {
                toReturn.Add(new CSVColumnSetupVM(
                    new CSVColumnSetup
                    {
                        ParameterName = "Distance",
                        AssignedColumn1Based = columnIndex1Based++,
                        DataType = eDataType.Length,
                        Unit = lengthUnitStr,
                        IsRequired = true,
                        Import = true
                    }, false, true, DiscontinuityColumnHandler.Distance));
            }

            if (orientationDataType.hasDiscontinuityXYZCoordinates)
            {
                var import = settings.IncludeXYZ;

                CSVColumnSetupVM first;
                // X keeps a reference as the first coordinate column. Y and Z receive it as an
                // extra argument and have unit editing disabled, while X's unit can be edited.
                toReturn.Add(first = new CSVColumnSetupVM(
                    new CSVColumnSetup
                    {
                        ParameterName = "X (East)",
                        AssignedColumn1Based = columnIndex1Based++,
                        DataType = eDataType.Length,
                        Unit = lengthUnitStr,
                        IsRequired = false,
                        Import = import
                    }, false, true, DiscontinuityColumnHandler.X));

                toReturn.Add(new CSVColumnSetupVM(
                    new CSVColumnSetup
                    {
                        ParameterName = "Y (North)",
                        AssignedColumn1Based = columnIndex1Based++,
                        DataType = eDataType.Length,
                        Unit = lengthUnitStr,
                        IsRequired = false,
                        Import = import
                    }, false, false, DiscontinuityColumnHandler.Y, first));

                toReturn.Add(new CSVColumnSetupVM(
                    new CSVColumnSetup
                    {
                        ParameterName = "Z (Elev.)",
                        AssignedColumn1Based = columnIndex1Based++,
                        DataType = eDataType.Length,
                        Unit = lengthUnitStr,
                        IsRequired = false,
                        Import = import
                    }, false, false, DiscontinuityColumnHandler.Z, first));
            }

            // The handler named Persistance writes the persistence value.
            if (orientationDataType.hasDiscontinuityPersistence)
            {
                var import = settings.IncludePersistence;

                toReturn.Add(new CSVColumnSetupVM(
                    new CSVColumnSetup
                    {
                        ParameterName = "Persistence",
                        AssignedColumn1Based = columnIndex1Based++,
                        DataType = eDataType.Length,
                        Unit = lengthUnitStr,
                        IsRequired = false,
                        Import = import
                    }, false, true, DiscontinuityColumnHandler.Persistance));
            }

            return toReturn;
        }

        /// <summary>
        /// Method to take string data, and format strings into correct data types to be placed in an extra data object and returns the traverse name of the data.
        /// </summary>
        /// <param name="columns"></param>
        /// <param name="stringRowData"></param>
        /// <returns> A tuple of the traverse name in column one and the raw discontinuity data</returns>
        public static (string traverseName, DiscontinuityData rowData) AssignColumnData(IEnumerable<ICSVColumnSetup> columns, IList<string> stringRowData, OrientationConventionVM convention)
        {
            // ExtraData is created up front so custom-column handlers have a place to write values
            // for this row.
            var discData = new DiscontinuityData() { ExtraData = new CustomRowRawData() };
            string traverseName = string.Empty;
            var quantiyImported = false;
            foreach (var column in columns.Where(x => x.import))
            {
                // A column assigned to 0 or to a position past the end of the row gives an
                // out-of-range index and is skipped, leaving that field at its default.
                int index = column.assignedColumn1Based - 1;
                if (index >= 0 && index < stringRowData.Count)
                {
                    var value = stringRowData[index];
                    if(column.parameterName == "Traverse")
                    {
                        // The traverse cell is taken as is, even when blank or whitespace.
                        traverseName = value ?? string.Empty;
                    }
                    else if(!string.IsNullOrWhiteSpace( value))
                    {
                        // Blank cells are skipped, so the handler only ever sees non-whitespace
                        // text to convert and store.
                        column.colHandler.SetValue(discData, value);
                        if (column.parameterName == "Quantity")
                        {
                            quantiyImported = true;
                        }

                    }
                }
            }

            // Quantity defaults to 1 whenever no non-blank quantity cell was read. For example, an
            // imported Quantity column with an empty cell gives 1, while a cell of "3" is set
            // through the handler instead.
            if (!quantiyImported)
            {
                //IsSingle  - set quantity to 1 by default if not including quantity
                discData.Quantity= 1;
            }

            return (traverseName ,discData);
        }
    }
}
