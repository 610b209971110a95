namespace DipsProject;

using DipsAPI;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Helper utilities for user-edited imported data rows.
/// 
/// This class provides a temporary editing overlay for rows that already
/// contain imported data. The original row remains intact until the user
/// explicitly commits the changes back into RawData.
/// </summary>
internal static class CustomRowRawDataImportHelper {
  /// <summary>
  /// Stores pending editable values for each imported row.
  /// 
  /// This allows user modifications without altering the imported data until
  /// they are committed explicitly.
  /// </summary>
  private static readonly ConditionalWeakTable<CustomRowRawData, Dictionary<string, string>>
      PendingValues =
          new();

  /// <summary>
  /// Retrieves the pending overlay dictionary for a row and creates it if needed.
  /// </summary>
  /// <param name="row">The imported data row.</param>
  /// <returns>
  /// Dictionary containing temporary modified column values.
  /// </returns>
  private static Dictionary<string, string> GetOrCreate(CustomRowRawData row) {
    // The ConditionalWeakTable ties each overlay to its row's lifetime, so an uncommitted edit
    // vanishes once the row is collected. Column names are compared case-sensitively.
    return PendingValues.GetValue(row,
        _ => new Dictionary<string, string>(StringComparer.Ordinal));
  }

  /// <summary>
  /// Attempts to retrieve the pending overlay dictionary for a row.
  /// </summary>
  /// <param name="row">The imported data row.</param>
  /// <returns>
  /// The pending values dictionary if it exists; otherwise <c>null</c>.
  /// </returns>
  private static Dictionary<string, string>? TryGet(CustomRowRawData row) {
    return row is not null && PendingValues.TryGetValue(row, out var values) ? values : null;
  }

  /// <summary>
  /// Sets a temporary edited value for a specific imported column.
  /// 
  /// The value is stored in the row's pending overlay instead of modifying
  /// RawData directly. If <paramref name="value"/> is <c>null</c>, the pending
  /// value for that column is removed.
  /// </summary>
  /// <param name="row">The imported data row.</param>
  /// <param name="columnName">Name of the imported column.</param>
  /// <param name="value">Temporary replacement value.</param>
  public static void SetPendingValue(CustomRowRawData row, string columnName, string? value) {
    if (row is null || string.IsNullOrWhiteSpace(columnName))
      return;

    // The overlay is created even when the value is null, which leaves an empty dictionary.
    var values = GetOrCreate(row);

    if (value is null)
      values.Remove(columnName);
    else
      values[columnName] = value;
  }

  /// <summary>
  /// Retrieves a temporary pending value for an imported column.
  /// </summary>
  /// <param name="row">The imported data row.</param>
  /// <param name="columnName">Name of the imported column.</param>
  /// <returns>
  /// The pending edited value if one exists; otherwise <c>null</c>.
  /// </returns>
  public static string? GetPendingValue(CustomRowRawData row, string columnName) {
    if (row is null || string.IsNullOrWhiteSpace(columnName))
      return null;

    return TryGet(row)?.TryGetValue(columnName, out var value) == true
        ? value
        : null;
  }

  /// <summary>
  /// Commits all pending edited values back into the original RawData array.
  /// 
  /// Columns that no longer exist in the current import are ignored safely.
  /// After committing, the pending overlay values are discarded.
  /// </summary>
  /// <param name="row">The imported data row.</param>
  /// <param name="columnNameToIndex">
  /// Mapping from imported column names to RawData indices.
  /// </param>
  public static void CommitPendingValues(CustomRowRawData row,
      Dictionary<string, int> columnNameToIndex) {
    if (row is null || columnNameToIndex is null)
      return;

    var values = TryGet(row);

    if (values is null)
      return;

    // Pending columns missing from the map are dropped silently, and the whole overlay is removed
    // after the loop.
    foreach (var (column, value) in values) {
      if (columnNameToIndex.TryGetValue(column, out var index))
        row.RawData[index] = value;
    }

    PendingValues.Remove(row);
  }

  /// <summary>
  /// Removes all pending edited values for a row.
  /// 
  /// This is primarily intended for rebuilding the editor UI after a new
  /// import or remapping operation.
  /// </summary>
  /// <param name="row">The imported data row.</param>
  public static void ClearPendingValues(CustomRowRawData row) {
    if (row is null)
      return;

    PendingValues.Remove(row);
  }
}
