using AppAPI;
using DipsAPI;
using System.Collections.Generic;
using DipsAPI.CoreTypes;
using System;
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using LORRAVIA.CommonCode;
using DipsProject.Validators;

namespace DipsProject
{
    /// <summary>
    /// Detects whether file is a shapemetrix dipsplot file, and if so, loads the data
    /// </summary>
    public static class ShapeMetriXDipsFile
    {
        public static string DefaultDatasetName = "ShapeMetriX Data";

        /// <summary>
        /// Try to determine whether a dips file is actually shapemetrix formatted, and if so, load it.
        /// </summary>
        public static ProjectData? GetProjectData(string fileToOpen)
        {
            var shapemetrixData = new ShapeMetriXDipsFileReader(fileToOpen);
            // The file must be loaded before the settings are read, because the unit system comes
            // from the loaded header and sets the units for every distance field.
            shapemetrixData.LoadFile();
            var projectSettings = ReadProjectSettings(shapemetrixData);
            var orientationDataSet = ReadOrientationData(projectSettings.ReportingUnitConvention, shapemetrixData);

            var osValidator = OrientationDataSetValidator.Instance;
            var validationResults = osValidator.Validate(orientationDataSet);
            // A file that parses but fails validation is reported to the user and null is
            // returned, so callers must handle a null project as well as any exception the reader
            // throws.
            if (!validationResults.IsValid)
            {
                (WeakReferenceMessenger.Default.Send<DialogLauncherRequestMessage>()).Response.ShowErrorMessageBox("Open ShapeMetriX File", $"Could not load file: {fileToOpen}.\n\n{string.Join("\n", validationResults.Errors)}");
                return null;
            }

            return new ProjectData(projectSettings,
                orientationDataSets: new List<ProtoReference<OrientationDataSet>>() { ProtoReference<OrientationDataSet>.Create(orientationDataSet) });
        }

        public static ProjectSettings ReadProjectSettings(ShapeMetriXDipsFileReader fileData)
        {
            var projectSettings = new ProjectSettings()
            {
                ReportingUnitConvention = fileData.units == ShapeMetriXDipsFileReader.UnitSystem.METRIC ? eUnitSystem.Metric : eUnitSystem.Imperial,
                ReportingOrientationConvention = eOrientationConvention.DipDipDirectionOrientation
            };

            return projectSettings;
        }
        public static OrientationDataSet ReadOrientationData(eUnitSystem unitSystem, ShapeMetriXDipsFileReader fileData)
        {
            // shape metrix files only support total persistence, not spacing data or rqd data - so no need to deal with special spacing parameter logic
            DataFormatter unitFormat = unitSystem == eUnitSystem.Metric ? new DataFormatter("m") : new DataFormatter("ft");

            // Create a new OrientationDataSet to store the data loaded from the shapemetrix file.

            OrientationDataSet dataSet = new()
            {
                Name = DefaultDatasetName,
                OrientationDataType = eOrientationDataType.SpotMapping,
                DiscontinuityOrientationConvention = eOrientationConvention.DipDipDirectionOrientation,
                DiscontinuityExtraColumns = new(),
                DiscontinuityList = [], // Required to initialize the list of discontinuities before adding data.
                GlobalPosition = new LatLong(0, 0, 0),
                LocalPosition = new Vector3(0, 0, 0)
            };

            // Add an extra column to the DiscontinuityExtraColumns collection to store the set number (as a string).
            dataSet.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat()
            {
                Descriptor = new DataDescriptor(new DataIdentifier("ShapeMetriX Set"), eDataType.Text),
                Format = new DataFormatter()
            });

            var setDictionary = new Dictionary<int, String>();
            foreach (var set in fileData.sets)
            {
                // Dictionary.Add throws on a repeated set ID, so a file listing the same set twice
                // fails to load.
                setDictionary.Add(set.setID, set.setName);
            }

            // Loop through all values within the grid data and add them as new Discontinuity datums
            foreach (var fractureSurface in fileData.gridData)
            {
                // A surface whose set ID is not listed gets an empty set name instead of failing.
                String setName = setDictionary.TryGetValue(fractureSurface.setID, out String? outSetName) ? outSetName : string.Empty;

                var gridSurface = new DiscontinuityData()
                {
                    Orientation1 = AngleData.FromDegrees(fractureSurface.dip),
                    Orientation2 = AngleData.FromDegrees(fractureSurface.dipDirection),
                    Persistence = fractureSurface.persistence,
                    Quantity = 1,
                    Position = new Vector3(fractureSurface.x, fractureSurface.y, fractureSurface.z),
                    ExtraData = new CustomRowRawData()
                    {
                        RawData = new Dictionary<int, String>() { { 0, setName } },
                    }
                    // Add extra columns to data row
                };
                dataSet.DiscontinuityList.Add(gridSurface);
            }


            // No declination correction is applied to the imported data.
            dataSet.Declination = AngleData.FromDegrees(0);
            // Every distance unit takes the file's unit system, so positions and persistence read
            // in the same unit.
            dataSet.TraverseElevationUnit = unitFormat;
            dataSet.TraverseDepthUnit = unitFormat;
            dataSet.TraverseXYZUnit = unitFormat;
            dataSet.SurveyDistanceUnit = unitFormat;
            dataSet.DiscontinuityDistanceUnit = unitFormat;
            dataSet.DiscontinuityXYZUnit = unitFormat;
            dataSet.DiscontinuityPersistenceUnit = unitFormat;

            return dataSet;
        }
    }
}
