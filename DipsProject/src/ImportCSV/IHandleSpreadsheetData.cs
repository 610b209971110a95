namespace DipsProject.ImportCSV
{
    /// <summary>
    /// Makes the row objects of a spreadsheet and keeps the handler of each of its columns.
    /// </summary>
    public interface IHandleSpreadsheetData
    {
        void ClearDataColumnLookup();

        ISpreadsheetDataGetterSetter createNewDataObject();

        IColumnHandler GetColumnHandler(int index);

        void SetDataColumnHandler(int columnIndex, IColumnHandler handler);

        int GetNumRows();

        IEnumerable<(int, IColumnHandler)> GetColumnHandlers();

        IColumnHandler DispatchColumnHandler(string columnDispatchScope);
    }

    public interface IHandleSpreadsheetData<TRow> : IHandleSpreadsheetData
    {
        new TRow createNewDataObject();

        new IColumnHandler<TRow> GetColumnHandler(int index);

        void SetDataColumnHandler(int columnIndex, IColumnHandler<TRow> handler);

        new IColumnHandler<TRow> DispatchColumnHandler(string columnDispatchScope);
    }

    /// <summary>
    /// One row of a spreadsheet, read and written by column index.
    /// </summary>
    public interface ISpreadsheetDataGetterSetter
    {
        /// <summary>The value of one column of a row.</summary>
        public readonly record struct ColumnMappedSpreadSheetData(int ColumnIndex, object Value);

        void AddData(int columnIndex, object data);

        object GetData(int columnIndex);

        IEnumerable<ColumnMappedSpreadSheetData> GetAllDataByColumn();
    }
}
