/*
 * Wraps a single muParser Parser so an expression can be set, its variables found, read or
 * changed, and the result evaluated. setExpression must run first: it removes whitespace before
 * '(' and rewrites standalone pi. It then evaluates repeatedly, defining each name the parser
 * rejects as a NaN variable, until evaluation succeeds or fails for another reason. The other
 * instance methods work on that same parser's expression and variable table, and eval and
 * getVarValue report failure as double.MaxValue rather than by exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using muParserNET;

namespace LORRAVIA
{
    public class MathExpression
    {
        // InArgValue == double.NaN to indicate AutoAddedVariable (user did not specify variable explicitly)
        // reserved constant; should not be set by client side calls:
        private const double AUTO_ADDED_VAR_VALUE = double.NaN;

        /// <summary>
        /// Any NaN counts as auto-added, including one a caller stored with setVarValue; a ==
        /// comparison with double.NaN is always false, hence IsNaN.
        /// </summary>
        public static bool getIsAutoAddedVarValue(double val) => val.IsNaN();

        /// <summary>
        /// Returns true with an empty errorString once evaluation raises no ParserError, even if
        /// the value is NaN because an auto-added variable is still unset. Variables defined by
        /// earlier calls stay on the shared parser, since nothing here clears them.
        /// </summary>
        public bool setExpression(string expression, out string errorString)
        {
            bool result = true;
            errorString = "";

            /* remove all white spaces after function calls, as the muParser version in use config does not allow this */
            var thisExpr = removeWhiteSpaceInFunctionCall(expression);

            // Only a standalone "pi" is rewritten; "pi" inside longer names such as "spin" is
            // left as it is.
            if (thisExpr.Contains("pi"))
            {
                thisExpr = Regex.Replace(thisExpr, @"(?<!\w)pi(?!\w)", "_pi");
            }
            // Mechanism to discover variables from the expression in a relatively generic way: Seems like muParser cannot tell us, 
            // so repeatedly continue parsing until we catch the exception, find the variable in the exception and add it to the MathParser expression as an unknown (NaN) variable we tell the user to be aware of
            muExpr.Expr = thisExpr;
            bool shouldTryParsingAgain = true;
            do
            {
                try
                {
                    muExpr.Eval();
                    shouldTryParsingAgain = false;
                }
                catch (ParserError err)
                {
                    // Only an "Unexpected token" error with a non-empty token qualifies for
                    // auto-definition; every other parse error ends the loop as a failure.
                    if ((err.Token != null) && (err.Token != "") && (string.Compare(err.Message, 0, "Unexpected token", 0, "Unexpected token".Length) == 0))
                    {
                        // The token must consist only of letters or digits, so a name with an
                        // underscore or another symbol falls through to the failure branch instead
                        // of being defined.
                        if (err.Token.All(char.IsLetterOrDigit))
                        {
                            shouldTryParsingAgain = true;
                            // Each pass defines at most one new variable, so the loop runs one
                            // more time than the number of names it discovers.
                            muExpr.DefineVar(err.Token, AUTO_ADDED_VAR_VALUE);
                            continue;
                        }
                    }
                    shouldTryParsingAgain = false;
                    result = false;
                    errorString = err.Message;
                }
            } while (shouldTryParsingAgain);

            return result;
        }
        public IReadOnlyList<string> getVarNames()
        {
            return muExpr.Vars.Keys.ToList();
        }
        /// <summary>
        /// Decides by text alone. It finds the first occurrence of varName in the stored expression
        /// and returns true only when the next non-whitespace character is '='. Example: in "myvar
        /// = 5, 2 * myvar" the match at 0 is followed by " =", giving true. A name that does not
        /// occur, or that sits at the very end, gives false.
        /// </summary>
        public bool getIsUserDefinedVar(string varName)
        {
            bool result = false;
            var idxVarName = muExpr.Expr.IndexOf(varName);
            if (0 <= idxVarName)
            {
                for (int eqsIdx = idxVarName + varName.Length; eqsIdx < muExpr.Expr.Length; eqsIdx++)
                {
                    if (muExpr.Expr[eqsIdx] == '=')
                    {
                        result = true;
                        break;
                    }
                    else if (!char.IsWhiteSpace(muExpr.Expr[eqsIdx]))
                    {
                        result = false;
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns double.MaxValue when no variable of that name exists; an auto-added variable
        /// that was never set yields NaN instead.
        /// </summary>
        public double getVarValue(string varName)
        {
            double result = double.MaxValue;
            if (muExpr.Vars.TryGetValue(varName, out var var))
            {
                result = var.Value;
            }
            return result;
        }
        /// <summary>
        /// Unknown names are ignored silently, so only variables already defined on the parser can
        /// receive values.
        /// </summary>
        public void setVarValue(string varName, double varValue)
        {
            if (muExpr.Vars.TryGetValue(varName, out var v))
            {
                v.Value = varValue;
            }
        }
        /// <summary>
        /// A ParserError becomes double.MaxValue, while exceptions of other types still propagate
        /// to the caller.
        /// </summary>
        public double eval()
        {
            double result = double.MaxValue;
            try
            {
                result = muExpr.Eval();
            }
            catch (ParserError)
            {
                result = double.MaxValue;
            }
            return result;
        }

        /// <summary>
        /// Scans right to left. After a '(' it drops the whitespace just before it, and stops
        /// dropping at the first non-whitespace character. Example: "sin (x) + max  (1, 2)" becomes
        /// "sin(x) + max(1, 2)", and "2 * (x)" becomes "2 *(x)".
        /// </summary>
        protected string removeWhiteSpaceInFunctionCall(string expression)
        {
            string result = "";
            bool markForRemoval = false;
            for (int i = expression.Length - 1; 0 <= i; i--)
            {
                bool shouldAddChar = true;
                if (expression[i] == '(')
                {
                    // This part should not apply for "pi", but adding ( to function calls thus nothing should change
                    markForRemoval = true;
                }
                else if (markForRemoval)
                {
                    if (char.IsWhiteSpace(expression, i))
                    {
                        shouldAddChar = false;
                    }
                    else
                    {
                        markForRemoval = false;
                        shouldAddChar = true;
                    }
                }
                if (shouldAddChar)
                {
                    // Prepending keeps the original left-to-right order, because characters are
                    // visited from the end.
                    result = expression[i].ToString() + result;
                }
            }
            return result;
        }


        /// <summary>
        /// The one parser shared by every instance method; it holds both the current expression and
        /// all defined variables between calls.
        /// </summary>
        private Parser muExpr = new Parser();
        /// <summary>
        /// Display list of names and descriptions that the parsing code here does not read; spaced
        /// names such as "sin (x)" still parse because setExpression removes whitespace before '('.
        /// </summary>
        public static readonly IEnumerable<PredefinedFunction> PrededinedFunctionsAndLabels = new PredefinedFunction[]
        {
            new PredefinedFunction("sin (x)", "Sine function"),
            new PredefinedFunction("cos (x)", "Cosine function"),
            new PredefinedFunction("tan (x)", "Tangent function"),
            new PredefinedFunction("asin (x)", "Arcus sine function"),
            new PredefinedFunction("acos (x)", "Arcus cosine function"),
            new PredefinedFunction("atan (x)", "Arcus tangent function"),
            new PredefinedFunction("sinh (x)", "Hyperbolic sine function"),
            new PredefinedFunction("cosh (x)", "Hyperbolic cosine function"),
            new PredefinedFunction("tanh (x)", "Hyperbolic tangent function"),
            new PredefinedFunction("asinh (x)", "Area hyperbolic sine function"),
            new PredefinedFunction("acosh (x)", "Area hyperbolic cosine function"),
            new PredefinedFunction("atanh (x)", "Area hyperbolic tangent function"),
            new PredefinedFunction("exp (x)", "e ^ x"),
            new PredefinedFunction("log (x)", "Natural Logarithm"),
            new PredefinedFunction("log10 (x)", "Logarithm Base 10"),
            new PredefinedFunction("log2 (x)", "Logarithm Base 2"),
            new PredefinedFunction("abs (x)", "Absolute Value"),
            new PredefinedFunction("sqrt (x)", "Square Root"),
            new PredefinedFunction("sign (x)", "-1 if x<0, 0 if x=0, 1 if x>0"),
            new PredefinedFunction("rint (x)", "Round x to nearest integer"),
            new PredefinedFunction("min (x, y, ...)", "Minimum of all parameters"),
            new PredefinedFunction("max (x, y, ...)", "Maximum of all parameters"),
            new PredefinedFunction("avg (x, y, ...)", "Averages all parameters"),
            new PredefinedFunction("sum (x, y, ...)", "Sums all parameters"),
            new PredefinedFunction("pi","3.1415926535897..."),
            new PredefinedFunction("+","Addition"),
            new PredefinedFunction("-","Subtraction"),
            new PredefinedFunction("/","Division"),
            new PredefinedFunction("*","Multiplication"),
            new PredefinedFunction("^","Exponentiation"),
            new PredefinedFunction("= ,","Custom Variable Assignment; Ex: \"myvar = 5, 2 * myvar\" => 10"),
            new PredefinedFunction("?:","If then else; Ex: (condition) ? (true case) : (false case)"),
            new PredefinedFunction("&&","Logical and"),
            new PredefinedFunction("||","Logical or"),
            new PredefinedFunction("<=","Less or equal"),
            new PredefinedFunction(">=","Greater or equal"),
            new PredefinedFunction("<","Less"),
            new PredefinedFunction(">","Greater"),
            new PredefinedFunction("==","Equal"),
            new PredefinedFunction("!=","Not Equal"),
        };

        /// <summary>
        /// Immutable pair of a display name and a description, both set only in the constructor.
        /// </summary>
        public class PredefinedFunction
        {
            public PredefinedFunction(string name, string description)
            {
                Name = name;
                Description = description;
            }
            public string Name { get; }
            public string Description { get; }
        }
    }
}
