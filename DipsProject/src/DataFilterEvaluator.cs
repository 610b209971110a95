/*
 * Compiles the filter string once into a tree of delegates and returns a test that walks that tree
 * for each row. A recursive-descent parser reads the text through one cursor that every parsing
 * method moves forward. Precedence rises from Or through And and Not to single predicates and
 * operands. Each node maps a row to an object: predicates give booleans, and operands give a cell
 * value or a literal. The static helpers at the end decide, at evaluation time, how values become
 * numbers or text, and how they compare, match and count as equal.
 */
using System.Dynamic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace DipsProject
{
    /// <summary>
    /// Evaluates a data filter's string, in the criteria form the filter dialog and the legacy filter
    /// converter write (e.g. <c>[Dip] &gt; 60 And ([Set] = '1' Or [Notes] Like '%open%')</c>), against
    /// a row of the processed data grid. Fields are the grid's field names, bracketed or plain; a
    /// field the row lacks reads as null. Operators: Or/||, And/&amp;&amp;, Not/!, =/==, &lt;&gt;/!=,
    /// &lt;, &lt;=, &gt;, &gt;=, Like (% and _), Is [Not] Null, [Not] In (...), [Not] Between (a, b).
    /// Numbers compare as numbers (a text cell holding a number too), text (and a date) compares ordinally; null
    /// equals only null, and an ordering (&lt;, Between) with a null value is false.
    /// </summary>
    public static class DataFilterEvaluator
    {
        /// <summary>
        /// The test a row passes for the filter; an empty filter passes every row. A filter string
        /// that does not parse throws a FormatException.
        /// </summary>
        public static Func<ExpandoObject, bool> IsInFilter(string? filterString)
        {
            if (string.IsNullOrWhiteSpace(filterString)) return _ => true;
            var parser = new Parser(filterString);
            var node = parser.ParseOr();
            if (!parser.AtEnd) throw parser.Error("unexpected text");
            // Only a boxed true passes. A null, or a bare field holding 1 or "yes", fails the row.
            return row => node(row) is true;
        }

        private sealed class Parser(string text)
        {
            /// <summary>
            /// Index of the next unread character. Nothing ever moves it back, so a failed Take has
            /// only skipped white space.
            /// </summary>
            private int pos;

            public bool AtEnd { get { SkipSpace(); return pos >= text.Length; } }

            public FormatException Error(string what) => new($"Filter \"{text}\": {what} at position {pos + 1}.");

            private void SkipSpace() { while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++; }

            /// <summary>Takes the symbol or (whole, case-insensitive) word when it comes next.</summary>
            private bool Take(string token)
            {
                SkipSpace();
                if (string.Compare(text, pos, token, 0, token.Length, StringComparison.OrdinalIgnoreCase) != 0) return false;
                int end = pos + token.Length;
                // A word must end at a word boundary. "Or" is not taken from a field named Order,
                // nor "Not" from Notes, so those plain names still parse as fields. Symbols need
                // no boundary.
                if (char.IsLetter(token[0]) && end < text.Length && (char.IsLetterOrDigit(text[end]) || text[end] == '_')) return false;
                pos = end;
                return true;
            }

            private void Expect(string token) { if (!Take(token)) throw Error($"'{token}' expected"); }

            public Func<ExpandoObject, object?> ParseOr()
            {
                var left = ParseAnd();
                while (Take("Or") || Take("||"))
                {
                    // Copying left into l is needed because a lambda that captured left itself
                    // would call its own replacement and recurse without end. The chain is
                    // left-associative: a Or b Or c becomes (a Or b) Or c, and || skips later
                    // operands once one is true.
                    var l = left; var r = ParseAnd();
                    left = row => l(row) is true || r(row) is true;
                }
                return left;
            }

            private Func<ExpandoObject, object?> ParseAnd()
            {
                var left = ParseNot();
                while (Take("And") || Take("&&"))
                {
                    var l = left; var r = ParseNot();
                    left = row => l(row) is true && r(row) is true;
                }
                return left;
            }

            private Func<ExpandoObject, object?> ParseNot()
            {
                if (Take("Not") || Take("!"))
                {
                    // Recursing lets Not stack (Not Not [Flag]). It binds tighter than And but
                    // looser than a comparison, so in Not [Dip] > 60 And ... only the comparison
                    // is negated.
                    var inner = ParseNot();
                    // Because the test is "is not true", a null or non-boolean result becomes
                    // true. With Dip empty, Not [Dip] > 60 passes the row.
                    return row => inner(row) is not true;
                }
                return ParsePredicate();
            }

            private Func<ExpandoObject, object?> ParsePredicate()
            {
                var left = ParseOperand();
                if (Take("Is"))
                {
                    bool not = Take("Not");
                    Expect("Null");
                    return row => (left(row) is null) != not;
                }
                // Here Not follows an operand, as in [Set] Not In ('1', '2'), and it must lead
                // into In or Between.
                bool negate = Take("Not");
                if (Take("In"))
                {
                    var items = ParseList();
                    // A null left value equals only a Null item in the list.
                    return row => items.Any(x => AreEqual(left(row), x(row))) != negate;
                }
                if (Take("Between"))
                {
                    var bounds = ParseList();
                    if (bounds.Count != 2) throw Error("Between takes two values");
                    return row =>
                    {
                        var v = left(row);
                        // A null value fails even under Not Between. A null bound makes its
                        // comparison false, so Between fails and Not Between passes.
                        if (v is null) return false;
                        return (Compare(v, bounds[0](row)) >= 0 && Compare(v, bounds[1](row)) <= 0) != negate;
                    };
                }
                if (negate) throw Error("In or Between expected after Not");
                if (Take("Like"))
                {
                    var pattern = ParseOperand();
                    return row => IsLike(left(row), pattern(row));
                }
                if (Take("==") || Take("="))
                {
                    var r = ParseOperand();
                    return row => AreEqual(left(row), r(row));
                }
                if (Take("<>") || Take("!="))
                {
                    var r = ParseOperand();
                    return row => !AreEqual(left(row), r(row));
                }
                // Two-character operators are tried before their one-character prefixes, or "<="
                // would be read as "<" followed by a stray "=". The "<>" and "==" tests above work
                // the same way.
                Func<int, bool>? test = Take("<=") ? c => c <= 0 : Take(">=") ? c => c >= 0 : Take("<") ? c => c < 0 : Take(">") ? c => c > 0 : null;
                // A bare operand (a bracketed group, or a field read as a flag) stands alone.
                if (test is null) return left;
                var right = ParseOperand();
                // A null on either side makes Compare return null, the pattern fails, and the row
                // is excluded. For example, [Dip] < 30 with an empty Dip fails.
                return row => Compare(left(row), right(row)) is int c && test(c);
            }

            private List<Func<ExpandoObject, object?>> ParseList()
            {
                Expect("(");
                // The list needs at least one value; "()" throws "value expected".
                var items = new List<Func<ExpandoObject, object?>> { ParseOperand() };
                while (Take(",")) items.Add(ParseOperand());
                Expect(")");
                return items;
            }

            private Func<ExpandoObject, object?> ParseOperand()
            {
                SkipSpace();
                if (pos >= text.Length) throw Error("value expected");
                char c = text[pos];
                if (c == '(')
                {
                    pos++;
                    var inner = ParseOr();
                    Expect(")");
                    return inner;
                }
                if (c == '[')
                {
                    // The field name runs to the first ']' with no escape, so it may hold spaces
                    // but never ']'.
                    int close = text.IndexOf(']', pos);
                    if (close < 0) throw Error("']' expected");
                    string field = text[(pos + 1)..close];
                    pos = close + 1;
                    return row => Field(row, field);
                }
                if (c == '\'')
                {
                    var sb = new StringBuilder();
                    pos++;
                    while (true)
                    {
                        if (pos >= text.Length) throw Error("closing quote expected");
                        if (text[pos] == '\'')
                        {
                            // A doubled quote inside a text literal stands for one quote: 'it''s'
                            // gives it's.
                            if (pos + 1 < text.Length && text[pos + 1] == '\'') { sb.Append('\''); pos += 2; continue; }
                            pos++;
                            break;
                        }
                        sb.Append(text[pos++]);
                    }
                    string s = sb.ToString();
                    return _ => s;
                }
                if (char.IsDigit(c) || c == '.' || c == '-')
                {
                    // Spaces between the minus sign and the digits are removed before parsing. So
                    // "- 5", "5.", ".5" and "1e3" all parse, but a lone "-" or "." fails the
                    // match.
                    var m = Regex.Match(text[pos..], @"^-?\s*(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?");
                    if (!m.Success) throw Error("number expected");
                    pos += m.Length;
                    // Invariant culture keeps "." as the decimal separator whatever the machine's
                    // locale.
                    object number = double.Parse(m.Value.Replace(" ", ""), NumberStyles.Float, CultureInfo.InvariantCulture);
                    return _ => number;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    int start = pos;
                    while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_')) pos++;
                    string word = text[start..pos];
                    // These words are literals in any letter case, so a field named True, False or
                    // Null can be read only in brackets.
                    if (word.Equals("True", StringComparison.OrdinalIgnoreCase)) return _ => true;
                    if (word.Equals("False", StringComparison.OrdinalIgnoreCase)) return _ => false;
                    if (word.Equals("Null", StringComparison.OrdinalIgnoreCase)) return _ => null;
                    return row => Field(row, word);
                }
                throw Error("value expected");
            }
        }

        /// <summary>
        /// A field missing from the row and a field holding null both read as null, so Is Null
        /// matches either.
        /// </summary>
        private static object? Field(ExpandoObject row, string field)
            => ((IDictionary<string, object?>)row).TryGetValue(field, out var value) ? value : null;

        private static bool TryNumber(object? value, out double number)
        {
            switch (value)
            {
                case string s:
                    return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
                case bool or char or DateTime or null:
                    number = 0;
                    return false;
                case IConvertible c:
                    number = c.ToDouble(CultureInfo.InvariantCulture);
                    return true;
                default:
                    number = 0;
                    return false;
            }
        }

        private static string? AsText(object? value) => Convert.ToString(value, CultureInfo.InvariantCulture);

        /// <summary>Null when either side is null; two texts compare as text, else numbers as numbers.</summary>
        private static int? Compare(object? a, object? b)
        {
            if (a is null || b is null) return null;
            // Two strings always compare as text, so '10' is less than '9'. A text cell "10"
            // against the number 9 parses, and 10 > 9. A number against non-numeric text falls
            // through to text comparison.
            if (!(a is string && b is string) && TryNumber(a, out var x) && TryNumber(b, out var y)) return x.CompareTo(y);
            // Math.Sign reduces the ordinal difference, which can be any integer, to −1, 0 or 1.
            return Math.Sign(string.CompareOrdinal(AsText(a), AsText(b)));
        }

        /// <summary>
        /// Null equals only null. The number 1 and the text "1.0" are equal because both read as 1.
        /// </summary>
        private static bool AreEqual(object? a, object? b) => (a is null && b is null) || Compare(a, b) == 0;

        private static bool IsLike(object? value, object? pattern)
        {
            if (value is null || pattern is null) return false;
            // Regex.Escape leaves % and _ untouched, so they can be swapped for wildcards
            // afterwards: '%open%' becomes ^.*open.*$. Matching is case-sensitive, and Singleline
            // lets % span line breaks.
            var regex = "^" + Regex.Escape(AsText(pattern)!).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(AsText(value)!, regex, RegexOptions.Singleline);
        }
    }
}
