/*
 * Turns a chosen CSV, text or Excel file into rows keyed by column header, for a file-import
 * screen. Files added to fileList must share one extension. Selecting a file reads it either as
 * delimited text, split by the chosen delimiter, or as the first sheet of a workbook, and the raw
 * grid is cached in lastReadData. Column setups rebuilt by DataGridUpdate map 1-based source
 * columns to headers, and UpdateDataPreview applies that mapping from startRow to fill
 * mappedColumnDataRows with a few preview rows. Delimiter, start row and column definitions live
 * in the settings object (modelVM), so they survive each rebuild of the columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Text;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using DipsAPI;
using DipsProject.DataDescriptors;
using LORRAVIA.CommonCode;

namespace DipsProject.ImportCSV;

public abstract partial class CSVImportBase : ObservableObject
{
    /// <summary>
    /// Whole text of the selected delimited file. Changing the delimiter splits this text again
    /// instead of reading the disk.
    /// </summary>
    [ObservableProperty] private string sourceFileString;

    /// <summary>
    ///     Used to pass filename string to ExcelDocumentControl
    /// </summary>
    [ObservableProperty] private string excelDocumentSource;

    /// <summary>
    ///     Raw data from CSV/XSL with a blanks in rows without any data.
    /// </summary>
    public List<List<string>> allDataWithoutBeingEnfuckulated;

    private IEnumerable<string> sourceFileLines;
    /// <summary>
    /// Backing field for selectedFile; it is set through that property so that each change reloads
    /// the preview.
    /// </summary>
    private IImportFile selectedFile_;
    /// <summary>
    /// Factory giving an IColumnHandler for a parameter name; it is called for every custom column
    /// created here.
    /// </summary>
    private Func<string, IColumnHandler> spreadSheetHandler;


    /// <summary>
    /// Starts at 1, and the maxStartRow setter never stores less than 1.
    /// </summary>
    private int _maxStartRow = 1;

    /// <summary>
    /// Delimiter options are filled here so that selectedDelimiter can find the option whose
    /// Character matches modelVM.delimiter.
    /// </summary>
    public CSVImportBase(IProvideDipsUnits dipsUnits, IImportCSVSettings settings,
        Func<string, IColumnHandler> spreadSheetHandler)
    {
        this.dipsUnits = dipsUnits;
        modelVM = settings;

        delimiterOptions.AddRange(Delimiter.List());
        this.spreadSheetHandler = spreadSheetHandler;
    }

    /// <summary>
    /// Called on every DataGridUpdate to get fresh required columns; saved settings are then copied
    /// onto them by parameter name.
    /// </summary>
    protected abstract List<CSVColumnSetupVM> GetRequiredColumns();

    protected IProvideDipsUnits dipsUnits { get; set; }

    /// <summary>Convenience property for access to UnitsProvider.</summary>
    internal IProvideDipsUnits UnitsProvider => dipsUnits;

    /// <summary>
    /// Required columns first, then custom ones; each entry's PropertyChanged goes to
    /// DataGridColumn_PropertyChanged.
    /// </summary>
    public ObservableCollection<CSVColumnSetupVM> columns { get; set; } = new();

    public List<IDelimiter> delimiterOptions { get; set; } = new();
    public ObservableCollection<IImportFile> fileList { get; } = new();

    public string addFilesText => "Add...";

    public string removeFilesText => "Delete";


    /// <summary>
    /// All data serialized into readable format
    /// </summary>
    public List<ExpandoObject> allData { get; set; }


    /// <summary>
    ///     This is the data that's ready to read into a assay table.
    /// </summary>
    public List<ExpandoObject> mappedColumnDataRows { get; protected set; }

    /// <summary>
    ///     The maximum value for the starting row box control (depends on the total number of rows available in the file)
    /// </summary>
    public int maxStartRow
    {
        get => _maxStartRow;
        // For example, an empty or missing grid gives a row count of 0, which is stored as 1.
        private set => SetProperty(ref _maxStartRow, Math.Max(1, value));
    }

    /// <summary>
    /// Caches the grid so that later start-row, delimiter and column edits can rebuild the preview
    /// without reading the file again.
    /// </summary>
    public void OnSpreadsheetControlContentChanged(List<List<string>> spreadsheetData)
    {
        lastReadData = spreadsheetData;
        UpdateDataPreview(spreadsheetData);
    }

    /// <summary>
    ///     Method to return the control as if it was a CSV file
    /// </summary>
    public Func<List<List<string>>> GetAllSpreadsheetData { get; set; }


    /// <summary>
    /// Unlike the preview, this maps every row from startRow onward, and for text files it reads
    /// the file from disk again with the current delimiter. It returns null when no file or no
    /// delimiter is selected, or when the spreadsheet source gives no data.
    /// </summary>
    protected List<ExpandoObject> ReadAllData()
    {
        if (!isExcelViewVisible)
        {
            if (selectedFile?.fileName != null && selectedDelimiter != null)
            {
                SourceFileString = File.ReadAllText(selectedFile.fileName);
                ImportCSVHelper.SplitStringIntoData(SourceFileString, selectedDelimiter.Character, out var data);
                // startRow is 1-based, so ReadDataToRows begins at index startRow - 1.
                return ReadDataToRows(startRow, data, columns);
            }
        }

        if (isExcelViewVisible)
        {
            var spreadsheetData = GetAllSpreadsheetData?.Invoke();
            if (spreadsheetData != null)
            {
                return ReadDataToRows(startRow, spreadsheetData, columns);
            }
        }


        return null;
    }

    /// <summary>
    /// Same choice of source as ReadAllData, but the cells are returned unmapped; for example,
    /// startRow 3 drops the first two rows.
    /// </summary>
    protected List<List<string>> ReadAllDataStrings()
    {
        if (!isExcelViewVisible)
        {
            if (selectedFile?.fileName != null && selectedDelimiter != null)
            {
                SourceFileString = File.ReadAllText(selectedFile.fileName);
                ImportCSVHelper.SplitStringIntoData(SourceFileString, selectedDelimiter.Character, out var data);
                return data.Skip(startRow - 1).ToList();
            }
        }

        if (isExcelViewVisible)
        {
            var spreadsheetData = GetAllSpreadsheetData?.Invoke();
            if (spreadsheetData != null)
            {
                return spreadsheetData.Skip(startRow - 1).ToList();
            }
        }

        return null;
    }

    private void UpdateFilePreview()
    {
        // isExcelViewVisible is derived from the file extension, so bound views are told of it
        // before anything is loaded.
        OnPropertyChanged(nameof(isExcelViewVisible));

        if (selectedFile?.fileName != null && File.Exists(selectedFile.fileName))
        {
            if (!isExcelViewVisible)
            {
                ExcelDocumentSource = string.Empty;

                try
                {
                    sourceFileLines = File.ReadLines(selectedFile.fileName);
                    var sb = new StringBuilder();
                    // Rebuilds the text line by line, giving each line a trailing line break
                    // before it is split.
                    for (var i = 0; i < sourceFileLines.Count(); i++)
                    {
                        sb.AppendLine(sourceFileLines.ElementAt(i));
                    }

                    var m = sb.ToString();
                    SourceFileString = m;
                    ParseStringsAndUpdateDataPreview(m);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                // Excel files are read as the spreadsheet control shows them (the first sheet), and
                // handed on as its data and through OnSpreadsheetControlContentChanged.
                ExcelDocumentSource = selectedFile.fileName;
                // Stays null if reading fails; the preview then becomes an empty list, and
                // GetAllSpreadsheetData returns null.
                List<List<string>> spreadsheetData = null;
                try
                {
                    spreadsheetData = ExcelDocumentReader.ReadFirstSheet(selectedFile.fileName);
                }
                catch (Exception)
                {
                }

                // The lambda captures the sheet read here, so ReadAllData reuses it instead of
                // reading the workbook again.
                GetAllSpreadsheetData = () => spreadsheetData;
                OnSpreadsheetControlContentChanged(spreadsheetData);
            }
        }
        else
        {
            // With no file, or with a path that no longer exists, the cached text and grid are
            // cleared and the preview becomes an empty list.
            SourceFileString = string.Empty;
            lastReadData = null;
            UpdateDataPreview(lastReadData);
        }
    }

    /// <summary>
    /// Does nothing when the text is null or no delimiter is selected, so lastReadData keeps its
    /// previous grid.
    /// </summary>
    private void ParseStringsAndUpdateDataPreview(string sourceFileLines)
    {
        if (sourceFileLines != null)
        {
            var currentDelimiter = this.selectedDelimiter;
            if (currentDelimiter?.Character != null)
            {
                ImportCSVHelper.SplitStringIntoData(sourceFileLines, currentDelimiter.Character, out var readData);
                lastReadData = readData;
                UpdateDataPreview(readData);
            }
        }
    }

    protected List<List<string>> lastReadData { get; set; }

    /// <summary>
    /// Sets maxStartRow to the row count (at least 1) and pulls startRow into 1..rowCount. It
    /// returns true only when startRow had to change. The startRow setter has then already rebuilt
    /// the preview from lastReadData, so the caller stops. Example: 10 rows and startRow 12 give
    /// 10, and the setter refreshes.
    /// </summary>
    private bool UpdateStartRowLimits(List<List<string>> readData)
    {
        var rowCount = readData?.Count ?? 0;
        maxStartRow = Math.Max(1, rowCount);

        if (readData == null || rowCount == 0) return false;
        // Clamp start row
        var clampedStart = Math.Max(1, Math.Min(startRow, rowCount));
        if (clampedStart != startRow)
        {
            startRow = clampedStart;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Builds one ExpandoObject per row, from 0-based index startRow - 1 up to endIndex, exclusive.
    /// maxRows caps the count: startRow 3 and maxRows 15 over 40 rows give indices 2 to 16 (15
    /// rows), while over 10 rows they give indices 2 to 9. Only columns that are imported or
    /// required get a key, named by headerWithUnitLabel.
    /// </summary>
    private static List<ExpandoObject> ReadDataToRows(int startRow, List<List<string>> readData,
        IList<CSVColumnSetupVM> columns, int? maxRows = null)
    {
        var endIndex = maxRows.HasValue ? Math.Min(startRow - 1 + maxRows.Value, readData.Count) : readData.Count;
        var allExpandoData = new List<ExpandoObject>(endIndex - (startRow - 1));

        for (var rowIndex = startRow - 1; rowIndex < endIndex; rowIndex++)
        {
            var expandoRow = new ExpandoObject() as dynamic;
            allExpandoData.Add(expandoRow);

            var dict = (IDictionary<string, object>)expandoRow;

            foreach (var columnVM in columns)
            {
                if (columnVM.import || columnVM.isRequired)
                {
                    // A row shorter than the assigned column gets an empty string, so every
                    // included column has a key in every row; for example, column 5 on a 3-cell
                    // row gives "".
                    if (readData[rowIndex].Count > columnVM.assignedColumn1Based - 1)
                    {
                        // Columns sharing a headerWithUnitLabel write to the same key, and the
                        // later column in the list wins.
                        dict[columnVM.headerWithUnitLabel] = readData[rowIndex][columnVM.assignedColumn1Based - 1];
                    }
                    else
                    {
                        dict[columnVM.headerWithUnitLabel] = string.Empty;
                    }
                }
            }
        }

        return allExpandoData;
    }

    /// <summary>
    ///     Updates the preview stuff with the read data.
    /// </summary>
    /// <param name="readData"></param>
    private void UpdateDataPreview(List<List<string>> readData)
    {
        // Handle out-of-range settings safely
        if (UpdateStartRowLimits(readData))
        {
            // Start row changed; will be recalculated on next pass
            return;
        }

        // Update preview/mapped rows
        mappedColumnDataRows = readData != null ? ReadDataToRows(startRow, readData, columns, MAX_LINES_PRIEVIEWED) : new List<ExpandoObject>();

        // The preview holds at most MAX_LINES_PRIEVIEWED rows. It is a plain property, so bound
        // views are notified here by hand.
        OnPropertyChanged(nameof(mappedColumnDataRows));
    }

    /// <summary>
    /// Stores the delimiter, the first data row and both column lists; the properties above read
    /// and write it directly.
    /// </summary>
    protected IImportCSVSettings modelVM { get; set; }

    /// <summary>
    /// Order matters. ColumnsToData saves the user's current edits into the model before the list
    /// is cleared, then fresh columns are built and DataToColumns copies those settings back onto
    /// them.
    /// </summary>
    public void DataGridUpdate()
    {
        // Save current
        ColumnsToData();

        // Detach old handlers and clear
        foreach (var column in columns) column.PropertyChanged -= DataGridColumn_PropertyChanged;

        // Handlers were detached above, so old column objects no longer refresh the preview.
        columns.Clear();

        // Rebuild required columns
        foreach (var required in GetRequiredColumns()) columns.Add(required);

        // Rebuild custom columns
        foreach (var custom in GetCustomColumns()) columns.Add(custom);

        // Restore from model and attach handlers
        DataToColumns();
        // Handlers are attached only after restoring, so copying settings in does not trigger a
        // preview per change.
        foreach (var column in columns) column.PropertyChanged += DataGridColumn_PropertyChanged;

        // Update preview
        UpdateDataPreview(lastReadData);
    }

    /// <summary>
    ///     reading the GUI for user assigned column data override in inherited classes for addtiional parameters (assumed hole
    ///     things)
    /// </summary>
    protected virtual void ColumnsToData()
    {
        // Required Columns
        modelVM.columns.Clear();
        // Non-custom columns go to modelVM.columns and custom ones to customColumns;
        // GetCustomColumns and DataToColumns read these two lists back.
        modelVM.columns.AddRange(columns.Where(x => !x.isCustom).Select(x => x.GetModel()));

        // Custom Columns
        modelVM.customColumns.Clear();
        modelVM.customColumns.AddRange(columns.Where(x => x.isCustom).Select(x => x.GetModel()));
    }

    /// <summary>
    /// Matches saved definitions to columns by parameterName, using the first match only; saved
    /// entries with no matching column are ignored.
    /// </summary>
    protected virtual void DataToColumns()
    {
        //Data to columns creats column rows for the setup of the readin
        foreach (var columnDef in modelVM.columns)
        {
            var relevant = this.columns.Where(x => !x.isCustom && x.parameterName == columnDef.ParameterName).ToList();
            if (relevant.Any())
            {
                relevant.First().SetModel(columnDef);
            }
        }

        foreach (var columnDef in modelVM.customColumns)
        {
            var relevant = columns.Where(x => x.isCustom && x.parameterName == columnDef.ParameterName).ToList();
            if (relevant.Any())
            {
                relevant.First().SetModel(columnDef);
            }
        }
    }

    /// <summary>
    /// Any column property change except assignedColumnLetter rebuilds the preview from the cached
    /// grid.
    /// </summary>
    public void DataGridColumn_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        //When there is a change in the datagridrow the column will redo the mapping
        //This happens when assigned column or value is assigned
        if (e.PropertyName != nameof(CSVColumnSetupVM.assignedColumnLetter))
        {
            UpdateDataPreview(lastReadData);
        }
    }


    /// <summary>
    /// Creates one custom column per saved definition, each with a handler from the factory for its
    /// parameter name.
    /// </summary>
    public List<CSVColumnSetupVM> GetCustomColumns()
    {
        var result = new List<CSVColumnSetupVM>();
        foreach (var c in modelVM.customColumns)
        {
            var columnHandler = spreadSheetHandler(c.ParameterName);
            CSVColumnSetupVM customCSVColumnSetupVM = new CSVColumnSetupVM(c,true, true, columnHandler)
            {
                isCustom = true,
                CustomColumnHandlerFactory = spreadSheetHandler
            };
            result.Add(customCSVColumnSetupVM);
        }

        return result;
    }

    /// <summary>
    /// The 1-based first data row, stored in modelVM.firstRowWithData. The setter clamps it to at
    /// least 1 and, once data is read, to at most the row count: with 8 rows, 20 becomes 8 and 0
    /// becomes 1.
    /// </summary>
    public int startRow
    {
        get => modelVM.firstRowWithData;
        set
        {
            // Clamp requested value at the earliest: minimum of 1
            var validatedStart = Math.Max(1, value);

            // Clamp to number of rows in data (lastReadData)
            if (lastReadData != null && lastReadData.Count > 0)
            {
                validatedStart = Math.Min(validatedStart, lastReadData.Count);
            }

            // Storing a new value also rebuilds the preview.
            var needsProperty = modelVM.firstRowWithData != validatedStart;
            // If skipping a row, notify that the string *would* have changed
            var skippingRow = validatedStart != value;

            if (needsProperty)
            {
                modelVM.firstRowWithData = validatedStart;
                OnPropertyChanged(nameof(startRow));
                UpdateDataPreview(lastReadData);
            }
            else if (skippingRow)
            {
                // The value is unchanged, but the request was clamped, so notifying lets a bound
                // control show the stored value instead of the typed one.
                OnPropertyChanged(nameof(startRow));
            }
        }
    }

    /// <summary>
    /// Derived from modelVM.delimiter; the getter returns null when no option has that character.
    /// </summary>
    public IDelimiter selectedDelimiter
    {
        //Get selected delimiter from input VM
        get => delimiterOptions.FirstOrDefault(x => x.Character == modelVM.delimiter);
        set
        {
            // Null and an unchanged character are ignored, so no reparse happens.
            if (value != null && modelVM.delimiter != value.Character)
            {
                modelVM.delimiter = value.Character;
                OnPropertyChanged();

                // Attempt a “live” re-read using the already‐saved SourceFileString.
                // If SourceFileString is empty/null, fall back to the RTF‐only update:
                if (!string.IsNullOrEmpty(SourceFileString))
                {
                    // Splits the cached file text again, with no disk read.
                    ParseStringsAndUpdateDataPreview(SourceFileString);
                }
                else
                {
                    // No raw CSV string yet (e.g. SourceFileString == "")
                    // In that case, we simply re-display whatever RTF content is already loaded:
                    UpdateDataPreview(lastReadData);
                }
            }
        }
    }

    public IImportFile selectedFile
    {
        get => selectedFile_;
        set
        {
            // Reassigning the same object does nothing; any other value, null included, reloads
            // the preview.
            if (value != selectedFile)
            {
                selectedFile_ = value;
                UpdateFilePreview();
            }
        }
    }

    public bool isExcelViewVisible
    {
        //Checks whether the extension is csv or xlsx to determine whether the RTF control should be visible.
        get
        {
            if (selectedFile?.fileName != null)
            {
                var fi = new FileInfo(selectedFile.fileName);
                // Only .xls and .xlsx, in any letter case, count as spreadsheets; .csv, .txt and
                // any other extension are read as delimited text.
                return string.Equals(fi.Extension, ".xls", StringComparison.OrdinalIgnoreCase) ||
                       string.Equals(fi.Extension, ".xlsx", StringComparison.OrdinalIgnoreCase);
            }

            return false;
        }
    }

    /// <summary>
    /// Also the CanExecute of removeFileCommand, which is refreshed by hand after the list changes.
    /// </summary>
    public bool isAnyFiles => fileList.Any();

    public string dragDropString => "Drag and drop files here\n(*.csv, *.txt, *.xls, *.xlsx)";

    /// <summary>
    /// Static, so a change applies to every import screen.
    /// </summary>
    public static int MAX_LINES_PRIEVIEWED = 15;

    /// <summary>
    /// All listed files must share one extension. First the new names must end with the extension
    /// already in the list (EndsWith, so letter case matters), then they must agree among
    /// themselves. If either check fails, an error is shown and no file is added.
    /// </summary>
    public void HandleOpenFileList(IList<string> filenames)
    {
        // The dialog launcher is obtained by sending a request message through the default
        // WeakReferenceMessenger and taking its response.
        var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;

        var existingExtension = ImportCSVHelper.GetExistingExtension(fileList.Select(x => x.fileName));
        if (!string.IsNullOrEmpty(existingExtension) &&
            filenames.Count(x => x.EndsWith(existingExtension!)) != filenames.Count)
        {
            dialogLauncher.ShowErrorMessageBox("File type error",
                $@"You already have added files with ""{existingExtension}"" extension. New files must have same extension.");
            return;
        }

        if (!ImportCSVHelper.GetAllFilesHaveSameExtension(filenames))
        {
            dialogLauncher.ShowErrorMessageBox("File type error", "All files must have the same extension");
            return;
        }

        foreach (var f in filenames)
        {
            fileList.Add(new FileToImport { fileName = f });
        }

        OnPropertyChanged(nameof(isAnyFiles));
        removeFileCommand.NotifyCanExecuteChanged();

        // Selecting the first file runs UpdateFilePreview through the selectedFile setter.
        if (selectedFile == null && fileList.Any()) selectedFile = fileList.First();
    }

    [RelayCommand]
    private void openFile()
    {
        var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
        // Same four extensions as the drag-and-drop hint.
        var formats =
            "All Import Files (*.csv;*.txt;*.xls;*.xlsx)|*.csv;*.txt;*.xls;*.xlsx|CSV files (*.csv)|*.csv|Text files (*.txt)|*.txt|Excel files (*.xls;*.xlsx)|*.xls;*.xlsx";
        if (dialogLauncher.ShowOpenFileDialog(out var filenames, formats))
        {
            HandleOpenFileList(filenames);
        }
    }

    /// <summary>
    /// Enabled only while the list holds files.
    /// </summary>
    [RelayCommand(CanExecute = nameof(isAnyFiles))]
    private void removeFile()
    {
        if (fileList.Any() && selectedFile != null)
        {
            // Removing a file clears the selection and every cached read.
            fileList.Remove(selectedFile);
            // Setting null runs the no-file branch of UpdateFilePreview; the lines below then also
            // drop every cached read, leaving mappedColumnDataRows null. No other file is
            // selected.
            selectedFile = null;

            SourceFileString = null;
            allData = null;
            allDataWithoutBeingEnfuckulated = null;
            lastReadData = null;
            mappedColumnDataRows = null;
            sourceFileLines = null;
            ExcelDocumentSource = null;
        }

        OnPropertyChanged(nameof(isAnyFiles));
        removeFileCommand.NotifyCanExecuteChanged();
    }

    [RelayCommand]
    private void addAdditionalParametersFromFile()
    {
        // Dialog defaults for the header row and unit splitting come from the settings model.
        var vm = new ImportCSVAddParamsFromFileUCVM(modelVM.DefaultHeaderExtractionStartRow, modelVM.DefaultExtractUnits);
        var dialogLauncher = WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response;
        dialogLauncher.ShowDialog(vm);
        if (vm.DialogResult)
        {
            // Each non-blank cell of the chosen header row becomes a custom column pointing at its
            // own position, so the third cell maps to column 3.
            int headerRowIndex = vm.StartRow - 1; // zero-based
            if (lastReadData is not null && headerRowIndex < lastReadData.Count)
            {
                for (int i = 0; i < lastReadData[headerRowIndex].Count; i++)
                {
                    var cell = lastReadData[headerRowIndex][i];
                    if (!string.IsNullOrWhiteSpace(cell))
                    {
                        // When unit splitting is on and the cell parses, the unit is matched
                        // against known data formats; otherwise the whole cell text becomes a Text
                        // column name.
                        if (vm.ExtractUnits && ImportCSVHelper.ParseStringWithUnit(cell, out var colName, out var unit))
                        {
                            var (dataType, dataFormat) = ExtractDataTypeFromUnitString(unit);
                            AddCustomColumn(columns, colName, dataType, dataFormat, i + 1);
                        }
                        else
                        {
                            AddCustomColumn(columns, cell, eDataType.Text, columnNumber: i + 1);
                        }
                    }
                }
                UpdateDataPreview(lastReadData);
                return;
            }
            else
            {
                // Also reached when no file has been read, because lastReadData is then null.
                dialogLauncher.ShowErrorMessageBox("Error", "Start row is greater than the number of read rows in this file.");
            }
        }
    }

    [RelayCommand]
    private void addSingleParameter()
    {
        // The new column takes the next column number after the highest one assigned.
        AddCustomColumn(columns, "Custom");
        UpdateDataPreview(lastReadData);
    }
    /// <summary>
    /// Returns the first data type whose known formats include the unit, compared
    /// case-insensitively, along with that format's own spelling.
    /// </summary>
    private static (eDataType DataType, string DataFormat) ExtractDataTypeFromUnitString(string unitString)
    {
        foreach (var dataType in DataTypes.AllDataTypeModels)
        {
            foreach (var dataFormatModel in dataType.KnownDataFormatsForDataType)
            {
                if (string.Equals(dataFormatModel.Formatter.DataFormat, unitString, StringComparison.OrdinalIgnoreCase))
                {
                    return (dataType.DataType, dataFormatModel.Formatter.DataFormat);
                }
            }
        }
        // Unit strings that match no known data format give Text with an empty format.
        return (eDataType.Text, ""); // fallback: No match
    }
    private void AddCustomColumn(IList<CSVColumnSetupVM> columns, string colName, eDataType dataType = eDataType.Text, string unit = "", int? columnNumber = null)
    {
        // Without an explicit number, columns at 1, 2 and 5 give 6, and an empty list gives 1.
        var colNumber = columnNumber ?? (columns.Any() ? columns.Max(c => c.assignedColumn1Based) + 1 : 1);
        var handler = spreadSheetHandler(colName);
        var newCol = new CSVColumnSetupVM(new CSVColumnSetup
        {
            ParameterName = colName,
            AssignedColumn1Based = colNumber,
            DataType = dataType,
            Unit = unit,
            Import = true
        }, true, true, handler)
        {
            isCustom = true,
            CustomColumnHandlerFactory = spreadSheetHandler,
        };
        // Wired here because the column is added directly, not through DataGridUpdate; it reaches
        // modelVM only when ColumnsToData next runs.
        newCol.PropertyChanged += DataGridColumn_PropertyChanged;
        columns.Add(newCol);
    }

    [RelayCommand]
    private void addMultipleParameters()
    {
        var vm = new RowsToAppendUCVM();
        WeakReferenceMessenger.Default.Send(new DialogLauncherRequestMessage()).Response
            .ShowDialog(vm);
        if (vm.DialogResult)
        {
            // Each new column takes the highest number so far plus one, so they get consecutive
            // column numbers.
            for (var i = 0; i < vm.NumberOfRows; i++)
            {
                AddCustomColumn(columns, "Custom");
            }
        }

        // The preview is refreshed even when the dialog is cancelled.
        UpdateDataPreview(lastReadData);
    }

    /// <summary>
    /// False when nothing is selected; it gates removeAdditionalParameterCommand.
    /// </summary>
    public bool selectedColumnIsCustom => SelectedColumn?.isCustom ?? false;
    
    /// <summary>
    /// The generated SelectedColumn property re-evaluates the remove command's CanExecute on each
    /// change.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(removeAdditionalParameterCommand))]
    private CSVColumnSetupVM selectedColumn;


    [RelayCommand(CanExecute = nameof(selectedColumnIsCustom))]
    private void removeAdditionalParameter()
    {
        // Only custom columns can be removed; required columns stay.
        if (SelectedColumn != null && SelectedColumn.isCustom)
        {
            columns.Remove(SelectedColumn);
        }

        UpdateDataPreview(lastReadData);
    }

    /// <summary>
    /// Returns false with a message for the first problem found. Row numbers count mapped rows from
    /// 1, not file lines, and null rows still advance the count. A column missing from a row is
    /// skipped. Non-Text values must parse as a double in the current culture, so "12.5" passes
    /// while "" and "abc" fail.
    /// </summary>
    public static bool ValidateReadData(IList<ExpandoObject> mappedColumnDataRows, IList<ICSVColumnSetup> columns,
        out string errorMessage)
    {
        errorMessage = string.Empty;

        if (mappedColumnDataRows == null || mappedColumnDataRows.Count == 0)
        {
            errorMessage = "No data read";
            return false;
        }

        var iLinenumber1 = 1;
        foreach (IDictionary<string, object> o in mappedColumnDataRows)
        {
            if (o == null)
            {
                iLinenumber1++;
                continue;
            }

            foreach (var column in columns)
            {
                if (!o.TryGetValue(column.headerWithUnitLabel, out var value))
                    continue;

                if (value == null)
                {
                    errorMessage = $"{column.headerWithUnitLabel} is blank on row {iLinenumber1}";
                    return false;
                }

                // Numeric validation
                if (column.dataType != eDataType.Text &&
                    value is string str &&
                    !double.TryParse(str, out _))
                {
                    errorMessage = $"{column.headerWithUnitLabel} is not numeric on row {iLinenumber1}";
                    return false;
                }
            }

            iLinenumber1++;
        }

        return true;
    }

}
