using DipsAPI;
using System;
using Project = DipsProject.Project;

namespace DipsProject.ImportCSV
{
    public static class TraverseColumnHandler
    {
        public static readonly IColumnHandler Name = new DataHandler<string, OrientationDataSet>(
            get: o => o.Name,
            set: (o, v) => o.Name = v,
            convert: Convert.ToString);

        /// <summary>
        /// Orient1, Orient2 and Orient3 read Degrees and write through AngleData.FromDegrees, so a
        /// value of 45 stores a 45-degree angle.
        /// </summary>
        public static readonly IColumnHandler Orient1 = new DataHandler<double, OrientationDataSet>(
            get: o => o.Orient1.Degrees,
            set: (o, v) => o.Orient1 = DipsAPI.CoreTypes.AngleData.FromDegrees(v),
            convert: Convert.ToDouble);

        public static readonly IColumnHandler Orient2 = new DataHandler<double, OrientationDataSet>(
            get: o => o.Orient2.Degrees,
            set: (o, v) => o.Orient2 = DipsAPI.CoreTypes.AngleData.FromDegrees(v),
            convert: Convert.ToDouble);

        public static readonly IColumnHandler Orient3 = new DataHandler<double, OrientationDataSet>(
            get: o => o.Orient3.Degrees,
            set: (o, v) => o.Orient3 = DipsAPI.CoreTypes.AngleData.FromDegrees(v),
            convert: Convert.ToDouble);

        /// <summary>
        /// Latitude, Longitude and Elevation are set on the existing GlobalPosition object. X, Y
        /// and Z are set the same way on LocalPosition, so those objects must already exist when a
        /// value is written.
        /// </summary>
        public static readonly IColumnHandler Lat = new DataHandler<double, OrientationDataSet>(
            get: o => o.GlobalPosition.Latitude,
            set: (o, v) => o.GlobalPosition.Latitude = v,
            convert: Convert.ToDouble);

        public static readonly IColumnHandler Long = new DataHandler<double, OrientationDataSet>(
            get: o => o.GlobalPosition.Longitude,
            set: (o, v) => o.GlobalPosition.Longitude = v,
            convert: Convert.ToDouble);

        public static readonly IColumnHandler Elevation = new DataHandler<double, OrientationDataSet>(
            get: o => o.GlobalPosition.Elevation,
            set: (o, v) => o.GlobalPosition.Elevation = v,
            convert: Convert.ToDouble);

        public static readonly IColumnHandler X = new DataHandler<double, OrientationDataSet>(
            get: o => o.LocalPosition.X,
            set: (o, v) => o.LocalPosition.X = v,
            convert: Convert.ToDouble);

        public static readonly IColumnHandler Y = new DataHandler<double, OrientationDataSet>(
            get: o => o.LocalPosition.Y,
            set: (o, v) => o.LocalPosition.Y = v,
            convert: Convert.ToDouble);

        public static readonly IColumnHandler Z = new DataHandler<double, OrientationDataSet>(
            get: o => o.LocalPosition.Z,
            set: (o, v) => o.LocalPosition.Z = v,
            convert: Convert.ToDouble);

        /// <summary>
        /// Depth and Comments are copied straight through without any unit or angle conversion.
        /// </summary>
        public static readonly IColumnHandler Depth = new DataHandler<double, OrientationDataSet>(
            get: o => o.Depth,
            set: (o, v) => o.Depth = v,
            convert: Convert.ToDouble);

        public static readonly IColumnHandler Comments = new DataHandler<string, OrientationDataSet>(
            get: o => o.Comments,
            set: (o, v) => o.Comments = v,
            convert: Convert.ToString);

        /// <summary>
        /// Declination, like the orientation angles, is handled in degrees and stored as AngleData.
        /// </summary>
        public static readonly IColumnHandler Declination = new DataHandler<double, OrientationDataSet>(
            get: o => o.Declination.Degrees,
            set: (o, v) => o.Declination = DipsAPI.CoreTypes.AngleData.FromDegrees(v),
            convert: Convert.ToDouble);
    }
}
