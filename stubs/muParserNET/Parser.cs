// Stand-in for muParserNET's Parser (the .NET wrapper of the muParser expression library):
// written from the callers in this product, not from the library's source. It really parses and
// evaluates the expressions it is given: numbers, variables (bound by DefineVar, assignable with
// "="), the constants _pi and _e, + - * / ^, unary minus, comparisons, && ||, "?:", several
// expressions separated by "," (the last one is the result) and the built-in functions listed
// in the product's MathExpression. An identifier that is neither a function, a constant nor a
// defined variable fails with 'Unexpected token "name" found at position N.' and that name as
// the error's Token.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace muParserNET
{
    public class Parser
    {
        private readonly Dictionary<string, ParserVariable> _vars = new Dictionary<string, ParserVariable>();

        private static readonly Dictionary<string, double> Constants = new Dictionary<string, double>
        {
            ["_pi"] = Math.PI,
            ["_e"] = Math.E,
        };

        // Arity -1 takes one or more arguments.
        private static readonly Dictionary<string, (int Arity, Func<double[], double> Fn)> Functions = new Dictionary<string, (int, Func<double[], double>)>
        {
            ["sin"] = (1, a => Math.Sin(a[0])),
            ["cos"] = (1, a => Math.Cos(a[0])),
            ["tan"] = (1, a => Math.Tan(a[0])),
            ["asin"] = (1, a => Math.Asin(a[0])),
            ["acos"] = (1, a => Math.Acos(a[0])),
            ["atan"] = (1, a => Math.Atan(a[0])),
            ["sinh"] = (1, a => Math.Sinh(a[0])),
            ["cosh"] = (1, a => Math.Cosh(a[0])),
            ["tanh"] = (1, a => Math.Tanh(a[0])),
            ["asinh"] = (1, a => Math.Asinh(a[0])),
            ["acosh"] = (1, a => Math.Acosh(a[0])),
            ["atanh"] = (1, a => Math.Atanh(a[0])),
            ["exp"] = (1, a => Math.Exp(a[0])),
            ["log"] = (1, a => Math.Log(a[0])),
            ["ln"] = (1, a => Math.Log(a[0])),
            ["log10"] = (1, a => Math.Log10(a[0])),
            ["log2"] = (1, a => Math.Log2(a[0])),
            ["abs"] = (1, a => Math.Abs(a[0])),
            ["sqrt"] = (1, a => Math.Sqrt(a[0])),
            ["sign"] = (1, a => a[0] < 0 ? -1 : (a[0] > 0 ? 1 : 0)),
            ["rint"] = (1, a => Math.Floor(a[0] + 0.5)),
            ["min"] = (-1, a => a.Min()),
            ["max"] = (-1, a => a.Max()),
            ["sum"] = (-1, a => a.Sum()),
            ["avg"] = (-1, a => a.Average()),
        };

        public string Expr { get; set; } = "";

        /// <summary>The defined variables by name; a value set here is seen by the next Eval.</summary>
        public IReadOnlyDictionary<string, ParserVariable> Vars => _vars;

        public void DefineVar(string name, double value)
        {
            if (string.IsNullOrEmpty(name) || !IsNameStart(name[0]) || !name.All(IsNameChar))
            {
                throw new ParserError($"Invalid name for variable \"{name}\".", name ?? "", 0);
            }
            if (_vars.TryGetValue(name, out var existing))
            {
                existing.Value = value;
            }
            else
            {
                _vars[name] = new ParserVariable(name, value);
            }
        }

        /// <summary>
        /// Parses the whole expression first, so an error anywhere is reported before anything is
        /// evaluated, then evaluates it.
        /// </summary>
        public double Eval()
        {
            var tokens = Tokenize(Expr ?? "");
            var reader = new TokenReader(tokens, (Expr ?? "").Length);
            var node = ParseList(reader);
            if (!reader.AtEnd)
            {
                throw Unexpected(reader.Peek);
            }
            return node.Eval();
        }

        #region tokens
        private enum Kind { Number, Name, Op, LParen, RParen, Comma, Question, Colon }

        private sealed class Token
        {
            public Kind Kind;
            public string Text;
            public double Number;
            public int Pos;
        }

        private sealed class TokenReader
        {
            private readonly List<Token> _tokens;
            private readonly int _length;
            private int _i;
            public TokenReader(List<Token> tokens, int length) { _tokens = tokens; _length = length; }
            public bool AtEnd => _i >= _tokens.Count;
            public Token Peek => AtEnd ? null : _tokens[_i];
            public Token PeekAt(int offset) => _i + offset < _tokens.Count ? _tokens[_i + offset] : null;
            public Token Next()
            {
                if (AtEnd)
                {
                    throw new ParserError($"Unexpected end of expression at position {_length}.", "", _length);
                }
                return _tokens[_i++];
            }
            public bool IsOp(string op) => !AtEnd && _tokens[_i].Kind == Kind.Op && _tokens[_i].Text == op;
            public bool Is(Kind kind) => !AtEnd && _tokens[_i].Kind == kind;
        }

        // Names take any letter, so every name the tokenizer finds can also be defined.
        private static bool IsNameStart(char c) => char.IsLetter(c) || c == '_';
        /// <summary>
        /// Non-ASCII letters pass here and in DefineVar, but muParser's default name characters are
        /// only the ASCII letters, digits and underscore, so such names fail there.
        /// </summary>
        private static bool IsNameChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>
        /// Compound assignments such as "+=" are not tokens here: "+" and "=" come apart and the
        /// parse fails, where muParser accepts "+=", "-=", "*=" and "/=".
        /// </summary>
        private static readonly string[] TwoCharOps = { "==", "!=", "<=", ">=", "&&", "||" };

        private static List<Token> Tokenize(string s)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                int start = i;
                if (char.IsAsciiDigit(c) || (c == '.' && i + 1 < s.Length && char.IsAsciiDigit(s[i + 1])))
                {
                    while (i < s.Length && (char.IsAsciiDigit(s[i]) || s[i] == '.')) i++;
                    if (i < s.Length && (s[i] == 'e' || s[i] == 'E'))
                    {
                        int j = i + 1;
                        if (j < s.Length && (s[j] == '+' || s[j] == '-')) j++;
                        if (j < s.Length && char.IsAsciiDigit(s[j]))
                        {
                            i = j;
                            while (i < s.Length && char.IsAsciiDigit(s[i])) i++;
                        }
                    }
                    string text = s.Substring(start, i - start);
                    if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value))
                    {
                        throw new ParserError($"Unexpected token \"{text}\" found at position {start}.", text, start);
                    }
                    tokens.Add(new Token { Kind = Kind.Number, Text = text, Number = value, Pos = start });
                    continue;
                }
                if (IsNameStart(c))
                {
                    while (i < s.Length && IsNameChar(s[i])) i++;
                    tokens.Add(new Token { Kind = Kind.Name, Text = s.Substring(start, i - start), Pos = start });
                    continue;
                }
                if (i + 1 < s.Length && TwoCharOps.Contains(s.Substring(i, 2)))
                {
                    tokens.Add(new Token { Kind = Kind.Op, Text = s.Substring(i, 2), Pos = start });
                    i += 2;
                    continue;
                }
                Kind? kind = c switch
                {
                    '+' or '-' or '*' or '/' or '^' or '<' or '>' or '=' => Kind.Op,
                    '(' => Kind.LParen,
                    ')' => Kind.RParen,
                    ',' => Kind.Comma,
                    '?' => Kind.Question,
                    ':' => Kind.Colon,
                    _ => null
                };
                if (kind == null)
                {
                    throw new ParserError($"Unexpected token \"{c}\" found at position {start}.", c.ToString(), start);
                }
                tokens.Add(new Token { Kind = kind.Value, Text = c.ToString(), Pos = start });
                i++;
            }
            return tokens;
        }

        private ParserError Unexpected(Token t)
        {
            string what = t.Kind switch
            {
                Kind.Number => "value",
                Kind.Name when _vars.ContainsKey(t.Text) => "variable",
                Kind.Name when Functions.ContainsKey(t.Text) => "function",
                Kind.Name when Constants.ContainsKey(t.Text) => "value",
                Kind.Op => "operator",
                Kind.LParen or Kind.RParen => "parenthesis",
                Kind.Comma => "argument separator",
                Kind.Question or Kind.Colon => "conditional",
                _ => "token"
            };
            return new ParserError($"Unexpected {what} \"{t.Text}\" found at position {t.Pos}.", t.Text, t.Pos);
        }
        #endregion

        #region syntax tree
        private abstract class Node
        {
            public abstract double Eval();
        }

        private sealed class Const : Node
        {
            public double Value;
            public override double Eval() => Value;
        }

        private sealed class Var : Node
        {
            public ParserVariable V;
            public override double Eval() => V.Value;
        }

        private sealed class Assign : Node
        {
            public ParserVariable V;
            public Node Rhs;
            public override double Eval() => V.Value = Rhs.Eval();
        }

        private sealed class Seq : Node
        {
            public List<Node> Items;
            public override double Eval()
            {
                double last = double.NaN;
                foreach (var item in Items) last = item.Eval();
                return last;
            }
        }

        private sealed class Cond : Node
        {
            public Node Test, IfTrue, IfFalse;
            public override double Eval() => Test.Eval() != 0 ? IfTrue.Eval() : IfFalse.Eval();
        }

        private sealed class Unary : Node
        {
            public Node Operand;
            public override double Eval() => -Operand.Eval();
        }

        private sealed class Binary : Node
        {
            public string Op;
            public Node L, R;
            public override double Eval()
            {
                switch (Op)
                {
                    // The right side is not evaluated when the left already decides the result, so
                    // an assignment there may not run; muParser evaluates both operands before
                    // combining them.
                    case "&&": return L.Eval() != 0 && R.Eval() != 0 ? 1 : 0;
                    case "||": return L.Eval() != 0 || R.Eval() != 0 ? 1 : 0;
                }
                double a = L.Eval(), b = R.Eval();
                return Op switch
                {
                    "+" => a + b,
                    "-" => a - b,
                    "*" => a * b,
                    "/" => a / b,
                    "^" => Math.Pow(a, b),
                    "==" => a == b ? 1 : 0,
                    "!=" => a != b ? 1 : 0,
                    "<" => a < b ? 1 : 0,
                    ">" => a > b ? 1 : 0,
                    "<=" => a <= b ? 1 : 0,
                    ">=" => a >= b ? 1 : 0,
                    _ => throw new InvalidOperationException(Op)
                };
            }
        }

        private sealed class Call : Node
        {
            public Func<double[], double> Fn;
            public List<Node> Args;
            public override double Eval() => Fn(Args.Select(a => a.Eval()).ToArray());
        }
        #endregion

        #region parser
        private Node ParseList(TokenReader r)
        {
            var items = new List<Node> { ParseAssign(r) };
            while (r.Is(Kind.Comma))
            {
                r.Next();
                items.Add(ParseAssign(r));
            }
            return items.Count == 1 ? items[0] : new Seq { Items = items };
        }

        private Node ParseAssign(TokenReader r)
        {
            var first = r.Peek;
            var second = r.PeekAt(1);
            if (first != null && first.Kind == Kind.Name && second != null && second.Kind == Kind.Op && second.Text == "=")
            {
                if (_vars.TryGetValue(first.Text, out var variable))
                {
                    r.Next();
                    r.Next();
                    return new Assign { V = variable, Rhs = ParseAssign(r) };
                }
                if (!Constants.ContainsKey(first.Text) && !Functions.ContainsKey(first.Text))
                {
                    throw UnknownName(first);
                }
                throw Unexpected(second);
            }
            return ParseConditional(r);
        }

        private Node ParseConditional(TokenReader r)
        {
            var test = ParseBinary(r, 0);
            if (r.Is(Kind.Question))
            {
                r.Next();
                var ifTrue = ParseAssign(r);
                var colon = r.Next();
                if (colon.Kind != Kind.Colon)
                {
                    throw new ParserError($"Misplaced colon at position {colon.Pos}.", colon.Text, colon.Pos);
                }
                var ifFalse = ParseAssign(r);
                return new Cond { Test = test, IfTrue = ifTrue, IfFalse = ifFalse };
            }
            return test;
        }

        private static readonly string[][] Levels =
        {
            new[] { "||" },
            new[] { "&&" },
            new[] { "==", "!=", "<", ">", "<=", ">=" },
            new[] { "+", "-" },
            new[] { "*", "/" },
        };

        private Node ParseBinary(TokenReader r, int level)
        {
            if (level == Levels.Length)
            {
                return ParseUnary(r);
            }
            var left = ParseBinary(r, level + 1);
            while (!r.AtEnd && r.Peek.Kind == Kind.Op && Levels[level].Contains(r.Peek.Text))
            {
                string op = r.Next().Text;
                left = new Binary { Op = op, L = left, R = ParseBinary(r, level + 1) };
            }
            return left;
        }

        // Unary minus binds looser than "^", so -2^2 is -4.
        private Node ParseUnary(TokenReader r)
        {
            if (r.IsOp("-"))
            {
                r.Next();
                return new Unary { Operand = ParseUnary(r) };
            }
            if (r.IsOp("+"))
            {
                r.Next();
                return ParseUnary(r);
            }
            return ParsePower(r);
        }

        private Node ParsePower(TokenReader r)
        {
            var b = ParsePrimary(r);
            if (r.IsOp("^"))
            {
                r.Next();
                return new Binary { Op = "^", L = b, R = ParseUnary(r) };
            }
            return b;
        }

        private Node ParsePrimary(TokenReader r)
        {
            var t = r.Next();
            switch (t.Kind)
            {
                case Kind.Number:
                    return new Const { Value = t.Number };
                case Kind.LParen:
                {
                    var inner = ParseAssign(r);
                    if (!r.Is(Kind.RParen))
                    {
                        if (r.AtEnd)
                        {
                            throw new ParserError($"Missing parenthesis at position {(Expr ?? "").Length}.", "", (Expr ?? "").Length);
                        }
                        throw Unexpected(r.Peek);
                    }
                    r.Next();
                    return inner;
                }
                case Kind.Name:
                    if (Functions.TryGetValue(t.Text, out var fn))
                    {
                        if (!r.Is(Kind.LParen))
                        {
                            throw new ParserError($"Unexpected function \"{t.Text}\" found at position {t.Pos}.", t.Text, t.Pos);
                        }
                        r.Next();
                        var args = new List<Node> { ParseAssign(r) };
                        while (r.Is(Kind.Comma))
                        {
                            r.Next();
                            args.Add(ParseAssign(r));
                        }
                        var close = r.Next();
                        if (close.Kind != Kind.RParen)
                        {
                            throw Unexpected(close);
                        }
                        if (fn.Arity >= 0 && args.Count != fn.Arity)
                        {
                            string msg = args.Count > fn.Arity ? "Too many parameters for function" : "Too few parameters for function";
                            throw new ParserError($"{msg} \"{t.Text}\" at expression position {t.Pos}.", t.Text, t.Pos);
                        }
                        return new Call { Fn = fn.Fn, Args = args };
                    }
                    if (Constants.TryGetValue(t.Text, out double c))
                    {
                        return new Const { Value = c };
                    }
                    if (_vars.TryGetValue(t.Text, out var v))
                    {
                        return new Var { V = v };
                    }
                    throw UnknownName(t);
                default:
                    throw Unexpected(t);
            }
        }

        private static ParserError UnknownName(Token t) =>
            new ParserError($"Unexpected token \"{t.Text}\" found at position {t.Pos}.", t.Text, t.Pos);
        #endregion
    }
}
