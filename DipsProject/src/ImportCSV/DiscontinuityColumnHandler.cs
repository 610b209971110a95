using DipsAPI;
using DipsAPI.CoreTypes;
using System;

namespace DipsProject.ImportCSV
{
    public static class DiscontinuityColumnHandler
    {
        public static IColumnHandler<DiscontinuityData> BuildCustom(string name)
        {
            // The ??= creates the CustomRowRawData the first time any custom column touches a row,
            // so later custom columns on the same row reuse that object.
            return new ExtraDataColumnHandler<DiscontinuityData>(x => x.ExtraData ??= new CustomRowRawData(), name);
        }

        private static double? GetX(DiscontinuityData data) => data.Position?.X;
        private static double? GetY(DiscontinuityData data) => data.Position?.Y;
        private static double? GetZ(DiscontinuityData data) => data.Position?.Z;

        private static void SetX(DiscontinuityData data, double? value) => SetPositionComponent(data, value, (vec, component) => vec.X = component);
        private static void SetY(DiscontinuityData data, double? value) => SetPositionComponent(data, value, (vec, component) => vec.Y = component);
        private static void SetZ(DiscontinuityData data, double? value) => SetPositionComponent(data, value, (vec, component) => vec.Z = component);

        /// <summary>
        /// A null value with no Position leaves Position null, and a null value with an existing
        /// Position sets that component to 0. A real value creates Position when needed. For
        /// example, setting Y = 5 on a row without a position makes a new Vector3 and sets its Y to
        /// 5.
        /// </summary>
        private static void SetPositionComponent(DiscontinuityData data, double? value, Action<Vector3, double> setter)
        {
#nullable disable
            if (!value.HasValue)
            {
                if (data.Position == null)
                {
                    return;
                }
                setter.Invoke(data.Position, 0);
                return;
            }

            data.Position ??= new Vector3();
            setter.Invoke(data.Position, value.Value);
#nullable enable
        }

        /// <summary>
        /// The angle is stored as AngleData built from the cell's degrees and is read back as
        /// Degrees, so these columns are in degrees both ways.
        /// </summary>
        public readonly static IColumnHandler Orientation1 = new DataHandler<double, DiscontinuityData>(
            d => d.Orientation1.Degrees,
            (d, v) => d.Orientation1 = AngleData.FromDegrees(v),
            Convert.ToDouble);

        public readonly static IColumnHandler Orientation2 = new DataHandler<double, DiscontinuityData>(
            d => d.Orientation2.Degrees,
            (d, v) => d.Orientation2 = AngleData.FromDegrees(v),
            Convert.ToDouble);

        public readonly static IColumnHandler Persistance = new DataHandler<double?, DiscontinuityData>(
            d => d.Persistence,
            (d, v) => d.Persistence = v,
            o => Convert.ToDouble(o));

        public readonly static IColumnHandler Quantity = new DataHandler<double, DiscontinuityData>(
            d => d.Quantity,
            (d, v) => d.Quantity = v,
            Convert.ToDouble);

        public readonly static IColumnHandler X = new DataHandler<double?, DiscontinuityData>(GetX, SetX, o => Convert.ToDouble(o));
        public readonly static IColumnHandler Y = new DataHandler<double?, DiscontinuityData>(GetY, SetY, o => Convert.ToDouble(o));
        public readonly static IColumnHandler Z = new DataHandler<double?, DiscontinuityData>(GetZ, SetZ, o => Convert.ToDouble(o));

        public readonly static IColumnHandler Distance = new DataHandler<double?, DiscontinuityData>(d => d.Distance, (d, v) => d.Distance = v, o => Convert.ToDouble(o));
    }
}
