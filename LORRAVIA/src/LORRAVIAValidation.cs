/*
 * Checks numeric input against range strings such as "[0, 10)" for int and double values, and
 * checks the values of a whole property tree. LORRAVIAValidation<T> parses the range once in its
 * constructor through the abstract ParseRangeString. Each subclass implements it by calling the
 * protected CommonParseRangeString and converting the bound strings that come back. A bound that
 * names a public property of the backing object is read again on every check, so it follows that
 * property's current value, while numeric bounds are fixed at construction.
 * LORRAVIAPropertyValidator drives a shared tree cursor, reads each property's
 * DisplayPropertyAttribute range, and stops at the first value out of range.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace LORRAVIA
{   
    /// <summary>
    /// Parses a range like "[0, 10)" into bounds with inclusive flags. A bound may name a property
    /// on the backing class, whose value is read at check time.
    /// </summary>
    public abstract class LORRAVIAValidation<T> where T : IComparable<T>
    {
        /// <summary>
        /// Fixed bounds hold the parsed number, or the type's default when the bound is missing,
        /// infinite or a property name.
        /// </summary>
        protected T _minValue;
        protected bool _minValueInclusive;

        protected T _maxValue;
        protected bool _maxValueInclusive;

        /// <summary>
        /// Non-null only when the range string named a property of _backingClass. ParseInput then
        /// reads the bound from it and uses the fixed bound only if the read value can't be cast.
        /// </summary>
        protected PropertyInfo _minValueProperty;
        protected PropertyInfo _maxValueProperty;

        /// <summary>
        /// Label shown in error messages for a property bound: its DisplayPropertyAttribute text,
        /// else its DisplayName, else the property name.
        /// </summary>
        protected string _minValuePropertyString;
        protected string _maxValuePropertyString;

        /// <summary>
        /// May be null, in which case no bound is treated as a property name.
        /// </summary>
        protected Object _backingClass;

        protected LORRAVIAValidation(string rangeString, T defaultMinValue, T defaultMaxValue, Object backingClass)
        {
            // The defaults apply when a bound is missing or unparsable. Both bounds start out
            // exclusive.
            _minValue = defaultMinValue;
            _minValueInclusive = false;

            _maxValue = defaultMaxValue;
            _maxValueInclusive = false;
            _minValueProperty = null;
            _maxValueProperty = null;

            _backingClass = backingClass;    
            _minValuePropertyString = null;
            _maxValuePropertyString = null;

            // ParseRangeString is virtual and runs here, before any subclass constructor body, so
            // overrides may rely only on the fields set above.
            ParseRangeString(rangeString);            

        }

        /// <summary>
        /// Matches exactly and case-sensitively. The parser trims bounds only when the range has
        /// both an opening and a closing mark.
        /// </summary>
        protected bool IsStringInf(string valueString)
        {
            return valueString == "inf" || valueString == "~";
        }
        protected bool IsStringNegativeInf(string valueString)
        {
            return valueString == "-inf" || valueString == "-~";
        }

        /// <summary>
        /// Called once, from the constructor. It sets _minValue, _maxValue and the inclusive flags.
        /// </summary>
        protected abstract void ParseRangeString(string rangeString);
        /// <summary>
        /// Returns true only when the text parses as T and lies within both bounds. errorMsg is
        /// empty on success and otherwise holds the first failing message.
        /// </summary>
        public abstract bool ParseInput(string newText, out string errorMsg);

        /// <summary>
        /// When valueString names a public property of the backing class, records that property and
        /// its display label, then nulls valueString so numeric parsing skips it.
        /// </summary>
        protected void TryParseBackingProperty(ref string valueString, ref PropertyInfo backingProperty, ref string backingPropertyString)
        {
            if (_backingClass != null)
            {
                // Case-sensitive exact name match over the public properties. The first match wins
                // and ends the search.
                foreach (PropertyInfo pi in _backingClass.GetType().GetProperties())
                {
                    if (pi.Name == valueString)
                    {
                        backingProperty = pi;
                        valueString = null;
                        break;
                    }
                }
                if (backingProperty != null)
                {
                    DisplayPropertyAttribute attr = backingProperty.GetCustomAttribute<DisplayPropertyAttribute>();
                    if (attr != null)
                        backingPropertyString = attr.displayString;
                    else
                    {
                        DisplayNameAttribute name = backingProperty.GetCustomAttribute<DisplayNameAttribute>();
                        if (name != null)
                            backingPropertyString = name.DisplayName;
                        else
                            backingPropertyString = backingProperty.Name;
                    }
                }
            }
        }

        /// <summary>
        /// The bound is passed in rather than read from _minValue, so callers can supply a value
        /// resolved from a property. When a property bound exists, the message shows its label with
        /// the number, e.g. "Input must be greater than Width (5)".
        /// </summary>
        public bool CommonMinValueValidate(T value, T minValue, out string errorMsg)
        {
            string errorString;
            if (_minValueProperty != null)
                errorString = String.Format("{0} ({1})", _minValuePropertyString, minValue);
            else
                errorString = String.Format("{0}", minValue);

            // An inclusive bound rejects only values below it, and an exclusive bound also rejects
            // equality. With min 0 exclusive, input 0 gives CompareTo 0, which fails.
            if (_minValueInclusive)
            {
                if (value.CompareTo(minValue) < 0)
                {
                    errorMsg = "Input must be greater than or equal to " + errorString;
                    return false;
                }
            }
            else
            {
                if (value.CompareTo(minValue) <= 0)
                {
                    errorMsg = "Input must be greater than " + errorString;
                    return false;
                }
            }
            // Success leaves errorMsg empty, never null.
            errorMsg = "";
            return true;
        }
        
        /// <summary>
        /// Mirror of CommonMinValueValidate for the upper bound, using the max property's label.
        /// </summary>
        public bool CommonMaxValueValidate(T value, T maxValue, out string errorMsg)
        {
            string errorString;
            if (_maxValueProperty != null)
                errorString = String.Format("{0} ({1})", _maxValuePropertyString, maxValue);
            else
                errorString = String.Format("{0}", maxValue);

            if (_maxValueInclusive)
            {
                if (value.CompareTo(maxValue) > 0)
                {
                    errorMsg = "Input must be less than or equal to " + errorString;
                    return false;
                }
            }
            else
            {
                // For "[0, 10)", 10 compares equal and is rejected with "Input must be less than
                // 10", while 9.99 passes.
                if (value.CompareTo(maxValue) >= 0)
                {
                    errorMsg = "Input must be less than " + errorString;
                    return false;
                }
            }
            errorMsg = "";
            return true;
        }

        /// <summary>
        /// Uses the last occurrence of each delimiter. Whichever opening mark is present decides
        /// min inclusivity: "(" wins over "[" when both exist, and ")" wins over "]". For "[0, 10)"
        /// this gives min "0" inclusive and max "10" exclusive. Without a comma or brackets, the
        /// strings stay empty.
        /// </summary>
        public static void CommonParseRangeString(string rangeString, out bool minValueInclusive, out bool maxValueInclusive, out string minValueString, out string maxValueString)
        {
            minValueString = "";
            maxValueString = "";

            minValueInclusive = false;
            maxValueInclusive = false;

            // LastIndexOf is used so that any prefix text before the range is ignored.
            int openBracket = rangeString.LastIndexOf('[');
            int openParen = rangeString.LastIndexOf('(');
            int closingParen = rangeString.LastIndexOf(')');
            int closingBracket = rangeString.LastIndexOf(']');
            int comma = rangeString.LastIndexOf(',');

            // Without a comma, both strings stay empty and both flags stay false, so the validator
            // keeps its default bounds.
            if (comma < 0)
                return;

            // The min string spans from just after the opening mark up to the comma. For "(-inf,
            // Limit]" this takes "-inf" as an exclusive min, and the max branch below takes "
            // Limit", trimmed to "Limit", as an inclusive max.
            if (openParen >= 0)
            {
                openParen += 1;
                minValueString = rangeString.Substring(openParen, comma - openParen);
                minValueInclusive = false;
            }
            else if (openBracket >= 0)
            {
                openBracket += 1;
                minValueString = rangeString.Substring(openBracket, comma - openBracket);
                minValueInclusive = true;
            }
            else
                return;

            // Moves past the comma so the max string starts after it. With no opening mark the
            // method has already returned, leaving both strings empty.
            comma += 1;
            if (closingParen >= 0)
            {
                maxValueString = rangeString.Substring(comma, closingParen - comma);
                maxValueInclusive = false;
            }
            else if (closingBracket >= 0)
            {
                maxValueString = rangeString.Substring(comma, closingBracket - comma);
                maxValueInclusive = true;
            }
            else
                return;

            // Trimming is reached only when both an opening and a closing mark exist. The early
            // returns above leave the min string exactly as it was cut.
            maxValueString = maxValueString.Trim();
            minValueString = minValueString.Trim();
        }
        /// <summary>
        /// Instance overload that stores the inclusive flags straight into this validator's fields
        /// through the out parameters, then marks property-named bounds.
        /// </summary>
        protected void CommonParseRangeString(string rangeString, out string minValueString, out string maxValueString)
        {
            
            minValueString = "";
            maxValueString = "";

            _minValueInclusive = false;
            _maxValueInclusive = false;
            
            CommonParseRangeString(rangeString, out _minValueInclusive, out _maxValueInclusive, out minValueString, out maxValueString);

            double outD;
            // Anything that is neither -inf nor a number is treated as a property name.
            if (!IsStringNegativeInf(minValueString) && !double.TryParse(minValueString, out outD))
                TryParseBackingProperty(ref minValueString, ref _minValueProperty, ref _minValuePropertyString);

            // Only "inf" or "~" is exempt for the max. Any other non-numeric text, including
            // "-inf", goes to the property lookup.
            if (!IsStringInf(maxValueString) && !double.TryParse(maxValueString, out outD))
                TryParseBackingProperty(ref maxValueString, ref _maxValueProperty, ref _maxValuePropertyString);
        }

        /// <summary>
        /// Returns the fixed bound, never the live value of a property bound. CheckIsValid resolves
        /// property bounds separately through BoundValue.
        /// </summary>
        public T getMinValue()
        {
            return _minValue;
        }
        public T getMaxValue()
        {
            return _maxValue;
        }
    }

    #region int and Classes
    /// <summary>
    /// Defaults are int.MinValue and int.MaxValue, so a missing bound imposes no limit beyond the
    /// int range.
    /// </summary>
    public class LORRAVIAIntValidation : LORRAVIAValidation<int>
    {
        public LORRAVIAIntValidation(string rangeString, Object backingClass) :
            base(rangeString, int.MinValue, int.MaxValue, backingClass)
        {

        }
        /// <summary>
        /// Text that int.TryParse rejects, such as "2.5" or a number beyond the int range, fails
        /// before any bound check.
        /// </summary>
        public override bool ParseInput(string newText, out string errorMsg)
        {
            bool accepted = false;
            errorMsg = "";
            if (int.TryParse(newText, out int newValue))
            {
                int min = _minValue;
                // Convert.ToInt32 rounds a floating-point property value to the nearest integer,
                // halves to even, so a bound of 2.5 becomes 2. Only InvalidCastException is
                // absorbed.
                if (_minValueProperty != null)
                {
                    // If the property value cannot be converted, the fixed bound from the range
                    // string is kept.
                    try { min = Convert.ToInt32(_minValueProperty.GetValue(_backingClass)); } catch (InvalidCastException) { }
                }
                // The max is checked only after the min passes, so errorMsg reports just the first
                // failure.
                accepted = CommonMinValueValidate(newValue, min, out errorMsg);
                if (accepted)
                {
                    int max = _maxValue;
                    if (_maxValueProperty != null)
                    {
                        try { max = Convert.ToInt32(_maxValueProperty.GetValue(_backingClass)); } catch (InvalidCastException) { }
                    }
                    accepted = accepted && CommonMaxValueValidate(newValue, max, out errorMsg);
                }
            }
            else
            {
                accepted = false;
                errorMsg = "Input must be a valid integer";
            }
            return accepted;
        }

        protected override void ParseRangeString(string rangeString)
        {

            CommonParseRangeString(rangeString, out string minValueString, out string maxValueString);


            // A missing bound (empty) or one naming a property (null) keeps the default.
            if (!String.IsNullOrEmpty(minValueString) && !IsStringNegativeInf(minValueString))
            {
                this._minValue = Convert.ToInt32(minValueString);
            }
            if (!String.IsNullOrEmpty(maxValueString) && !IsStringInf(maxValueString))
            {
                this._maxValue = Convert.ToInt32(maxValueString);
            }

            // An empty or inverted range falls back to accepting the full int span.
            if(_minValue >= _maxValue)
            {
                // The comparison above uses only fixed bounds, so a property bound never triggers
                // this reset, and the inclusive flags stay as parsed. For "[10, 0]", both bounds
                // are reset here.
                _minValue = int.MinValue;
                _maxValue = int.MaxValue;
            }
        }
    }
    #endregion

    #region double and Classes
    public class LORRAVIADoubleValidation : LORRAVIAValidation<double>
    {
        /// <summary>
        /// The double defaults are double.MinValue and double.MaxValue, which are finite, so "-inf"
        /// and "inf" bounds mean these values rather than infinities.
        /// </summary>
        public LORRAVIADoubleValidation(string rangeString, Object backingClass):
            base(rangeString, double.MinValue, double.MaxValue, backingClass)
        {            
        }
        public override bool ParseInput(string newText, out string errorMsg)
        {
            bool accepted = false;
            errorMsg = "";
            // Prefixes a leading dot with 0, so ".5" is parsed as "0.5".
            if (newText.StartsWith("."))
                newText = "0" + newText;

            // If the text parses to NaN, CompareTo ranks NaN below every number, so the min check
            // rejects it whatever the bound is.
            if (double.TryParse(newText, out double newValue))
            {
                double min = _minValue;
                if (_minValueProperty != null)
                {
                    try { min = Convert.ToDouble(_minValueProperty.GetValue(_backingClass)); } catch (InvalidCastException) { }
                }
                accepted = CommonMinValueValidate(newValue, min, out errorMsg);
                if (accepted)
                {
                    double max = _maxValue;
                    if (_maxValueProperty != null)
                    {
                        try { max = Convert.ToDouble(_maxValueProperty.GetValue(_backingClass)); } catch(InvalidCastException) { }
                    }
                    accepted = accepted && CommonMaxValueValidate(newValue, max, out errorMsg);
                }
            }
            else
            {
                accepted = false;
                errorMsg = "Input must be a valid numerical value";
            }
            return accepted;
        }

        protected override void ParseRangeString(string rangeString)
        {
            
            CommonParseRangeString(rangeString, out string minValueString, out string maxValueString);


            if(!String.IsNullOrEmpty(minValueString) && !IsStringNegativeInf(minValueString))
            {
                this._minValue = Convert.ToDouble(minValueString);
            }
            if(!String.IsNullOrEmpty(maxValueString) && !IsStringInf(maxValueString))
            {
                this._maxValue = Convert.ToDouble(maxValueString);
            }
            // An inverted or degenerate range, e.g. "[5,5]", is widened to the whole double span.
            if(_minValue >= _maxValue)
            {
                _minValue = double.MinValue;
                _maxValue = double.MaxValue;
            }
        }
    }
    #endregion

    public static class LORRAVIAPropertyValidator
    {
        /// <summary>
        /// Recursive walk sharing the tree cursor. Stops at the first invalid property and returns
        /// its message.
        /// </summary>
        public static bool CheckIsTreeValid(IRFCProperty lorraviaProperty, LORRAVIAPropertyTree propertyTree, out string errorMsg)
        {

            errorMsg = String.Empty;

            // Type of the current backing object. Leaf and branch names are looked up as its
            // properties.
            Type type = lorraviaProperty.GetType();

            // The first step enters the current node's children, and later steps move across
            // siblings. Nested calls move the shared cursor, so this loop resumes wherever they
            // left it.
            for (LORRAVIATreeNode node = propertyTree.GetNextNodeInSubTree(); node != null; node = propertyTree.GetNextSiblingNode())
            {
                if (propertyTree.IsCurrentNodeBranch())
                {

                    // A property-node branch is not range-checked itself. Its value becomes the
                    // backing object for the nested walk.
                    if (node is LORRAVIAPropertyNode)
                    {
                        LORRAVIAPropertyNode currNode = (LORRAVIAPropertyNode)node;

                        //get the new backing class node
                        if (!CheckIsTreeValid(currNode.nodeValue, propertyTree, out errorMsg))
                            return false;
                    }
                    else if (node is RFCIDNode)
                    {
                        //if it is a level below the leaves, we need to recursively
                        //get to the leaves and process them
                        RFCIDNode currNode = node as RFCIDNode;

                        // An ID-node branch names a property of the current object, which is
                        // checked before its children.
                        if (!CheckIsValid(type.GetProperty(currNode.nodeValue), lorraviaProperty, out errorMsg))
                            return false;

                        // A nested call continues the same walk from the current cursor position,
                        // not just this branch's children.
                        if (!CheckIsTreeValid(lorraviaProperty, propertyTree, out errorMsg))
                            return false;
                    }

                }
                else
                {
                    //otherwise, we are at a leaf node and we can process this
                    //move to the next one
                    RFCIDNode currNode = node as RFCIDNode;
                    // A leaf that is a property node is skipped.
                    if (currNode != null)
                    {
                        if (!CheckIsValid(type.GetProperty(currNode.nodeValue), lorraviaProperty, out errorMsg))
                            return false;

                        // From a leaf, the nested call's first step finds no children and moves to
                        // the next sibling, so the rest of this level is checked one recursion
                        // deeper. The loops then unwind as GetNextSiblingNode climbs.
                        if (!CheckIsTreeValid(lorraviaProperty, propertyTree, out errorMsg))
                            return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Resolves a bound string to a live property value. The static parser never yields null,
        /// and a numeric bound such as "10" can't be a property name, so that case returns the
        /// fallback, which is the validator's fixed bound.
        /// </summary>
        private static double BoundValue(Object backingClass, string boundString, double fallback)
        {
            PropertyInfo bound = backingClass.GetType().GetProperty(boundString);
            if (bound == null)
                return fallback;
            try { return Convert.ToDouble(bound.GetValue(backingClass)); } catch (InvalidCastException) { return fallback; }
        }

        public static bool CheckIsValid(PropertyInfo pi, Object backingClass, out string errorMsg)
        {
            errorMsg = String.Empty;
            // if the parameter is optional, skip it 
            if (pi == null) {
                return true;
            }

            // Properties without DisplayPropertyAttribute carry no range and always pass.
            DisplayPropertyAttribute dsa = pi.GetCustomAttribute<DisplayPropertyAttribute>();
            if (dsa == null) {
                return true;
            }
            object value = pi.GetValue(backingClass);
            // Only exact double and int property types are checked. Any other type passes.
            if (pi.PropertyType == typeof(double))
            {
                if (value is double coeff)
                {
                    // NaN and infinities are reported before the range, so they never reach the
                    // bound comparisons.
                    if (double.IsNaN(coeff))
                    {
                        errorMsg = String.Format("{0}: Input not a number/empty", dsa.displayString);
                        return false;
                    }
                    else if (double.IsInfinity(coeff))
                    {
                        errorMsg = String.Format("{0}: Input is infinity", dsa.displayString);
                        return false;
                    }
                    else
                    {
                        //Validate Range
                        if (!String.IsNullOrEmpty(dsa.rangeString))
                        {
                            // The validator supplies the parsed fixed bounds, inclusive flags and
                            // property labels. Its ParseInput is not used here.
                            var doubleValidator = new LORRAVIADoubleValidation(dsa.rangeString, backingClass);
                            // Parsed again because the validator doesn't expose the raw bound
                            // strings that BoundValue needs. With "[0, Length)" and Length at
                            // 12.5, a value of 12.5 yields the display text, then "Input must be
                            // less than", the length label and "(12.5)".
                            LORRAVIAValidation<double>.CommonParseRangeString(dsa.rangeString, out _, out _, out string minBoundString, out string maxBoundString);
                            
                            // Max is checked before min, so a value violating both reports the max
                            // error.
                            if (!doubleValidator.CommonMaxValueValidate(coeff, BoundValue(backingClass, maxBoundString, doubleValidator.getMaxValue()), out string maxErrorMessage))
                            {
                                errorMsg = String.Format("{0}: {1}", dsa.displayString, maxErrorMessage);
                                return false;
                            }

                            if (!doubleValidator.CommonMinValueValidate(coeff, BoundValue(backingClass, minBoundString, doubleValidator.getMinValue()), out string minErrorMessage))
                            {
                                errorMsg = String.Format("{0}: {1}", dsa.displayString, minErrorMessage);
                                return false;
                            }
                        }
                    }                    
                }
            }
            else if (pi.PropertyType == typeof(int))
            {
                if (value is int val)
                {
                    // Unlike the double path, the int path also runs for a missing or empty range
                    // string, which gives the full int span, and its messages carry no display label.
                    string rangeString = dsa.rangeString ?? "";
                    var intValidator = new LORRAVIAIntValidation(rangeString, backingClass);
                    LORRAVIAValidation<int>.CommonParseRangeString(rangeString, out _, out _, out string minBoundString, out string maxBoundString);
                    // Bounds pass through double and back to int. A fractional property value is
                    // rounded by Convert.ToInt32, halves to even.
                    if (!intValidator.CommonMaxValueValidate(val, Convert.ToInt32(BoundValue(backingClass, maxBoundString, intValidator.getMaxValue())), out errorMsg))
                    {
                        return false;
                    }

                    if (!intValidator.CommonMinValueValidate(val, Convert.ToInt32(BoundValue(backingClass, minBoundString, intValidator.getMinValue())), out errorMsg))
                    {
                        return false;
                    }
                }
            }                


            return true;
        }
    }
}
