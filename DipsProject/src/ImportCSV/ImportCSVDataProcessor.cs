/*
 * Builds orientation data sets from the CSV rows held by the import view models. Each traverse row
 * becomes one set. Survey and discontinuity rows are then grouped by traverse set name and
 * appended to the set with that Name. ImportTraverseData must run first, because the other two
 * methods only search the list it returns. Only columns flagged for import feed the row parsers,
 * while custom extra columns are built from every column marked custom. Units are copied from the
 * selected format of specific named columns and stay as they were when that column or its
 * formatter is absent.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Metadata;
using CommunityToolkit.Mvvm.ComponentModel;
using DipsAPI;
using DipsProject;
using DipsProject.DataDescriptors;
using DipsProject.ViewModels;

namespace DipsProject.ImportCSV;

public static class ImportCSVDataProcessor
{
    /// <summary>
    /// Each row gets a fresh default set, so the output has exactly one set per row, in row order.
    /// For example, three rows give three sets even if two share a name. Both conventions fall back
    /// to trend/plunge when nothing is selected, and every set gets the same type and conventions.
    /// </summary>
    public static List<OrientationDataSet> ImportTraverseData(
        Project project,
        ImportCSVTraverseDataVM traverseVM,
        ImportCSVSettingsVM settingsVM,
        ImportCSVDiscontinuitiesDataVM discontinuitiesVM
    )
    {
        List<OrientationDataSet> result = new List<OrientationDataSet>();

        // The column list is filtered once so that every row is parsed against the same columns;
        // columns with import unset never reach PopulateFromColumns.
        List<CSVColumnSetupVM> columns = traverseVM.columns.Where(c => c.import).ToList();

        OrientationConventionVM traverseOrientationConvention =
            traverseVM.selectedTraverseFormat ?? OrientationConventionVM.TrendPlungeOrientation;

        OrientationConventionVM discontinuitiesOrientationConvention =
            discontinuitiesVM.selectedOrientationConvention ?? OrientationConventionVM.TrendPlungeOrientation;

        foreach (List<string> data in traverseVM.allDataWithoutBeingEnfuckulated)
        {
            OrientationDataSet dataSet = project.DefaultDataFactory.GetDefault<OrientationDataSet>();
            dataSet.OrientationDataType = settingsVM.selectedTraverseType.orientationDataType.enumValue;
            dataSet.OrientationConvention = traverseOrientationConvention.enumValue;
            dataSet.DiscontinuityOrientationConvention = discontinuitiesOrientationConvention.enumValue;

            ImportCSVTraverseDataVM.PopulateFromColumns(dataSet, columns, data);

            ApplyTraverseUnits(dataSet, columns);

            result.Add(dataSet);
        }

        return result;
    }

    /// <summary>
    /// Each unit comes from the first column whose parameterName matches the text exactly. The XYZ
    /// unit is read only from the "X (East)" column, so formats chosen on other coordinate columns
    /// are not used here.
    /// </summary>
    private static void ApplyTraverseUnits(OrientationDataSet dataSet, IEnumerable<ICSVColumnSetup> columns)
    {
        ICSVColumnSetup elevation = columns.FirstOrDefault(c => c.parameterName == "Elevation");
        if (elevation?.selectedFormat?.Formatter != null)
        {
            dataSet.TraverseElevationUnit = elevation.selectedFormat.Formatter;
        }

        ICSVColumnSetup xyz = columns.FirstOrDefault(c => c.parameterName == "X (East)");
        if (xyz?.selectedFormat?.Formatter != null)
        {
            dataSet.TraverseXYZUnit = xyz.selectedFormat.Formatter;
        }

        ICSVColumnSetup totalDepth = columns.FirstOrDefault(c => c.parameterName == "Total Depth");
        if (totalDepth?.selectedFormat?.Formatter != null)
        {
            dataSet.TraverseDepthUnit = totalDepth.selectedFormat.Formatter;
        }
    }

    public static void ImportSurveyData(
        ImportCSVSettingsVM settingsVM,
        ImportCSVSurveyDataVM surveyVM,
        List<OrientationDataSet> traverseDataSets
    )
    {
        // When the chosen traverse type has no survey data, the method returns before reading any
        // survey row, and the sets are left untouched.
        if (!ImportCSVSettingsVM.SurveyDataAvailable(settingsVM.selectedTraverseType.orientationDataType))
        {
            return;
        }

        // Groups rows by set name while keeping file order within each group. For example, rows
        // for A, B, A give A with the first and third rows and B with the second.
        Dictionary<string, List<SurveyData>> _surveys = new Dictionary<string, List<SurveyData>>();

        List<CSVColumnSetupVM> columns = surveyVM.columns.Where(c => c.import).ToList();

        foreach (List<string> data in surveyVM.allDataWithoutBeingEnfuckulated)
        {
            (string traverseSetName, SurveyData surveyData) = ImportCSVSurveyDataVM.AssignColumnData(columns, data);

            if (_surveys.TryGetValue(traverseSetName, out List<SurveyData> existingList))
            {
                existingList.Add(surveyData);
            }
            else
            {
                _surveys.Add(traverseSetName, new List<SurveyData> { surveyData });
            }
        }

        foreach (string traverseString in _surveys.Keys)
        {
            // Survey rows naming a set that no traverse row produced are skipped; with duplicate
            // names only the first matching set receives the readings.
            OrientationDataSet traverseDataSet = traverseDataSets.FirstOrDefault(x => x.Name == traverseString);
            if (traverseDataSet == null)
            {
                continue;
            }
            // The readings are appended, so any entries already in SurveyList are kept ahead of
            // them.
            traverseDataSet.SurveyList.AddRange(_surveys[traverseString]);

            // Extra columns come from all custom columns, imported or not, and the set's
            // collection is cleared and rebuilt for each matched name.
            ApplyCustomColumns(
                traverseDataSet.SurveyExtraColumns,
                surveyVM.columns.Where(x => x.isCustom)
            );

            // When no desurvey option is selected, the set uses linear at segment ends.
            traverseDataSet.DeSurveyOption = surveyVM.selectedDesurveyOption?.enumValue ?? eDeSurveryOption.LinearAtSegmentEnds;

            ApplySurveyUnits(traverseDataSet, columns);
        }
    }

    private static void ApplySurveyUnits(OrientationDataSet dataSet, IEnumerable<ICSVColumnSetup> columns)
    {
        ICSVColumnSetup distance = columns.FirstOrDefault(c => c.parameterName == "Distance");
        if (distance?.selectedFormat?.Formatter != null)
        {
            dataSet.SurveyDistanceUnit = distance.selectedFormat.Formatter;
        }
    }

    public static void ImportDiscontinuityData(
        ImportCSVDiscontinuitiesDataVM discontinuitiesVM,
        List<OrientationDataSet> traverseDataSets
    )
    {
        Dictionary<string, List<DiscontinuityData>> discontinuities = new Dictionary<string, List<DiscontinuityData>>();

        List<CSVColumnSetupVM> columns = discontinuitiesVM.columns.Where(c => c.import).ToList();

        // With no rows at all, nothing is changed: no lists, custom columns or units are touched
        // on any set.
        if (discontinuitiesVM.allDataWithoutBeingEnfuckulated != null
            && discontinuitiesVM.allDataWithoutBeingEnfuckulated.Any())
        {
            // The row parser receives the view model's convention as selected, without the
            // trend/plunge fallback that ImportTraverseData applies.
            foreach (List<string> data in discontinuitiesVM.allDataWithoutBeingEnfuckulated)
            {
                (string traverseSetName, DiscontinuityData discontinuityData) = ImportCSVDiscontinuitiesDataVM
                    .AssignColumnData(columns, data,
                        discontinuitiesVM.selectedOrientationConvention);

                if (discontinuities.TryGetValue(traverseSetName, out List<DiscontinuityData> existingList))
                {
                    existingList.Add(discontinuityData);
                }
                else
                {
                    discontinuities.Add(traverseSetName, new List<DiscontinuityData> { discontinuityData });
                }
            }

            foreach (string traverseString in discontinuities.Keys)
            {
                // As with surveys, a name with no matching traverse set is skipped, and only the first
                // set of a duplicated name is filled.
                OrientationDataSet traverseDataSet = traverseDataSets.FirstOrDefault(x => x.Name == traverseString);
                if (traverseDataSet == null)
                {
                    continue;
                }
                traverseDataSet.DiscontinuityList.AddRange(discontinuities[traverseString]);

                ApplyCustomColumns(
                    traverseDataSet.DiscontinuityExtraColumns,
                    discontinuitiesVM.columns.Where(x => x.isCustom)
                );
                
                ApplyDiscontinuityUnits(traverseDataSet, columns);
            }
        }
    }

    /// <summary>
    /// Same first-match rule as the other unit helpers; the discontinuity XYZ unit is taken from
    /// the "X (East)" column only.
    /// </summary>
    private static void ApplyDiscontinuityUnits(OrientationDataSet dataSet, IEnumerable<ICSVColumnSetup> columns)
    {
        ICSVColumnSetup xyz = columns.FirstOrDefault(c => c.parameterName == "X (East)");
        if (xyz?.selectedFormat?.Formatter != null)
        {
            dataSet.DiscontinuityXYZUnit = xyz.selectedFormat.Formatter;
        }

        ICSVColumnSetup distance = columns.FirstOrDefault(c => c.parameterName == "Distance");
        if (distance?.selectedFormat?.Formatter != null)
        {
            dataSet.DiscontinuityDistanceUnit = distance.selectedFormat.Formatter;
        }

        ICSVColumnSetup persistence = columns.FirstOrDefault(c => c.parameterName == "Persistence");
        if (persistence?.selectedFormat?.Formatter != null)
        {
            dataSet.DiscontinuityPersistenceUnit = persistence.selectedFormat.Formatter;
        }
    }

    /// <summary>
    /// Replaces the collection's contents, so an empty column sequence leaves it empty. Each column
    /// becomes a descriptor named by its parameterName, with the model's data type, and a null unit
    /// becomes an empty format string.
    /// </summary>
    private static void ApplyCustomColumns(CustomColumnCollection collection, IEnumerable<CSVColumnSetupVM> columns)
    {
        collection.CustomColumns.Clear();

        foreach (CSVColumnSetupVM columnSetup in columns)
        {
            CSVColumnSetup model = columnSetup.GetModel();
            collection.CustomColumns.Add(new FullDataFormat
            {
                Descriptor = new DataDescriptor(new DataIdentifier(columnSetup.parameterName), model.DataType),
                Format = new DataFormatter(model.Unit ?? string.Empty)
            });
        }
    }
}
