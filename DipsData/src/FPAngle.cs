using System;

namespace DipsData
{
    /// <summary>
    /// Immutable fixed-point angle class in can be in radians or degrees. 
    /// </summary>
    public readonly struct FPAngle : IEquatable<FPAngle>
    {
        /// <summary>
        /// The value is in hundredths of a degree, so 9000 is 90 degrees. It is stored as given,
        /// without wrapping.
        /// </summary>
        public FPAngle(int value)
        {            
            ActualValue = value;
        }

        public const int DegreeScale = 100;

        public const double DegreePrecisionIncrement = 0.01;

        /// <summary>
        /// One hundredth of a degree expressed in radians.
        /// </summary>
        public const double RadianPrecisionIncrement = 0.00017453292519943296;

        /// <summary>
        /// Create from the radians provided.
        /// </summary>
        /// <param name="radians">Angle of rotation in radians</param>
        /// <returns>An PFAngle of valid range and scale</returns>
        public static FPAngle CreateFromRadians(double radians)
        {
            return new FPAngle(convertRadiansToIntValue(radians, DegreeScale));
        }

        /// <summary>
        /// Create from the degrees provided.
        /// </summary>
        /// <param name="degrees">Angle of rotation in degrees</param>
        /// <returns>An PFAngle of valid range and scale</returns>
        public static FPAngle CreateFromDegrees(double degrees)
        {
            return new FPAngle(convertDegreesToIntValue(degrees, DegreeScale));
        }

        /// <summary>
        /// For a DegreeScale of 100, this is 2.
        /// </summary>
        public static int NumberOfDegreeDecimalPlaces { get => ((int)Math.Log10(DegreeScale)); }

        /// <summary>
        /// Fixed-point representation of angle value. This is the handled value (e.g. wrapped), i.e two different angles of 360, -360 are handled to be equal.
        /// </summary>
        public int Value
        {
            // Wrapped into [0, 36000). For example, an ActualValue of -100 gives 35900.
            get => handleArithmeticOverflow(ActualValue, DegreeScale);
        }

        /// <summary>
        /// The actual value of the angle (internal), as used when performing addition or subtraction of angles.
        /// </summary>
        public int ActualValue { get; }

        #region Operators

        /// <summary>
        /// Wrapping to within 720 degrees keeps the scaled value far inside the int range before
        /// Convert.ToInt32. That method rounds half to even and throws on overflow.
        /// </summary>
        private static int convertRadiansToIntValue(double radians, int scale)
        {
            //This wrapping has been implemented to handle large double input to double.ToInteger conversion.
            double wrappedRadians = (radians % (4 * Math.PI));
            double wrappedDegrees = wrappedRadians * (180 / Math.PI);
            double scaledDegrees = wrappedDegrees * scale;
            int intDegrees = Convert.ToInt32(scaledDegrees);
            return intDegrees;
        }

        private static int convertDegreesToIntValue(double degrees, int scale)
        {
            //This wrapping has been implemented to handle large double input to double.ToInteger conversion. 
            const int MaxValue = 720;
            // The remainder keeps the sign, so -450 degrees gives -45000.
            double wrappedDegrees = degrees % (MaxValue);
            double scaledDegrees = wrappedDegrees * scale;
            int intDegrees = Convert.ToInt32(scaledDegrees);
            return intDegrees;
        }

        /// <summary>
        /// A double modulo makes negative values positive. For example, -36100 % 36000 is -100,
        /// which plus 36000 is 35900.
        /// </summary>
        private static int handleArithmeticOverflow(int value, int scale)
        {
            int maxValue = 360 * scale;
            return (value % maxValue + maxValue) % maxValue;
        }        

        /// <summary>
        /// Sums are not wrapped. ActualValue can grow without limit and can overflow int on long
        /// chains.
        /// </summary>
        public static FPAngle operator +(FPAngle a, FPAngle b)
        {
            return new FPAngle(a.ActualValue + b.ActualValue);
        }

        public static FPAngle operator -(FPAngle a, FPAngle b)
        {
            return new FPAngle(a.ActualValue - b.ActualValue);
        }

        public static FPAngle operator *(int a, FPAngle b)
        {
            return new FPAngle(a * b.ActualValue);
        }


        /// <summary>
        /// Rounds the scaled product to the nearest hundredth of a degree.
        /// </summary>
        public static FPAngle operator *(double a, FPAngle b)
        {
            return new FPAngle(Convert.ToInt32(a * b.ActualValue));
        }

        public static double operator /(FPAngle a, FPAngle b)
        {
            if (b.ActualValue == 0)
            {
                throw new DivideByZeroException("Division by zero.");
            }
            return (double)a.ActualValue / b.ActualValue;
        }


        public static FPAngle operator %(FPAngle a, FPAngle b)
        {
            // Uses the C# remainder on raw values, so the sign follows a. A zero b throws
            // DivideByZeroException.
            return new FPAngle(a.ActualValue % b.ActualValue);
        }

        /// <summary>
        /// Equality and ordering use the unwrapped ActualValue, so 360 and 0 are unequal here. Use
        /// AreEquivalent to compare wrapped values.
        /// </summary>
        public static bool operator ==(FPAngle a, FPAngle b)
        {
            return a.ActualValue == b.ActualValue;
        }

        public static bool operator !=(FPAngle a, FPAngle b)
        {
            return !(a.ActualValue == b.ActualValue);
        }

        public static bool operator >(FPAngle a, FPAngle b)
        {
            return a.ActualValue > b.ActualValue;
        }

        public static bool operator <(FPAngle a, FPAngle b)
        {
            return a.ActualValue < b.ActualValue;
        }

        public static bool operator >=(FPAngle a, FPAngle b)
        {
            return a.ActualValue >= b.ActualValue;
        }
        public static bool operator <=(FPAngle a, FPAngle b)
        {
            return a.ActualValue <= b.ActualValue;
        }

        /// <summary>
        /// Checks values are equivalent using wrapped angle (as opposed to actual values straight off the bat.).
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool AreEquivalent(FPAngle other)
        {
            return Value == other.Value;
        }


        public override bool Equals(Object obj)
        {
            if (obj == null || !(obj is FPAngle))
            {
                return false;
            }
            else
            {
                return ActualValue == ((FPAngle)obj).ActualValue;
            }
        }

        public bool Equals(FPAngle other)
        {
            return ActualValue == other.ActualValue;
        }

        /// <summary>
        /// Consistent with Equals, because both use ActualValue.
        /// </summary>
        public override int GetHashCode()
        {
            return ActualValue.GetHashCode();
        }
        #endregion

        /// <summary>
        /// By default this returns the unwrapped value. Pass false to get the value in [0, 360).
        /// </summary>
        public double GetValueAsDegrees(bool actual = true)
        {
            return ((actual) ? ActualValue : Value) / ((double)DegreeScale);
        }

        public double GetValueAsRadians(bool actual = true)
        {
            return GetValueAsDegrees(actual) * Math.PI / 180;
        }

        static public FPAngle ANGLE_0 { get => new FPAngle(0); }

        static public FPAngle ANGLE_90 { get => new FPAngle(DegreeScale * 90); }

        static public FPAngle ANGLE_180 { get => new FPAngle(DegreeScale * 180); }

        static public FPAngle ANGLE_270 { get => new FPAngle(DegreeScale * 270); }

        static public FPAngle ANGLE_360 { get => new FPAngle(DegreeScale * 360); }
    }
}
