using CSharpFunctionalExtensions;
using DipsAPI;

namespace DipsProject.DataDescriptors;

/// <summary>
/// Rows store raw cells keyed by column position, not by descriptor. colMap translates a descriptor
/// to its current position and must stay in step with the CustomColumns order.
/// </summary>
public class CustomColumnModel
{
    private readonly CustomColumnCollection columns;
    private Dictionary<DataDescriptor, int> colMap = new Dictionary<DataDescriptor, int>();
    private Dictionary<DataDescriptor, DataFormatter> descriptorToFormat = new Dictionary<DataDescriptor, DataFormatter>();

    public CustomColumnModel(CustomColumnCollection columns)
    {
        this.columns = columns;

        for (int i = 0; i < columns.CustomColumns.Count; i++)
        {
            // Dictionary.Add throws on a duplicate descriptor, so each descriptor can map to only
            // one column.
            colMap.Add(columns.CustomColumns[i].Descriptor, i);
            descriptorToFormat.Add(columns.CustomColumns[i].Descriptor, columns.CustomColumns[i].Format);
        }
    }

    public IEnumerable<FullDataFormat> ColumnFormats => columns.CustomColumns;

    public int AddColumn(FullDataFormat fdf)
    {
        var insertedIndex = columns.CustomColumns.Count;
        // The new column is appended, so its index equals the count before the insert. Existing
        // row cells stay valid.
        this.colMap.Add(fdf.Descriptor, columns.CustomColumns.Count);
        this.descriptorToFormat.Add(fdf.Descriptor, fdf.Format);
        columns.CustomColumns.Add(fdf);
        return insertedIndex;
    }

    /// <summary>
    /// Set an existing column to a new column type.
    /// This will destroy all data in the column as it is likely incompatible with the new format.
    /// </summary>
    /// <param name="colIndexToSet"></param>
    /// <param name="fdf"></param>
    public void SetColumn(int colIndexToSet, FullDataFormat fdf)
    {
        var currCol = columns.CustomColumns[colIndexToSet];
        colMap.Remove(currCol.Descriptor);
        descriptorToFormat.Remove(currCol.Descriptor);

        // Row cells at this index are left as they are. They are now read with the new format.
        columns.CustomColumns[colIndexToSet] = fdf;
        colMap.Add(fdf.Descriptor, colIndexToSet);
        descriptorToFormat.Add(fdf.Descriptor, fdf.Format);
    }

    public FullDataFormat GetColumn(int colIndex)
    {
        return columns.CustomColumns[colIndex];
    }

    public Maybe<string> GetRawData(DataDescriptor col, CustomRowRawData row, out DataFormatter sourceFormat)
    {
        if (colMap.TryGetValue(col, out var columnIndex))
        {
            sourceFormat = this.descriptorToFormat[col];
            if (row.RawData.TryGetValue(columnIndex, out var csv))
            {
                return csv;
            }
        }

        // When nothing is found, a default formatter is returned so the out parameter is always
        // assigned.
        sourceFormat = new();
        return Maybe<string>.None;
    }

    public void SetData(DataDescriptor col, CustomRowRawData row, string data)
    {
        if (colMap.TryGetValue(col, out var columnIndex))
        {
            // Writes to a descriptor that is not mapped are ignored without error.
            row.RawData[columnIndex] = data;
        }
    }

    /// <summary>
    /// Clear the raw data for the given column from the row.
    /// </summary>
    /// <param name="col"></param>
    /// <param name="row"></param>
    public void ClearData(DataDescriptor col, CustomRowRawData row)
    {
        if (colMap.TryGetValue(col, out var columnIndex))
        {
            row.RawData.Remove(columnIndex);
        }
    }

    /// <summary>
    /// Remove the column at <paramref name="colIndex"/>.
    /// </summary>
    /// <param name="colIndex"></param>
    public void RemoveColumn(int colIndex, IEnumerable<CustomRowRawData> rows)
    {
        if (colIndex < 0 || colIndex >= columns.CustomColumns.Count)
            return;

        var cps = columns.CustomColumns[colIndex];
        colMap.Remove(cps.Descriptor);
        descriptorToFormat.Remove(cps.Descriptor);
        columns.CustomColumns.RemoveAt(colIndex);

        // Remove this column's index from all the data rows.
        // This may cause follow-on errors with all of the subsequent columns.
        // This requires us to shift the cell indices back by one when we remove a column.
        var colsToUpdate = colMap.Where(kvp => kvp.Value > colIndex).OrderBy(kvp => kvp.Value).ToList();
        foreach (var row in rows)
        {
            // Removing the deleted cell first frees its index for the next column to move into.
            // Without this, Add would throw on that key.
            row.RawData.Remove(colIndex);
        }
        // we need to move back all the indices for the other columns after this one
        foreach (var kvp in colsToUpdate)
        {
            colMap[kvp.Key] = kvp.Value - 1;
            foreach (var row in rows)
            {
                // move any index > colIndex to index - 1
                if (row.RawData.TryGetValue(kvp.Value, out var value))
                {
                    row.RawData.Remove(kvp.Value);
                    // Dictionary.Add throws if the target index is still occupied, which the
                    // ascending order prevents.
                    row.RawData.Add(kvp.Value - 1, value);
                }
            }
        }
    }
}
