namespace DipsProject.ImportCSV
{
    /// <summary>
    /// Reads and writes the value of one spreadsheet column on a row object.
    /// </summary>
    public interface IColumnHandler
    {
        object GetValue(object row);

        void SetValue(object row, object val);
    }

    public interface IColumnHandler<TRow> : IColumnHandler
    {
        object GetValue(TRow row);

        void SetValue(TRow row, object val);
    }

    public interface IColumnHandler<TRow, TData> : IColumnHandler<TRow>
    {
        new TData GetValue(TRow row);

        void SetValue(TRow row, TData val);
    }
}
