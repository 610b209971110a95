/*
 * Maps spreadsheet columns onto row objects for import. SpreadSheetHandler keeps a dictionary from
 * column index to column handler, filled through SetDataColumnHandler. Its interface
 * createNewDataObject wraps a fresh row in a SpreadSheetDataGetterSetter, whose AddData and
 * GetData look up that column's handler on every call and write or read the row through it. A
 * handler either wraps typed getter, setter and converter delegates (DataHandler) or stores text
 * in a row's custom raw data under a name (ExtraDataColumnHandler). Handlers must be registered
 * before rows are filled, because an index with no handler falls back to one that discards writes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DipsAPI;

namespace DipsProject.ImportCSV
{
    /// <summary>
    /// Adapts typed getter/setter delegates to the untyped column interfaces; the converter turns
    /// raw cell values into TData before setting.
    /// </summary>
    public class DataHandler<TData, TRow> : IColumnHandler<TRow, TData>, IColumnHandler<TRow>, IColumnHandler
    {
        Func<TRow, TData> getter;
        Action<TRow, TData> setter;
        /// <summary>
        /// Used only by the untyped SetValue(TRow, object) path; the typed setter never runs it.
        /// </summary>
        Func<object, TData> converter;

        public DataHandler(Func<TRow, TData> get, Action<TRow, TData> set, Func<object, TData> convert)
        {
            this.getter = get;
            this.setter = set;
            this.converter = convert;
        }

        public TData GetValue(TRow row)
        {
            return getter(row);
        }

        public void SetValue(TRow row, TData val)
        {
            setter(row, val);
        }

        /// <summary>
        /// Entry point for raw cell values: the converter alone decides how any input, null
        /// included, becomes TData before the typed setter runs.
        /// </summary>
        public void SetValue(TRow row, object val)
        {
            var converted = converter(val);
            // This call is bound in the generic definition, where converted is TData, so it always
            // reaches the typed overload. It does not recurse, even when TData is object, as in
            // noneHandler.
            SetValue(row, converted);
        }

        /// <summary>
        /// Explicit implementation that boxes TData for callers that only know the row type.
        /// </summary>
        object IColumnHandler<TRow>.GetValue(TRow row)
        {
            return GetValue(row);
        }

        /// <summary>
        /// Rows of the wrong type throw, unlike ExtraDataColumnHandler which ignores them.
        /// </summary>
        public void SetValue(object row, object val)
        {
            // A null row fails the pattern match too, so it also throws.
            if(row is TRow trow)
            {
                SetValue(trow, val);
                return;
            }

            throw new InvalidOperationException();
        }

        public object GetValue(object row)
        {
            if (row is TRow trow)
            {
                return GetValue(trow);
            }

            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Reads and writes a named extra-data entry as pending text; non-matching rows read null and
    /// writes are dropped, and a null value stays null.
    /// </summary>
    public class ExtraDataColumnHandler<T> : IColumnHandler<T>, IColumnHandler
     {
        private readonly Func<T, CustomRowRawData> rowToExtraDataHolder;
        private readonly string extraDataName;

        public ExtraDataColumnHandler(Func<T, CustomRowRawData> rowToExtraDataHolder, string extraDataName)
        {
            this.rowToExtraDataHolder = rowToExtraDataHolder;
            this.extraDataName = extraDataName;
        }

        public object GetValue(object row)
        {
            // A null row counts as non-matching and reads null.
            if (row is T trow)
            {
                return GetValue(trow);
            }

            return null;
        }

        public void SetValue(object row, object val)
        {
            if (row is T trow)
            {
                SetValue(trow, val);
            }
        }

        public object GetValue(T row)
        {
            // The delegate picks which CustomRowRawData holds the entry, so the value read is
            // whatever was last set pending under extraDataName there.
            return CustomRowRawDataImportHelper.GetPendingValue(rowToExtraDataHolder(row), extraDataName);
        }

        public void SetValue(T row, object val)
        {
            // Non-string values are kept as their ToString() text, so their type is lost.
            CustomRowRawDataImportHelper.SetPendingValue(rowToExtraDataHolder(row), extraDataName, val?.ToString());
        }
    }

    /// <summary>
    /// The new() constraint lets the handler build an empty row for each spreadsheet record.
    /// </summary>
    public class SpreadSheetHandler<TSpreadSheetRow> : IHandleSpreadsheetData<TSpreadSheetRow>, IHandleSpreadsheetData where TSpreadSheetRow : new()
    {
        private readonly Func<string, IColumnHandler<TSpreadSheetRow>> customColumnDispatch;

        /// <summary>
        /// Fallback for unmapped columns: reads null and discards writes, so unmapped cells are
        /// ignored rather than failing.
        /// </summary>
        private readonly DataHandler<object, TSpreadSheetRow> noneHandler = new DataHandler<object, TSpreadSheetRow>((o) => null, (o, x) => {}, (o) => null);
        /// <summary>
        /// Keyed by column index; registering the same index again replaces the earlier handler.
        /// </summary>
        private readonly Dictionary<int, IColumnHandler<TSpreadSheetRow>> handlers = new Dictionary<int, IColumnHandler<TSpreadSheetRow>>();

        public SpreadSheetHandler(Func<string, IColumnHandler<TSpreadSheetRow>> customColumnDispatch)
        {
            this.customColumnDispatch = customColumnDispatch;
        }

        /// <summary>
        /// Removes only column mappings; the custom dispatch delegate is kept.
        /// </summary>
        public void ClearDataColumnLookup()
        {
            handlers.Clear();
        }

        /// <summary>
        /// Returns a bare row, unlike the interface version below, which wraps a new row with this
        /// handler so cell writes go through the mapped handlers.
        /// </summary>
        public TSpreadSheetRow createNewDataObject()
        {
            return new TSpreadSheetRow();
        }

        public IColumnHandler<TSpreadSheetRow> GetColumnHandler(int index)
        {
            if (handlers.TryGetValue(index, out var handler))
            {
                return handler;
            }

            // One shared fallback instance serves every unmapped index.
            return noneHandler;
        }

        public void SetDataColumnHandler(int columnIndex, IColumnHandler<TSpreadSheetRow> handler)
        {
            // The indexer overwrites rather than throwing on an existing index.
            handlers[columnIndex] = handler;
        }

        /// <summary>
        /// Throws when the handler targets another row type, so a mismatched mapping is caught when
        /// registered rather than per cell.
        /// </summary>
        public void SetDataColumnHandler(int columnIndex, IColumnHandler handler)
        {
            if (handler is IColumnHandler<TSpreadSheetRow> trow)
            {
                handlers[columnIndex] = trow;
                return;
            }

            throw new InvalidOperationException("attempting to add incorrect handler");
        }



        ISpreadsheetDataGetterSetter IHandleSpreadsheetData.createNewDataObject()
        {
            return new SpreadSheetDataGetterSetter<TSpreadSheetRow>(this, new TSpreadSheetRow());
        }

        IColumnHandler IHandleSpreadsheetData.GetColumnHandler(int index)
        {
            return GetColumnHandler(index);
        }

        /// <summary>
        /// Counts up to the highest mapped column index, not rows: columns 0 and 5 mapped gives 6,
        /// including unmapped gaps.
        /// </summary>
        public int GetNumRows()
        {
            return (handlers.Count == 0) ? 0 : handlers.Max(x => x.Key) + 1;
        }

        public IEnumerable<(int,IColumnHandler)> GetColumnHandlers()
        {
            // Exposed untyped for callers of the non-generic interface, in dictionary enumeration
            // order.
            return handlers.Select(x => (x.Key, (IColumnHandler)x.Value));
        }

        public IColumnHandler<TSpreadSheetRow> DispatchColumnHandler(string columnDispatchScope)
        {
            // Hands the scope string to the constructor's delegate and returns its result
            // unchanged, null included.
            return customColumnDispatch(columnDispatchScope);
        }

        IColumnHandler IHandleSpreadsheetData.DispatchColumnHandler(string columnDispatchScope)
        {
            return DispatchColumnHandler(columnDispatchScope);

        }
    }

    public class SpreadSheetDataGetterSetter<TRow> : ISpreadsheetDataGetterSetter
    {
        public readonly TRow rowValue;
        public readonly IHandleSpreadsheetData<TRow> dataHandler;

        public SpreadSheetDataGetterSetter(IHandleSpreadsheetData<TRow> dataHandler, TRow rowValue)
        {
            this.dataHandler = dataHandler;
            this.rowValue = rowValue;
        }

        public void AddData(int columnIndex, object data)
        {
            // Writes to an unmapped column are silently dropped through noneHandler instead of
            // failing.
            dataHandler.GetColumnHandler(columnIndex).SetValue(rowValue, data);
        }

        public object GetData(int columnIndex)
        {
            var columnHandler = dataHandler.GetColumnHandler(columnIndex);
            return columnHandler.GetValue(rowValue);
        }

        /// <summary>
        /// Yields only mapped columns, in dictionary enumeration order rather than sorted by index.
        /// </summary>
        public IEnumerable<ISpreadsheetDataGetterSetter.ColumnMappedSpreadSheetData> GetAllDataByColumn()
        {
            foreach (var (index, handler) in dataHandler.GetColumnHandlers())
            {
                var value = handler.GetValue((object)rowValue);

                yield return new ISpreadsheetDataGetterSetter.ColumnMappedSpreadSheetData(index, value);
            }
        }
    }
}
