/*
 * Rewrites a legacy Dips filter expression into DevExpress criteria syntax through a fixed series
 * of text passes. Bracket tokens are restored, whitespace is collapsed, Includes becomes Like with
 * % wildcards, and the &&, ||, == and != operators are replaced. Field names are then wrapped in
 * square brackets and matched to the grid's real column headers. Finally each comparison value is
 * mapped to a grid value and quoted where needed, with Set IDs swapped for names from
 * setID2SetNames. Blank input or any exception yields an empty string.
 */
using DipsLegacyFileReader;
using DipsLegacyFileReader.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace DipsProject
{
    public static class LegacyDipsFilterConverter
    {
        /// <summary>
        /// Example: Set == 2 &amp;&amp; Dip &gt; 30 becomes Set = 2 And Dip &gt; 30, then [Set] = 2
        /// And [Dip] &gt; 30, because only words directly before an operator are bracketed. The
        /// value pass turns [Set] = 2 into a quoted set name looked up under key 2. It leaves [Dip]
        /// &gt; 30 unquoted if 30 parses as a number.
        /// </summary>
        public static string ConvertToDevExpress(string legacyDipsFilterString, GridDataInfo gridData, Dictionary<string, string> setID2SetNames)
        {
            if (string.IsNullOrWhiteSpace(legacyDipsFilterString))
                return string.Empty;

            try
            {
                string filter = legacyDipsFilterString;

                // parentheses
                filter = filter.Replace(";openbracket;;", " (");
                filter = filter.Replace(";closebracket;;", ")");

                // normalize whitespace
                filter = Regex.Replace(filter, @"\s+", " ").Trim();

                // handle "Includes" before the Field, e.g. "Notes Includes NonPlanar" -> "Notes Like '%NonPlanar%'"
                filter = Regex.Replace(filter,
                    @"\b([A-Za-z_][\w,]*)\s+Includes\s+(""[^""]+""|'[^']+'|[A-Za-z0-9_]+)",
                    m =>
                    {
                        string field = m.Groups[1].Value;
                        // Surrounding quote characters are trimmed before the value is wrapped in
                        // % wildcards, so a quoted phrase containing spaces is kept whole.
                        string val = m.Groups[2].Value.Trim().Trim('"', '\'');
                        return $"[{field}] Like '%{val}%'";
                    },
                    RegexOptions.IgnoreCase);

                // Legacy Dips uses &&, || and ==
                filter = Regex.Replace(filter, @"&&", " And ", RegexOptions.IgnoreCase);
                // Operators are padded with spaces because the later patterns look for whitespace
                // around words and operators; the extra spaces are collapsed at the end.
                filter = Regex.Replace(filter, @"\|\|", " Or ", RegexOptions.IgnoreCase);
                filter = Regex.Replace(filter, @"==", " = ", RegexOptions.IgnoreCase);
                filter = Regex.Replace(filter, @"!=", " <> ", RegexOptions.IgnoreCase);


                // add brackets around every standalone word/number that's NOT being treated as a quoted string
                // This will produce bracketed words and numbers. The value conversion step below will then strip brackets around numbers.
                filter = Regex.Replace(filter, @"(?:^|(?<=\s))([A-Za-z0-9_,\u00C0-\u017F]+)(?=\s*(?:=|<>|>=|<=|>|<|Like))", m => "[" + m.Groups[1].Value + "]", RegexOptions.IgnoreCase);

                // Legacy grid data adjustment
                if (gridData.ColumnHeaders != null && gridData.ColumnHeaders.Any())
                {
                    // Runs only when the grid has headers; otherwise bracketed names stay as
                    // written.
                    filter = MapLegacyFieldNames(filter, gridData.ColumnHeaders);
                }

                // value conversion for set/traverse and text values, e.g. "[Traverse] = 1" -> "[Traverse] = '1'"
                filter = Regex.Replace(
                    filter,
                    @"\[(?<lhs>[A-Za-z0-9_,\s\u00C0-\u017F]+)\]\s*(?<op>=|<>|>=|<=|>|<|Like)\s*(?<rhs>(?:""[^""]*""|'[^']*'|(?:(?!\s+(?:Or|And)\b|\s\)\s*(?:Or|And)\b).)+?))(?=\s+Or\b|\s+And\b|\s\)|$)",
                    m =>
                    {
                        string columnName = m.Groups["lhs"].Value;
                        string op = m.Groups["op"].Value;
                        string val = m.Groups["rhs"].Value.Trim('\'', '"');

                        // This numeric check decides whether the value is matched against grid
                        // contents and whether it is quoted. Set and Traverse values are quoted
                        // even when numeric.
                        bool isNumeric = LegacyParseHelper.TryParseDouble(val, out double _);
                        bool isSet = columnName.Equals("Set", StringComparison.OrdinalIgnoreCase);
                        bool isTraverse = columnName.Equals("Traverse", StringComparison.OrdinalIgnoreCase);

                        if (!isNumeric)
                        {
                            // Only non-numeric values are matched against the column's existing
                            // cells, which brings their case and spacing in line with the grid.
                            val = MapLegacyValue(columnName, val, gridData);
                        }

                        if (isSet || isTraverse || !isNumeric)
                        {
                            // text field - quote and strip brackets
                            var cleanVal = val.Replace("'", "''");
                            // The operator check is case-sensitive, so only the exact spelling
                            // Like skips the set-name lookup. Any % wildcards from the Includes
                            // pass stay inside the quotes.
                            if (op == "Like")
                            {
                                return $"[{columnName}] {op} '{cleanVal}'";
                            }
                            else if (isSet)
                            {
                                // Set values are treated as IDs and replaced by their names. An ID
                                // missing from setID2SetNames throws, and the catch below then
                                // returns an empty string for the whole filter.
                                return $"[{columnName}] {op} '{setID2SetNames[cleanVal]}'";
                            }
                            else
                            {
                                return $"[{columnName}] {op} '{cleanVal}'";
                            }
                        }

                        // Numeric values on columns other than Set and Traverse are emitted
                        // unquoted, for example [Dip] > 30.
                        return $"[{columnName}] {op} {val}";
                    },
                    RegexOptions.IgnoreCase
                );

                // now normalize repeated spaces
                filter = Regex.Replace(filter, @"\s+", " ").Trim();

                return filter;
            }
            catch (Exception)
            {
                // Any exception during conversion gives the same empty result as blank input.
                return string.Empty; // fail
            }
        }

        /// <summary>
        /// For each bracketed name, tries a case-insensitive exact header match first, then a match
        /// against headers with their spaces removed. So [DipDirection] becomes [Dip Direction]
        /// when the grid has that header; names matching neither are left alone.
        /// </summary>
        private static string MapLegacyFieldNames(string filter, List<string> actualColumnNames)
        {
            // The matches are taken from the filter as it was on entry, so replacements inside the
            // loop don't change which names are visited. This pattern has no accented-letter
            // range, so names with accented letters are never remapped.
            foreach (Match match in Regex.Matches(filter, @"\[([A-Za-z0-9_,\s]+)\]"))
            {
                string legacyFieldName = match.Groups[1].Value;

                // Direct match (case-insensitive)
                string? directMatch = actualColumnNames.FirstOrDefault(col => col.Equals(legacyFieldName, StringComparison.OrdinalIgnoreCase));
                if (directMatch != null)
                {
                    // A difference in case alone still rewrites the name to the header's exact
                    // spelling.
                    if (directMatch != legacyFieldName)
                    {
                        filter = filter.Replace("[" + legacyFieldName + "]", "[" + directMatch + "]");
                    }
                    continue;
                }

                // Ignore Whitespace
                string? ignoreWhitespaceMatch = actualColumnNames.FirstOrDefault(col => col.Replace(" ", "").Equals(legacyFieldName, StringComparison.OrdinalIgnoreCase));
                if (ignoreWhitespaceMatch != null)
                {
                    filter = filter.Replace("[" + legacyFieldName + "]", "[" + ignoreWhitespaceMatch + "]");
                }
            }

            return filter;
        }

        /// <summary>
        /// Returns the grid's own spelling of legacyValue for the named column. The column is found
        /// by case-insensitive header, its distinct non-blank cells are collected, then an exact
        /// case-insensitive match is tried, then a match against cells with spaces removed. With no
        /// such column or no match, legacyValue comes back unchanged.
        /// </summary>
        private static string MapLegacyValue(string columnName, string legacyValue, GridDataInfo gridData)
        {
            // Find the column index
            int colIndex = -1;
            for (int i = 0; i < gridData.ColumnHeaders.Count; i++)
            {
                if (gridData.ColumnHeaders[i].Equals(columnName, StringComparison.OrdinalIgnoreCase))
                {
                    colIndex = i;
                    break;
                }
            }

            if (colIndex == -1)
            {
                return legacyValue; // no search basis
            }

            // Get unique possible values
            var uniqueValues = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var row in gridData.Data)
            {
                // Rows shorter than the column index are skipped instead of throwing.
                if (colIndex < row.Count && !string.IsNullOrWhiteSpace(row[colIndex]))
                {
                    // Values differing only in case are stored once, keeping the first spelling
                    // found.
                    uniqueValues.Add(row[colIndex]);
                }
            }

            // 1. Direct match
            string? directMatch = uniqueValues.FirstOrDefault(val => val.Equals(legacyValue, StringComparison.OrdinalIgnoreCase));
            if (directMatch != null)
            {
                return directMatch;
            }

            // 2. Ignore Whitespace
            string? ignoreWhitespaceMatch = uniqueValues.FirstOrDefault(val => val.Replace(" ", "").Equals(legacyValue, StringComparison.OrdinalIgnoreCase));
            // If several cells match once spaces are removed, which one is returned depends on the
            // set's enumeration order.
            if (ignoreWhitespaceMatch != null)
            {
                return ignoreWhitespaceMatch;
            }

            return legacyValue;
        }
    }
}
