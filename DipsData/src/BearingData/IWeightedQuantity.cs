namespace DipsData.BearingData;

/// <summary>
/// Multiplying Quantity by Weight gives the weighted value used in counts.
/// </summary>
public interface IWeightedQuantity {
        /// <summary>
        /// Returns the weighted quantity (eg. pole count)
        /// </summary>
        double Quantity { get; }

        /// <summary>
        /// Returns the weight of the bearing. (eg. degree of intersection, traverse weight etc.)
        /// </summary>
        double Weight { get; }

        double GetQuantity(bool weighted);
}
