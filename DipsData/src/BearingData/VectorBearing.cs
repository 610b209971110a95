/*
 * Extends a trend/plunge with a quantity and a weight, and GetQuantity can return their product.
 */
namespace DipsData.BearingData;

public class VectorBearing : TrendPlunge, IWeightedQuantity {
        public VectorBearing(TrendPlunge bearing, double quantity, double weight)
            : base(bearing) {
            Quantity = quantity;
            Weight = weight;
        }

        public VectorBearing(Vector3D vector, double quantity, double weight)
            : base(vector) {
            Quantity = quantity;
            Weight = weight;
        }

        public double Quantity { get; protected set; }

        public double Weight { get; protected set; }

        /// <summary>
        /// Weighted returns Quantity × Weight, e.g. 3 × 0.5 = 1.5; unweighted returns Quantity
        /// alone.
        /// </summary>
        public double GetQuantity(bool weighted) {
            return weighted ? Quantity * Weight : Quantity;
        }
}
