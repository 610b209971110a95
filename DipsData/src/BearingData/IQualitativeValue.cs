using CSharpFunctionalExtensions;

namespace DipsData.BearingData;

public interface IQualitativeValue {
        /// <summary>
        /// Converts this object to a string based on some formatter
        /// </summary>
        /// <returns>The underlying string if it exists, returns no value if not</returns>
        Maybe<string> GetValueAsString();
}
