/*
 * Lists the traverse types a CSV import can target. Each one ties an OrientationDataTypeVM to a
 * readable description of the input columns it expects. The displayed Name comes from the data
 * type's DisplayName. Example rows for previewing are produced by ExampleDataGenerator from the
 * same data type.
 */
using DipsProject.ViewModels;
using System.Collections.Generic;
using System.Dynamic;
namespace DipsProject.ImportCSV
{
    public class ImportCSVTraverseType
    {
        /// <summary>
        /// The RequiredInputs strings are descriptive text only; nothing in this class parses them
        /// into columns.
        /// </summary>
        public static ImportCSVTraverseType SpotMapping = new ImportCSVTraverseType(OrientationDataTypeVM.SpotMapping, "Name, Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z)");
        public static ImportCSVTraverseType LinearScanline = new ImportCSVTraverseType(OrientationDataTypeVM.LinearScanline, "Name, Orientation (Trend/Plunge), Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z), Depth");
        public static ImportCSVTraverseType PlanarMapping = new ImportCSVTraverseType(OrientationDataTypeVM.PlanarMapping, "Name, Orientation (Dip/Dip Direction, Strike (right)/Dip, Strike (left)/Dip or Trend/Plunge), Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z)");
        public static ImportCSVTraverseType LinearBoreholeOrientedCore = new ImportCSVTraverseType(OrientationDataTypeVM.LinearBoreholeOrientedCore, "Name, Orientation (Orient1/Orient2/Orient3), Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z), Depth");
        public static ImportCSVTraverseType LinearBoreholeTeleviewer = new ImportCSVTraverseType(OrientationDataTypeVM.LinearBoreholeTeleviewer, "Name, Orientation (Trend/Plunge), Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z), Depth");
        public static ImportCSVTraverseType CurvedBoreholeOrientedCore = new ImportCSVTraverseType(OrientationDataTypeVM.CurvedBoreholeOrientedCore, "Name, Orientation (Orient1), Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z)");
        public static ImportCSVTraverseType CurvedBoreholeTeleviewer = new ImportCSVTraverseType(OrientationDataTypeVM.CurvedBoreholeTeleviewer, "Name, Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z)");
        public static ImportCSVTraverseType Clinorule = new ImportCSVTraverseType(OrientationDataTypeVM.Clinorule, "Name, Trend, Plunge, Latitude, Longitude, Elevation, Local Coordinates (X, Y, Z)");

        /// <summary>
        /// The constructor is protected, so instances come from the static fields here or from
        /// subclasses.
        /// </summary>
        protected ImportCSVTraverseType(OrientationDataTypeVM orientationDataType, string requiredInput)
        {
            this.orientationDataType = orientationDataType;
            RequiredInputs = requiredInput;
        }
        public OrientationDataTypeVM orientationDataType { get; }

        /// <summary>
        /// The yield order differs from the field order. Televiewer is listed before oriented core
        /// for both linear and curved boreholes.
        /// </summary>
        public static IEnumerable<ImportCSVTraverseType> List()
        {
            yield return SpotMapping;
            yield return LinearScanline;
            yield return PlanarMapping;
            yield return LinearBoreholeTeleviewer;
            yield return LinearBoreholeOrientedCore;
            yield return CurvedBoreholeTeleviewer;
            yield return CurvedBoreholeOrientedCore;
            yield return Clinorule;
        }
        public string Name => orientationDataType.DisplayName;

        /// <summary>
        /// Unlike orientationDataType, this has a public setter, so a shared instance's description
        /// can be changed after construction.
        /// </summary>
        public string RequiredInputs { get; set; }

        /// <summary>
        /// This only delegates to ExampleDataGenerator. A null convention and the default of five
        /// rows are passed through unchanged.
        /// </summary>
        public IList<ExpandoObject> GetDiscontinuityExampleData(OrientationConventionVM convention = null,int numRows = 5)
        {
            return ExampleDataGenerator.GenerateDiscontinuityExampleData(orientationDataType, convention, numRows);
        }
       
    }
}
