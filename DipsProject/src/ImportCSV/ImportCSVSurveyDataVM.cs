/*
 * The survey page of the import wizard. The base class reads the file's rows against a list of
 * column setups; this page supplies the four required columns and turns each text row into a
 * traverse name and a survey point. The constructor builds the settings view model over the shared
 * model and keeps a deep copy of the starting settings, which ResetToDefaults restores. Before the
 * wizard moves on, OnGoForward validates the rows and checks each row's traverse name against the
 * rows held by TraverseVM. If TraverseVM is unset or holds no rows, every row's name counts as
 * missing.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.ViewModels;
using EngineeringUnits.Units;
using LORRAVIA.CommonCode;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace DipsProject.ImportCSV
{
    /// <summary>
    /// The survey page of the CSV import: for each traverse, the distances along the hole with the
    /// hole's trend and plunge there, and how the hole is desurveyed between them.
    /// </summary>
    public partial class ImportCSVSurveyDataVM : CSVImportBase, IWizardPageBase, IWizardNext
    {
        private readonly ImportCSVSurveyDataSettings _defaultSettings;

        public ImportCSVSurveyDataVM(ImportCSVSurveyDataSettings model, IProvideDipsUnits dipsUnits)
            : base(dipsUnits, new ImportCSVSurveyDataSettingsVM(model), SurveyColumnHandler.BuildCustom)
        {
            // The base class holds the settings only as its general modelVM; this cast gives
            // access to the survey-only desurvey option.
            settingsVM = (ImportCSVSurveyDataSettingsVM)modelVM;
            // The defaults are cloned before any edit, so a reset restores them as they were here.
            _defaultSettings = Serializer.DeepClone(model);
            foreach (var column in GetRequiredColumns())
            {
                columns.Add(column);
            }
            DataGridUpdate();
        }

        private ImportCSVSurveyDataSettingsVM settingsVM { get; }

        public ImportCSVTraverseDataVM? TraverseVM { get; set; }

        public IEnumerable<DeSurveyOptionVM> deSurveyOptions => DeSurveyOptionVM.AllOptions;

        public DeSurveyOptionVM? selectedDesurveyOption
        {
            get => settingsVM.selectedDesurveyOption;
            // The selection is forwarded to the settings view model, which stores the option's
            // display name on the shared model.
            set => SetProperty(settingsVM.selectedDesurveyOption, value, settingsVM, (m, v) => m.selectedDesurveyOption = v);
        }

        public void ResetToDefaults()
        {
            // A fresh clone is passed in, so the kept defaults stay untouched by any later edit.
            settingsVM.ResetModelTo(Serializer.DeepClone(_defaultSettings));
            // The page's column list and both model lists are emptied before the required columns
            // are added back, so custom columns do not survive a reset.
            columns.Clear();
            modelVM.columns.Clear();
            modelVM.customColumns.Clear();
            foreach (var column in GetRequiredColumns())
            {
                columns.Add(column);
            }
            DataGridUpdate();

            // Raised so that bound views read these values again after the model was reset in
            // place.
            OnPropertyChanged(nameof(startRow));
            OnPropertyChanged(nameof(selectedDelimiter));
            OnPropertyChanged(nameof(selectedDesurveyOption));
        }

        public string Description => "Survey data import settings";
        public string Header => "Survey Data";
        public bool CanBack => true;
        public bool CanCancel => true;
        public bool CanFinish => false;
        public bool CanNext => true;
        public bool ShowBack => true;
        public bool ShowCancel => true;
        public bool ShowFinish => false;
        public bool ShowNext => true;
        public bool CanGoForward => CanNext;

        [ObservableProperty]
        private object? goToPage;

        /// <summary>
        /// Reads the rows and checks them before the wizard moves on; every survey row must name a
        /// traverse read on the traverse page.
        /// </summary>
        public void OnGoForward(CancelEventArgs e)
        {
            // The parsed rows are validated. The text rows are kept on the page, in the same field
            // the traverse page fills, and are read by the traverse check below.
            var data = ReadAllData();
            allDataWithoutBeingEnfuckulated = ReadAllDataStrings();

            var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
            // Only the columns marked for import are validated and read.
            var columnsToImport = columns.Where(c => c.import).Cast<ICSVColumnSetup>().ToList();
            if (!ValidateReadData(data, columnsToImport, out var errorMessage))
            {
                // Setting Cancel keeps the wizard on this page, and allData is left as it was.
                e.Cancel = true;
                dialogLauncher.ShowErrorMessageBox("Error", errorMessage);
                return;
            }

            var traverseNames = new HashSet<string>();
            if (TraverseVM?.allDataWithoutBeingEnfuckulated is { } traverseRows)
            {
                var traverseColumns = TraverseVM.columns.Where(c => c.import).ToList();
                // Names are read with the traverse page's own imported columns, because that page
                // lays out its columns differently from this one.
                traverseNames.UnionWith(traverseRows.Select(row => ImportCSVTraverseDataVM.GetTraverseName(traverseColumns, row)));
            }

            // Each row's name is found as AssignColumnData finds it, and each missing name is
            // listed once. For example, rows naming T1, T2 and T2 against the traverse names {T1}
            // give missing = [T2].
            var missing = allDataWithoutBeingEnfuckulated
                .Select(row => AssignColumnData(columnsToImport, row).traverseName)
                .Where(name => !traverseNames.Contains(name))
                .Distinct()
                .ToList();
            if (missing.Any())
            {
                e.Cancel = true;
                dialogLauncher.ShowErrorMessageBox("Invalid Traverse References",
                    $"The following traverses are referenced in survey data but don't exist:\n{string.Join(", ", missing)}\n");
                return;
            }

            // The parsed rows are stored only after both checks pass.
            allData = data;
        }

        protected override List<CSVColumnSetupVM> GetRequiredColumns()
        {
            return GetRequiredColumns(dipsUnits?.length);
        }

        /// <summary>
        /// Traverse, distance along the hole (in the project's length unit), trend and plunge.
        /// </summary>
        public static List<CSVColumnSetupVM> GetRequiredColumns(LengthUnit? lengthUnit)
        {
            // Label for the distance column; it falls back to "m" when the unit definition has no
            // unit text.
            var lengthUnitStr = DipsUnitsVM.UnitDefinitionFromUnitTypebase(lengthUnit).Unit ?? "m";
            // col++ numbers the columns 1 to 4 in list order, so by default the file is read as
            // traverse, distance, trend and plunge in its first four columns.
            int col = 1;
            // The traverse column's handler writes nothing to SurveyData; AssignColumnData takes
            // the name by parameter name instead.
            return new List<CSVColumnSetupVM>
            {
                new(new CSVColumnSetup { ParameterName = "Traverse", AssignedColumn1Based = col++, DataType = eDataType.String, Unit = "", IsRequired = true, Import = true }, false, false,
                    new DataHandler<string, SurveyData>(get: _ => string.Empty, set: (_, __) => { }, convert: s => s?.ToString())),
                new(new CSVColumnSetup { ParameterName = "Distance", AssignedColumn1Based = col++, DataType = eDataType.Length, Unit = lengthUnitStr, IsRequired = true, Import = true }, false, true, SurveyColumnHandler.Distance),
                new(new CSVColumnSetup { ParameterName = "Trend", AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = true, Import = true }, false, false, SurveyColumnHandler.Trend),
                new(new CSVColumnSetup { ParameterName = "Plunge", AssignedColumn1Based = col++, DataType = eDataType.Angle, Unit = "\u00B0", IsRequired = true, Import = true }, false, false, SurveyColumnHandler.Plunge),
            };
        }

        /// <summary>
        /// One survey row from its text cells: the traverse it belongs to and the survey point.
        /// Blank cells leave their field at its default; custom columns go into the row's extra data.
        /// </summary>
        public static (string traverseName, SurveyData surveyData) AssignColumnData(IEnumerable<ICSVColumnSetup> columns, IList<string> stringRowData)
        {
            var surveyData = new SurveyData();
            string traverseName = string.Empty;
            foreach (var column in columns.Where(x => x.import))
            {
                // Setups are 1-based. A column assigned 0, or one past the row's cells, is skipped
                // and leaves its field at its default. For example, column 3 on a row of 2 cells
                // gives index 2, which equals Count.
                int index = column.assignedColumn1Based - 1;
                if (index < 0 || index >= stringRowData.Count)
                {
                    continue;
                }

                var value = stringRowData[index];
                // The traverse is matched by parameter name. A blank cell gives an empty name,
                // which the traverse check then looks up like any other name.
                if (column.parameterName == "Traverse")
                {
                    traverseName = value ?? string.Empty;
                }
                else if (!string.IsNullOrWhiteSpace(value))
                {
                    // The column's handler turns the text into the field's value and writes it on
                    // the survey point.
                    column.colHandler.SetValue(surveyData, value);
                }
            }

            return (traverseName, surveyData);
        }
    }
}
