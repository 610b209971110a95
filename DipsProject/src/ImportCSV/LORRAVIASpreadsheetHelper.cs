/*
 * Converts between zero-based column indexes and spreadsheet column letters in both directions: 0
 * is A, 25 is Z and 26 is AA.
 */
using System;
using System.Linq;
using DipsAPI;

namespace DipsProject.ImportCSV
{
    public static class LORRAVIASpreadsheetHelper
    {
        public static string getColumnNameFromIndex(int column)
        {
            string columnString = ((char)('A' + column % 26)).ToString();
            while (column >= 26)
            {
                // Shifts by one per extra letter, since the letters have no zero digit. For 27: 27
                // % 26 gives B, then 27/26-1 = 0 puts A in front, giving AB.
                column = column / 26 - 1;
                columnString = (char)('A' + column % 26) + columnString;
            }
            return columnString;
        }

        public static int getIndexFromColumnName(string columnName)
        {
            if (String.IsNullOrWhiteSpace(columnName))
            {
                return -1;
            }

            // Lowercase or any other non A-Z character gives -1, as blank input does.
            if (!columnName.All(c => c >= 'A' && c <= 'Z'))
            {
                return -1;
            }

            int ret = 0;
            for (int i = 0; i < columnName.Length; ++i)
            {
                int charVal = columnName[i] - 'A' + 1;
                // For AB: A gives 1, then 1*26+2 = 28, and the decrement below yields 27.
                ret = ret * 26 + charVal;
            }

            --ret; // convert to 0 base
            return ret;
        }
    }
}
