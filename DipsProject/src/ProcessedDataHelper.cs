/*
 * Turns processed poles into orientation data sets: it rotates all poles or only poles in chosen
 * sets about an axis, rotates user planes, and filters existing traverses with a filter
 * expression. Each pole becomes a DiscontinuityData carrying its trend, plunge, quantity and a
 * raw-data row whose first two cells are the traverse name and set ID, followed by one cell per
 * custom column. GetRotatedTraverseEntityInfo wraps these rows in one "Rotated Data" set whose
 * extra-column list describes the same cells in the same order. GetFilteredData instead relies on
 * the processed data rows lining up one-to-one with the discontinuities of the traverses it is
 * given.
 */
using AppAPI;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData.BearingData;
using DipsData.FeatureAnalysis;
using DipsProject.ViewModels;
using LORRAVIA.CommonCode;
using System.Data;
using System.Dynamic;
using TrendPlunge = DipsData.BearingData.TrendPlunge;
using Plane = DipsAPI.Plane;

namespace DipsProject
{
    public static class ProcessedDataHelper
    {
        /// <summary>
        /// Copies the pole's trend and plunge unchanged; both are read as radians. The raw-data row
        /// has the same layout as the rotated version, so rotated and unrotated rows can sit in one
        /// data set.
        /// </summary>
        private static DiscontinuityData GetUnRotatedDiscontinuityData(DipsComputeFlow.Data.PoleWithExtraData pole,
            IList<IColumnVM> customColumns)
        {
            // Keys 0 and 1 match the TRAVERSE ID and SET ID columns declared in
            // GetRotatedTraverseEntityInfo; a pole with no traverse, or whose set is not a
            // SetWithID, gets an empty string.
            Dictionary<int, string> rawData = new()
            {
                { 0, pole.Traverse is DipsData.TraverseData.ITraverseData name ? name.Name.ToString() : string.Empty },
                { 1, (pole.Set as SetWithID)?.ID ?? string.Empty }
            };

            // Custom cells start at key 2 in list order, so key 2 + i holds customColumns[i],
            // matching that column's unit type appended after the two fixed columns; null values
            // are stored as empty strings.
            int colIndex = 2;
            foreach (var column in customColumns)
            {
                rawData.Add(colIndex++, column.GetDataFromPole(pole)?.ToString() ?? string.Empty);
            }

            return new()
            {
                Orientation1 = AngleData.FromRadians(pole.Trend),
                Orientation2 = AngleData.FromRadians(pole.Plunge),
                Quantity = pole.Quantity,
                ExtraData = new() { RawData = rawData }
            };
        }

        /// <summary>
        /// Rotates the pole bearing clockwise by CWRotationAngle (in radians) about RotationAxis,
        /// then passes the result through EnsureBearingValidRange before building the same raw-data
        /// row as the unrotated path.
        /// </summary>
        private static DiscontinuityData GetRotatedDiscontinuityData(RotateDataSettings settings,
            DipsComputeFlow.Data.PoleWithExtraData pole, IList<IColumnVM> customColumns)
        {
            // Create a TrendPlunge by rotating the pole bearing about the rotation axis the desired amount
            TrendPlunge rotatedTrendPlunge = TrendPlunge.EnsureBearingValidRange(
                TrendPlunge.GetRotatedTrendPlunge(DipsAPIConverterHelpers.ToData(settings.RotationAxis), settings.CWRotationAngle.AngleRadians, pole.GetPoleBearing()
                ), false);

            // Once we get the rotated bearing, create a discontinuity with that
            Dictionary<int, string> rawData = new()
            {
                { 0, pole.Traverse is DipsData.TraverseData.ITraverseData name ? name.Name.ToString() : string.Empty },
                { 1, (pole.Set as SetWithID)?.ID ?? string.Empty }
            };

            // Same key layout as the unrotated path: custom columns start at key 2, in the order
            // of customColumns.
            int colIndex = 2;
            foreach (var column in customColumns)
            {
                rawData.Add(colIndex++, column.GetDataFromPole(pole)?.ToString() ?? string.Empty);
            }

            return new()
            {
                Orientation1 = AngleData.FromRadians(rotatedTrendPlunge.Trend),
                Orientation2 = AngleData.FromRadians(rotatedTrendPlunge.Plunge),
                Quantity = pole.Quantity,
                ExtraData = new() { RawData = rawData }
            };
        }

