using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ExcelDataReader;

namespace DipsProject.ImportCSV
{
    /// <summary>
    /// Reads an Excel workbook (.xls or .xlsx) as the import pages' spreadsheet control shows it:
    /// the cells of its first sheet, row by row, as text, up to its last row with content.
    /// </summary>
    public static class ExcelDocumentReader
    {
        public static List<List<string>> ReadFirstSheet(string fileName)
        {
            // The older .xls files keep their text in code pages, which .NET has only through this
            // provider.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using var stream = File.Open(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var reader = ExcelReaderFactory.CreateReader(stream);
            var rows = new List<List<string>>();
            while (reader.Read())
            {
                var row = new List<string>(reader.FieldCount);
                for (var i = 0; i < reader.FieldCount; i++)
                {
                    row.Add(Convert.ToString(reader.GetValue(i)) ?? string.Empty);
                }
                rows.Add(row);
            }
            // Rows cleared but left formatted at the sheet's end are read as empty rows; they are
            // purged as a text file's trailing empty lines are.
            var lastWithContent = rows.FindLastIndex(row => row.Exists(cell => cell.Length > 0));
            rows.RemoveRange(lastWithContent + 1, rows.Count - lastWithContent - 1);
            return rows;
        }
    }
}
