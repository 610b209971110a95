/*
 * A wizard page view model for importing traverse records from CSV. It builds the expected column
 * layout from the chosen orientation data type and traverse convention, and exposes include
 * toggles that switch groups of optional columns on or off. When the user moves forward, it reads
 * the rows, validates them, and rejects traverse names that clash with the project or repeat
 * within the file. The static helpers then map one raw string row onto an OrientationDataSet
 * through each imported column's handler.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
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
    public partial class ImportCSVTraverseDataVM : CSVImportBase, IWizardPageBase, IWizardNext
    {
        /// <summary>
        /// Deep copy of the settings taken at construction, used as the baseline for
        /// ResetToDefaults. Later edits to the live settings do not reach it.
        /// </summary>
        private ImportCSVTraverseDataSettings _defaultSettings;
        [ObservableProperty] private object? goToPage;

        private OrientationDataTypeVM? _orientationDataType;

        /// <summary>
        /// Restores the page to its construction-time settings and then rebuilds the format choice
        /// and column state for the current orientation type.
        /// </summary>
        public void ResetToDefaults()
        {
            // Cloned again here so that ResetModelTo gets its own copy and the stored baseline
            // stays unchanged across repeated resets.
            ImportCSVTraverseDataSettings defaults = Serializer.DeepClone(_defaultSettings);

            // When the orientation type names a default traverse convention, it overrides the
            // convention saved in the baseline.
            if (_orientationDataType?.DefaultTraverseConvention != null)
                defaults.SelectedTraverseFormat = _orientationDataType.DefaultTraverseConvention.Value;

            if (settingsVM is not null)
            {
                settingsVM.ResetModelTo(defaults);

                // The column lists are emptied before SetOrientationType so that the following
                // selection and DataGridUpdate start from no columns.
                columns.Clear();
                modelVM.columns.Clear();
                modelVM.customColumns.Clear();

                SetOrientationType(_orientationDataType!);

                // These setters only change columns found by name in columns at this point. A
                // missing column is skipped without error.
                IncludeXYZ = _defaultSettings.IncludeXYZ;
                IncludeComments = _defaultSettings.IncludeComments;
                IncludeDeclination = _defaultSettings.IncludeDeclination;

                // Values changed underneath settingsVM raise no notification of their own, so
                // bound controls are told to reread them here.
                OnPropertyChanged(nameof(startRow));
                OnPropertyChanged(nameof(selectedDelimiter));
                OnPropertyChanged(nameof(selectedTraverseFormat));
            }
        }
    
        //Dialog
        public string Description => "Traverse data import settings";
        /// <summary>
        /// This page can always go back, cancel or go next but never finish, so the wizard must
        /// advance past it.
        /// </summary>
        public string Header => "Traverse Data";
        public bool CanBack => true;
        public bool CanCancel => true;
        public bool CanFinish => false;
        public bool CanNext => true;
        public bool ShowBack => true;
        public bool ShowCancel => true;
        public bool ShowFinish => false;
        public bool ShowNext => true;
        public bool CanGoForward => CanNext;

        /// <summary>
        /// Setting e.Cancel keeps the wizard on this page. allData is assigned only when every
        /// check passes, so a rejected attempt leaves the previous allData in place.
        /// </summary>
        public void OnGoForward(CancelEventArgs e)
        {
            // Import all rows as dyn
            var data = ReadAllData();
            allDataWithoutBeingEnfuckulated = ReadAllDataStrings();

            // Only columns marked for import take part in validation and in finding names.
            var requiredColumns = columns.Where(c => c.import).Cast<ICSVColumnSetup>().ToList();
            var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

            // First, validate the overall data structure (required columns, data types, duplicates, etc.)
            if (!ValidateReadData(data, requiredColumns, out var errorMessage))
            {
                e.Cancel = true;
                dialogLauncher.ShowErrorMessageBox("Error", errorMessage);
                return;
            }

            // Then check for duplicate traverse names within the CSV
            var allTraverseNames = allDataWithoutBeingEnfuckulated
                .Select(stringRow => GetTraverseName(columns.Where(c => c.import).ToList(), stringRow))
                .ToList();

            // Check if any traverse names already exist in the project
            if (Project != null)
            {
                // Names already in the project go into a case-insensitive set, so "Pit A" in the
                // CSV clashes with an existing "pit a".
                var existingTraverseNames = Project.entityManager.OrientationDataSets.GetAllTrackedStates
                    .Select(x => ((DynamicValue<OrientationDataSet>)x).Value.Name)
                    .ToHashSet(StringComparer.OrdinalIgnoreCase);

                // The project check runs before the in-file duplicate check. A file that fails
                // both reports only the project clash.
                var conflictingNames = allTraverseNames.Where(name => existingTraverseNames.Contains(name)).ToList();

                if (conflictingNames.Any())
                {
                    e.Cancel = true;
                    dialogLauncher.ShowErrorMessageBox(
                        "Duplicate Traverse Names",
                        "The following traverse names already exist in the project:\n\n" +
                        string.Join("\n", conflictingNames) +
                        "\n\nPlease ensure all traverse names are unique before importing.");
                    return;
                }
            }

            // Grouping also ignores case, and each group is reported by its first spelling. For
            // example, rows named "T1", "t1" and "T2" report only "T1". Rows whose name comes back
            // empty from GetTraverseName are grouped together too.
            var duplicateNames = allTraverseNames
                .GroupBy(name => name, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();

            if (duplicateNames.Any())

            {
                e.Cancel = true;
                dialogLauncher.ShowErrorMessageBox(
                    "Duplicate Traverse Names",
                    "The following traverse names appear multiple times in the CSV:\n\n" +
                    string.Join("\n", duplicateNames) +
                    "\n\nPlease ensure all traverse names are unique before importing.");
                return;
            }

            allData = data;
        }

        public Project? Project { get; set; }
        public ObservableCollection<OrientationConventionVM> traverseFormatOptions { get; private set; } = new ObservableCollection<OrientationConventionVM>();

        //MODEL VIEW

        private ImportCSVTraverseDataSettingsVM? settingsVM { get; }

        /// <summary>
        /// Reads and writes go straight to the settings view model. DataGridUpdate runs only when
        /// SetProperty reports a real change. Without a settings view model, the getter returns
        /// null and the setter does nothing.
        /// </summary>
        public OrientationConventionVM? selectedTraverseFormat
        {
            get => settingsVM?.selectedTraverseFormat;
            set
            {
                if (settingsVM is not null)
                {
                    if (SetProperty(settingsVM.selectedTraverseFormat, value, settingsVM, (m, v) => m.selectedTraverseFormat = v))
                        DataGridUpdate();
                }
            }
        }

        /// <summary>
        /// The orientation columns and format choice apply only to types that have orientation, as
        /// also tested in GetRequiredColumns.
        /// </summary>
        public bool IsTraverseOrientationVisible => _orientationDataType?.hasOrientation == true;

        [ObservableProperty]
        private bool showXYZ = true;

        [ObservableProperty]
        private bool showComments = true;

        [ObservableProperty]
        private bool showDeclination = true;

        public ImportCSVTraverseDataVM(ImportCSVTraverseDataSettings model, IProvideDipsUnits dipsUnits, OrientationDataTypeVM initialType)
            : base(dipsUnits, new ImportCSVTraverseDataSettingsVM(model), s => null!)
        {
            // If modelVM is not of the traverse settings type, settingsVM stays null. The format
            // property and ResetToDefaults then do nothing.
            settingsVM = modelVM as ImportCSVTraverseDataSettingsVM;
            _defaultSettings = Serializer.DeepClone(model);
            SetOrientationType(initialType);
            // Raised after SetOrientationType so that bindings pick up the format chosen for the
            // initial type.
            OnPropertyChanged(nameof(selectedTraverseFormat));
        }

        /// <summary>
        /// The getter looks only at the X column, while the setter switches X, Y and Z together.
        /// These names must match the ParameterName strings in GetRequiredColumns exactly.
        /// </summary>
        public bool IncludeXYZ
        {
            get => columns.FirstOrDefault(x => x.parameterName == "X (East)")?.import ?? false;
            set
            {
                var xCol = columns.FirstOrDefault(x => x.parameterName == "X (East)");
                var yCol = columns.FirstOrDefault(x => x.parameterName == "Y (North)");
                var zCol = columns.FirstOrDefault(x => x.parameterName == "Z (Elev.)");
                if (xCol != null) xCol.import = value;
                if (yCol != null) yCol.import = value;
                if (zCol != null) zCol.import = value;
                OnPropertyChanged(nameof(IncludeXYZ));
            }
        }

        public bool IncludeComments
        {
            get => columns.FirstOrDefault(x => x.parameterName == "Comments")?.import ?? false;
            set
            {
                var zCol = columns.FirstOrDefault(x => x.parameterName == "Comments");
                if (zCol != null) zCol.import = value;
                OnPropertyChanged(nameof(IncludeComments));
            }
        }

        public bool IncludeDeclination
        {
            get => columns.FirstOrDefault(x => x.parameterName == "Declination")?.import ?? false;
            set
            {
                var zCol = columns.FirstOrDefault(x => x.parameterName == "Declination");
                if (zCol != null) zCol.import = value;
                OnPropertyChanged(nameof(IncludeDeclination));
            }
        }

        public OrientationDataTypeVM? OrientationDataType => _orientationDataType;

        /// <summary>
        /// Swaps the orientation type and refills the convention choices from that type's traverse
        /// conventions. A null type leaves the list empty and the selection null.
        /// </summary>
        public void SetOrientationType(OrientationDataTypeVM orientationDataType)
        {
            var prevConvention = selectedTraverseFormat;

            _orientationDataType = orientationDataType;

            traverseFormatOptions.Clear();
            if (orientationDataType is not null)
                foreach (var x in orientationDataType.ConventionsForTraverse)
                    traverseFormatOptions.Add(EnumViewModel< eOrientationConvention, OrientationConventionVM>.FromEnumValue(x.enumValue));

            // The previous convention is kept if it is still offered. Otherwise the first option
            // is chosen, or null when there are none. For example, switching to a type that lacks
            // the current convention falls back to the first listed one.
            if (prevConvention == null || !traverseFormatOptions.Contains(prevConvention))
                selectedTraverseFormat = traverseFormatOptions.FirstOrDefault();
            else
                selectedTraverseFormat = prevConvention;

            OnPropertyChanged(nameof(IsTraverseOrientationVisible));
            DataGridUpdate();
        }

        /// <summary>
        /// The instance override feeds the static builder with this page's current type, format and
        /// length unit.
        /// </summary>
        protected override List<CSVColumnSetupVM> GetRequiredColumns()
        {
            return GetRequiredColumns(_orientationDataType!, selectedTraverseFormat!, dipsUnits?.length!);
        }

        /// <summary>
        /// Columns get consecutive 1-based positions in the order added. For an oriented,
        /// non-linear type whose convention has Orient2 but not Orient3, the positions are:
        /// Traverse 1, Orient1 2, Orient2 3, Latitude 4, Longitude 5, Elevation 6, X 7, Y 8, Z 9,
        /// Comments 10, Declination 11.
        /// </summary>
        public static List<CSVColumnSetupVM> GetRequiredColumns(OrientationDataTypeVM orientationDataType, OrientationConventionVM orientationConvention, LengthUnit lengthUnit)
        {
            List<CSVColumnSetupVM> columns = new List<CSVColumnSetupVM>();

            int col = 1;
            // The length unit label falls back to "m" when the unit definition gives none.
            var unit = DipsUnitsVM.UnitDefinitionFromUnitTypebase(lengthUnit).Unit ?? "m";
            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Traverse", AssignedColumn1Based = col++, DataType = eDataType.String, Unit = "", IsRequired = true, Import = true }, false, false, TraverseColumnHandler.Name));

            if (orientationDataType != null && orientationDataType.hasOrientation && orientationConvention != null)
            {
                columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = orientationConvention.Orient1Name, AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = true, Import = true }, false, false, TraverseColumnHandler.Orient1));

                if (orientationConvention.hasOrient2)
                    columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = orientationConvention.Orient2Name, AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = true, Import = true }, false, false, TraverseColumnHandler.Orient2));

                if (orientationConvention.hasOrient3)
                    columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = orientationConvention.Orient3Name, AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = true, Import = true }, false, false, TraverseColumnHandler.Orient3));
            }

            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Latitude", AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = true, Import = true }, false, false, TraverseColumnHandler.Lat));
            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Longitude", AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = true, Import = true }, false, false, TraverseColumnHandler.Long));
            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Elevation", AssignedColumn1Based = col++, DataType = eDataType.Length, Unit = unit, IsRequired = true, Import = true }, false, true, TraverseColumnHandler.Elevation));

            // X, Y and Z are optional and start switched off. Y and Z are passed the X column as
            // an extra argument.
            CSVColumnSetupVM includeXYZCol = new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "X (East)", AssignedColumn1Based = col++, DataType = eDataType.Length, Unit = unit, IsRequired = false, Import = false  }, false, true, TraverseColumnHandler.X);
            columns.Add(includeXYZCol);
            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Y (North)", AssignedColumn1Based = col++, DataType = eDataType.Length, Unit = unit, IsRequired = false, Import = false  }, false, false, TraverseColumnHandler.Y, includeXYZCol));
            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Z (Elev.)", AssignedColumn1Based = col++, DataType = eDataType.Length, Unit = unit, IsRequired = false, Import = false }, false, false, TraverseColumnHandler.Z, includeXYZCol));

            // Only the three linear types get a required Total Depth column. It is placed before
            // Comments, so Comments and Declination each move up one position.
            if (orientationDataType == OrientationDataTypeVM.LinearScanline ||
                orientationDataType == OrientationDataTypeVM.LinearBoreholeTeleviewer ||
                orientationDataType == OrientationDataTypeVM.LinearBoreholeOrientedCore)
            {
                columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Total Depth", AssignedColumn1Based = col++, DataType = eDataType.Length, Unit = unit, IsRequired = true, Import = true }, false, false, TraverseColumnHandler.Depth));
            }

            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Comments", AssignedColumn1Based = col++, DataType = eDataType.String, Unit = "", IsRequired = false, Import = false }, false, false, TraverseColumnHandler.Comments));
            // Declination is optional but starts switched on, unlike Comments and X/Y/Z.
            columns.Add(new CSVColumnSetupVM(new CSVColumnSetup { ParameterName = "Declination", AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = false, Import = true }, false, false, TraverseColumnHandler.Declination));

            return columns;
        }

        /// <summary>
        /// Returns an empty string when the Traverse column is not imported, points outside the
        /// row, or holds null. Positions are converted from 1-based to 0-based, so an assigned
        /// column of 3 reads stringRowData[2].
        /// </summary>
        public static string GetTraverseName(IEnumerable<ICSVColumnSetup> columns, IList<string> stringRowData)
        {
            var col = columns.FirstOrDefault(c => c.import && c.parameterName == "Traverse");
            if (col == null) return string.Empty;

            int index = col.assignedColumn1Based - 1;
            if (index < 0 || index >= stringRowData.Count) return string.Empty;

            return stringRowData[index] ?? string.Empty;
        }

        /// <summary>
        /// Each imported, non-custom column hands its cell text to its handler, which sets the
        /// matching field on traverse. Columns pointing past the end of a short row are skipped, so
        /// those fields are left as they were.
        /// </summary>
        public static void PopulateFromColumns(OrientationDataSet traverse, IEnumerable<ICSVColumnSetup> columns, IList<string> stringRowData)
        {
            foreach (var col in columns.Where(x => x.import == true && !x.isCustom))
            {
                int columnIndex = col.assignedColumn1Based - 1;
                if (columnIndex >= 0 && columnIndex < stringRowData.Count)
                {
                    string stringParameter = stringRowData[columnIndex];
                    col.colHandler.SetValue(traverse, stringParameter);
                }
            }
        }
    }
}
