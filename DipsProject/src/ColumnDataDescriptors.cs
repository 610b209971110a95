/*
 * Defines one shared set of column descriptors. Each pairs a display identifier text with a value
 * type (angle, integer, double or string), so other code can refer to the same static instance
 * rather than building its own descriptor.
 */
using DipsAPI;

namespace DipsProject
{
    /// <summary>
    /// The fields are static readonly, so each descriptor is built once when the class is first
    /// used and is never replaced afterwards.
    /// </summary>
    public static class ColumnDataDescriptors
    {

        public static readonly DataDescriptor Trend = new DataDescriptor(new DataIdentifier("Trend"), eDataType.Angle);

        public static readonly DataDescriptor Plunge = new DataDescriptor(new DataIdentifier("Plunge"), eDataType.Angle);

        public static readonly DataDescriptor Dip = new DataDescriptor(new DataIdentifier("Dip"), eDataType.Angle);

        public static readonly DataDescriptor DipDirection = new DataDescriptor(new DataIdentifier("Dip Direction"), eDataType.Angle);

        /// <summary>
        /// Strike (left) and Strike (right) are separate descriptors with separate identifier
        /// texts, and both hold angles.
        /// </summary>
        public static readonly DataDescriptor StrikeLeft = new DataDescriptor(new DataIdentifier("Strike (left)"), eDataType.Angle);

        public static readonly DataDescriptor StrikeRight = new DataDescriptor(new DataIdentifier("Strike (right)"), eDataType.Angle);

        public static readonly DataDescriptor Quantity = new DataDescriptor(new DataIdentifier("Quantity"), eDataType.Integer);

        public static readonly DataDescriptor Traverse = new DataDescriptor(new DataIdentifier("Traverse"), eDataType.Integer);
        /// <summary>
        /// Distance holds a double, while Traverse, Quantity and Weight hold integers.
        /// </summary>
        public static readonly DataDescriptor Distance = new DataDescriptor(new DataIdentifier("Distance"), eDataType.Double);

        public static readonly DataDescriptor Weight = new DataDescriptor(new DataIdentifier("Weight"), eDataType.Integer);

        /// <summary>
        /// The identifier texts for X, Y and Z include their axis words, such as "X (East)", so
        /// they differ from the short field names.
        /// </summary>
        public static readonly DataDescriptor X = new DataDescriptor(new DataIdentifier("X (East)"), eDataType.Double);

        public static readonly DataDescriptor Y = new DataDescriptor(new DataIdentifier("Y (North)"), eDataType.Double);

        public static readonly DataDescriptor Z = new DataDescriptor(new DataIdentifier("Z (Elev.)"), eDataType.Double);

        public static readonly DataDescriptor Persistence = new DataDescriptor(new DataIdentifier("Persistence"), eDataType.Double);

        public static readonly DataDescriptor Set = new DataDescriptor(new DataIdentifier("Set"), eDataType.String);
    }
}
