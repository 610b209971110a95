using DipsData.PoleData;

namespace DipsData.TraverseData;

public interface ITraverseData {
    /// <summary>
    /// Returns the name of the traverse, eg, hole id that uniquely identifies it within a project
    /// </summary>
    string Name { get; }
    /// <summary>
    /// Returns the underlying traverse object without a type.
    /// </summary>
    object Traverse { get; }
}

public interface ITraverseData<TPoleInput> : ITraverseData {
    /// <summary>
    /// Returns null when the input cannot be turned into a pole.
    /// </summary>
    Pole? ProcessPoleBearing(double minBiasAngle, TPoleInput poleInput);
}