        private static ProtoReference<OrientationDataSet> GetRotatedTraverseEntityInfo(eUnitSystem unitSystem,
            IList<DiscontinuityData> rotatedDiscontinuityData, IList<IColumnVM> customColumns)
        {
            // Every distance unit of the new set uses metres for the metric system and feet for
            // any other unit system value.
            DataFormatter distanceFormat = unitSystem == eUnitSystem.Metric ? new DataFormatter("m")
                : new DataFormatter("ft");
            // Builds one spot-mapping set in trend/plunge convention with zero declination and
            // zero local and global positions, holding every discontinuity passed in.
            return ProtoReference<OrientationDataSet>.Create(new()
            {
                Name = "Rotated Data",
                OrientationDataType = eOrientationDataType.SpotMapping,
                DiscontinuityOrientationConvention = eOrientationConvention.TrendPlungeOrientation,
                Declination = AngleData.FromDegrees(0d),
                LocalPosition = new Vector3(0d, 0d, 0d),
                GlobalPosition = new LatLong(0d, 0d, 0d),
                DiscontinuityExtraColumns = new()
                {
                    CustomColumns = new List<FullDataFormat>()
                    {
                        new()
                        {
                            // These two fixed columns must stay first and in this order, because
                            // the raw-data rows put traverse name at key 0 and set ID at key 1.
                            Descriptor = new DataDescriptor(new DataIdentifier("TRAVERSE ID"), DipsAPI.eDataType.Text),
                            Format = new DataFormatter(UnitDefinition.Text.Unit)
                        },

                        new()
                        {
                            Descriptor = new DataDescriptor(new DataIdentifier("SET ID"), DipsAPI.eDataType.Text),
                            Format = new DataFormatter(UnitDefinition.Text.Unit)
                        },

                    }.Concat(customColumns.Select(x => x.UnitType)).ToList()
                },
                DiscontinuityList = rotatedDiscontinuityData.ToList(),
                TraverseElevationUnit = distanceFormat,
                TraverseDepthUnit = distanceFormat,
                TraverseXYZUnit = distanceFormat,
                SurveyDistanceUnit = distanceFormat,
                DiscontinuityDistanceUnit = distanceFormat,
                DiscontinuityXYZUnit = distanceFormat,
                DiscontinuityPersistenceUnit = distanceFormat,
            });
        }

        public static ProtoReference<OrientationDataSet> GetRotatedOrientationData(eUnitSystem unitSystem, RotateDataSettings settings, IProvideProcessedDipsData processedData)
        {
            // Unfiltered poles are used, so every processed pole appears in the output; a null
            // pole list throws with a message instead of returning an empty set.
            var poles = processedData.GetUnfilteredProcessedPoles()?.ToList() ?? throw new NullReferenceException("Processed poles are null.");

            var customCols = processedData.GetCustomColumns();

            // One discontinuity per pole, in pole order, with capacity preset to the pole count.
            List<DiscontinuityData> discontinuityDatas = new(poles.Count);
            foreach (var pole in poles)
            {
                discontinuityDatas.Add(GetRotatedDiscontinuityData(settings, pole.PlanarInfo, customCols));
            }

            return GetRotatedTraverseEntityInfo(unitSystem, discontinuityDatas, customCols);
        }

        public static ProtoReference<OrientationDataSet> GetRotatedOrientationDataFromSets(eUnitSystem unitSystem, RotateDataSettings settings, IProvideProcessedDipsData processedData, IList<SetWithID> sets)
        {
            var poles = processedData.GetUnfilteredProcessedPoles()?.ToList() ?? throw new NullReferenceException("Processed poles are null.");

            var customCols = processedData.GetCustomColumns();

            List<DiscontinuityData> discontinuityDatas = new(poles.Count);
            foreach (var pole in poles)
            {
                // Poles whose set is not in the list keep their original orientation but are still
                // included, so the output always has one discontinuity per pole and only the
                // selected sets move.
                if (sets.Contains(pole.SetAssociation))
                {
                    discontinuityDatas.Add(GetRotatedDiscontinuityData(settings, pole.PlanarInfo, customCols));
                }
                else
                {
                    discontinuityDatas.Add(GetUnRotatedDiscontinuityData(pole.PlanarInfo, customCols));
                }
            }

            return GetRotatedTraverseEntityInfo(unitSystem, discontinuityDatas, customCols);
        }

