using CSharpFunctionalExtensions;

namespace DipsData.BearingData;

public interface IQuantitativeValue {
        /// <summary>
        /// Converts this object to a double based on some formatter
        /// </summary>
        /// <returns>The underlying double if it exists, returns no value if not</returns>
        Maybe<double> GetValueAsDouble();
}
