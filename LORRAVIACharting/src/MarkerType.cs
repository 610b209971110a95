/*
 * Marker shapes form a closed set of singleton instances: the constructor is private, so only the
 * eleven static fields exist, and since Equals is not overridden they compare by reference. List
 * returns all of them in a fixed order, and ToString gives each one's display name.
 */
namespace LORRAVIA.Charting
{
    /// <summary>
    /// The shape drawn at each point of a series.
    /// </summary>
    public sealed class MarkerType
    {
        public static readonly MarkerType Simple = new("Simple");
        public static readonly MarkerType Cross = new("Cross");
        public static readonly MarkerType Polygon = new("Polygon");
        public static readonly MarkerType Ring = new("Ring");
        public static readonly MarkerType Square = new("Square");
        public static readonly MarkerType Star = new("Star");
        public static readonly MarkerType Triangle = new("Triangle");
        /// <summary>
        /// The display name has a space, so it differs from the field name, and ToString shows this
        /// text.
        /// </summary>
        public static readonly MarkerType InvertedTriangle = new("Inverted Triangle");
        public static readonly MarkerType Diamond = new("Diamond");
        public static readonly MarkerType Plus = new("Plus");
        public static readonly MarkerType Pentagon = new("Pentagon");

        private readonly string name;

        private MarkerType(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Every marker, in the order series are given them.
        /// </summary>
        public static IEnumerable<MarkerType> List() =>
            [Simple, Cross, Polygon, Ring, Square, Star, Triangle, InvertedTriangle, Diamond, Plus, Pentagon];

        public override string ToString() => name;
    }
}
