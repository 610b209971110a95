using System;

namespace LORRAVIA.CommonCode
{
    /// <summary>
    /// Interface for a dynamic value that can be watched to see when the value changes.
    /// </summary>
    /// <typeparam name="T">Type of the watched value</typeparam>
    public interface DynamicValue<out T>
    {
        /// <summary>
        /// The current value; subscribers receive the new value through ValueChanged.
        /// </summary>
        T Value { get; }

        event Action<T> ValueChanged;
    }
}