        /// <summary>
        /// Rotates each user plane's pole the same way as the data poles and returns one plane
        /// entity per input plane, in order, with quantity and weight of 1 and the default
        /// user-plane color.
        /// </summary>
        public static List<ProtoReference<PlaneEntityInfo>> GetRotatedUserPlanes(RotateDataSettings settings,
                                                    IList<PlaneWithID> planes, DefaultFactory defaultFactory)
        {
            List<ProtoReference<PlaneEntityInfo>> result = new(planes.Count);

            foreach (var plane in planes)
            {
                TrendPlunge rotatedTrendPlunge = TrendPlunge.EnsureBearingValidRange(
                    TrendPlunge.GetRotatedTrendPlunge(DipsAPIConverterHelpers.ToData(settings.RotationAxis), settings.CWRotationAngle.AngleRadians, ((Planar)plane).GetPoleBearing()
                    ), false);

                // The default color options are looked up once for each plane.
                var colorOpt = defaultFactory.GetDefault<EntityColorOptions>();
                var info = new PlaneEntityInfo()
                {
                    Color = colorOpt.UserPlane,
                    Plane = new Plane()
                    {
                        ID = plane.ID,
                        Pole = DipsAPIConverterHelpers.ToAPI(rotatedTrendPlunge),
                        Quantity = 1,
                        Weight = 1
                    }
                };

                result.Add(ProtoReference<PlaneEntityInfo>.Create(info));
            }
            return result;
        }

        public static IEnumerable<ProtoReference<OrientationDataSet>> GetFilteredData(IProvideProcessedDipsData processedData,
                                                    string? filterString, IEnumerable<OrientationDataSet> traverses)
        {
            // OfType drops any row that is not an ExpandoObject, so the indexes below count only
            // expando rows.
            var data = processedData.GetData().OfType<ExpandoObject>().ToList();
            List<ProtoReference<OrientationDataSet>> result = new();

            // A null evaluator throws here, before any traverse is read.
            var filterEval = processedData.GetEvaluator(filterString) ?? throw new NullReferenceException("Filter evaluator is null.");

            // One running index across all traverses: with traverses of 3 and 2 discontinuities,
            // rows 0–2 are tested for the first and rows 3–4 for the second. If there are more
            // discontinuities than rows, indexing throws.
            int traverseDataIndex = 0;
            foreach (OrientationDataSet trav in traverses)
            {
                List<DiscontinuityData> discontinuities = new();
                foreach (DiscontinuityData d in trav.DiscontinuityList)
                {
                    ExpandoObject dataObj = data[traverseDataIndex];
                    if (filterEval(dataObj))
                    {
                        discontinuities.Add(d);
                    }
                    traverseDataIndex++;
                }

                // A traverse with no discontinuity passing the filter is left out of the result
                // entirely.
                if (discontinuities.Any())
                {
                    // Copies the traverse's settings and survey data from the source, replacing
                    // only the discontinuity list with the filtered subset.
                    var traverseClone = new OrientationDataSet()
                    {
                        Name = trav.Name,
                        OrientationDataType = trav.OrientationDataType,
                        OrientationConvention = trav.OrientationConvention,
                        DiscontinuityOrientationConvention = trav.DiscontinuityOrientationConvention,
                        GlobalPosition = trav.GlobalPosition,
                        LocalPosition = trav.LocalPosition,
                        Orient1 = trav.Orient1,
                        Orient2 = trav.Orient2,
                        Orient3 = trav.Orient3,
                        Declination = trav.Declination,
                        DeSurveyOption = trav.DeSurveyOption,
                        TraverseElevationUnit = trav.TraverseElevationUnit,
                        TraverseXYZUnit = trav.TraverseXYZUnit,
                        TraverseDepthUnit = trav.TraverseDepthUnit,
                        SurveyDistanceUnit = trav.SurveyDistanceUnit,
                        DiscontinuityDistanceUnit = trav.DiscontinuityDistanceUnit,
                        DiscontinuityXYZUnit = trav.DiscontinuityXYZUnit,
                        DiscontinuityPersistenceUnit = trav.DiscontinuityPersistenceUnit,
                        DiscontinuityExtraColumns = trav.DiscontinuityExtraColumns,
                        DiscontinuityList = discontinuities,
                        SurveyExtraColumns = trav.SurveyExtraColumns,
                        SurveyList = trav.SurveyList,
                        Depth = trav.Depth,
                    };

                    result.Add(ProtoReference<OrientationDataSet>.Create(traverseClone));
                }
            }
            // Holds one entry per traverse that kept at least one discontinuity, in the input
            // order.
            return result;
        }
    }
}
