/*
 * Text helpers for CSV import. They strip quote characters and carriage returns from cells, split
 * a header such as a name with a bracketed unit into its text and unit, and cut raw file text into
 * rows of cells. Trailing empty rows are dropped from that split. The helpers also check the
 * extensions of the chosen file paths.
 */
using DipsProject.ViewModels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace DipsProject.ImportCSV
{
    public static class ImportCSVHelper
    {
        public static string SanitizeInput(string input, char[] unwantedChars = null)
        {
            // The default set removes straight and curly quotes, backticks and '\r'. The result is
            // then trimmed, so "\"Dip\" \r" becomes "Dip".
            if(unwantedChars == null)
            {
                unwantedChars = new[] { '"', '\'', '`', '“', '”', '‘', '’', '\r' };
            }

            var sanitized = new StringBuilder();

            foreach (char c in input)
            {
                if (!Array.Exists(unwantedChars, ch => ch == c))
                {
                    sanitized.Append(c);
                }
            }

            return sanitized.ToString().Trim();
        }

        public static bool ParseStringWithUnit(string input, out string Text, out string Unit)
        {
            //check if null or empty
            if(input != null && string.IsNullOrEmpty(input) == false)
            {
                // The lazy text is followed by optional whitespace and a bracketed unit at the
                // very end, where either bracket may be (, [ or { and the two need not match.
                // "Depth (m)" gives Text "Depth" and Unit "m", because group 3 is the bracket's
                // inner text.
                string pattern = @"^(.*?)\s*([\[{(](.*?)[\])}])$";
                var match = Regex.Match(input, pattern);

                if (match.Success && match.Groups.Count > 3)
                {
                    Text = match.Groups[1].Value.Trim();
                    Unit = match.Groups[3].Value.Trim();
                    return true;
                }

                // With no trailing unit, Text is the whole input untrimmed and the method returns
                // false.
                Text = input;
            }
            else
            {
                Text = string.Empty;
            }
            Unit = string.Empty;
            return false;
        }

        public static void SplitStringIntoData(string input, string delimiter, out List<List<string>> readData) 
        {
            // Only '\n' splits lines. A '\r' left by Windows line endings is removed later by
            // SanitizeInput.
            string[] lines = input.Split('\n');
            readData = new List<List<string>>(lines.Length);
            int readDataLastLineWithContent = -1;
            foreach (string @lineContent in lines)
            {
                // StringSplitOptions.None keeps empty cells so column positions stay aligned
                // across rows.
                // The delimiter is shielded while sanitizing so trimming cannot drop empty edge cells.
                string sanitizedLine = string.IsNullOrEmpty(delimiter)
                    ? SanitizeInput(@lineContent)
                    : SanitizeInput(@lineContent.Replace(delimiter, "\0")).Replace("\0", delimiter);
                string[] columns = sanitizedLine.Split([delimiter], StringSplitOptions.None);
                bool hasContent = columns.Any(column => !string.IsNullOrEmpty(column));
                readData.Add(new List<string>(columns));
                if (hasContent)
                {
                    // This records the index of the last row holding any non-empty cell. Empty
                    // rows before it are kept, so row positions stay aligned.
                    readDataLastLineWithContent = readData.Count - 1;
                }
            }

            // When every row is empty, the result is an empty list rather than rows of blank
            // cells.
            if (readDataLastLineWithContent == -1)
            {
                readData.Clear();
                return;
            }

            // Purge trailing empty lines
            if (readDataLastLineWithContent < readData.Count - 1)
                readData.RemoveRange(readDataLastLineWithContent + 1, readData.Count - readDataLastLineWithContent - 1);
        }
        public static string GetExistingExtension(IEnumerable<string> files)
        {
            if(files.Any() == false)
            {
                return string.Empty;
            }
            // The extension comes from the first non-empty path and includes the leading dot. Null
            // or empty paths are skipped, and an empty string is returned when none remain.
            string? firstFile = files.FirstOrDefault(x => string.IsNullOrEmpty(x) == false);
            if(firstFile == null)
            {
                return string.Empty;
            }
            FileInfo file = new(firstFile);
            return file.Extension;
        }
        public static bool GetAllFilesHaveSameExtension(IEnumerable<string> files)
        {
            
            var extensions = files
                .Where(@file => !string.IsNullOrEmpty(@file))
                .Select(@file => Path.GetExtension(@file))
                .Distinct();
            // This returns true only when the non-empty paths share exactly one extension.
            // Distinct uses case-sensitive string comparison, so ".csv" and ".CSV" count as
            // different, and a list with no usable paths returns false.
            return extensions.Count() == 1;
        }
    }
}
