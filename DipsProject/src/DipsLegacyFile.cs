/*
 * Converts a legacy orientation-analysis file into a ProjectData model. SetDataToProject loads the
 * file once, then runs readers in a fixed order: settings, filters, orientation data sets from the
 * grid, user planes, sets, folds and annotative tools, and last the views that reference them.
 * Shared entities are wrapped in ProtoReference and handed to every view, while fold visibility
 * and tools are returned as functions of a view's GUID. Views find filters by FilterID - 1 and
 * sets by legacy SetID, so earlier list order and keys must hold. ToAPI and Convert switches
 * translate legacy enums and throw on unlisted values.
 */
using AppAPI;
using CSharpFunctionalExtensions;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsData;
using DipsLegacyFileReader;
using DipsLegacyFileReader.Data;
using DipsStereonet;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System;
using IxroLia;
using DipsComputeFlow;
using static DipsLegacyFileReader.Data.ToolsInfo;
using static DipsLegacyFileReader.Data.ViewSettingsInfo;
using Vector2D = DipsAPI.Vector2D;

namespace DipsProject
{
    /// <summary>
    /// Holds no state of its own: apart from constants, every member is a static method, and all
    /// import state lives in the locals and closures created during one SetDataToProject call.
    /// </summary>
    public static class DipsLegacyFile
    {
        /// <summary>
        /// Converts legacy line widths to whole pixels. The int casts below truncate, so a width of
        /// 40 becomes 2 and anything under 20 becomes 0.
        /// </summary>
        private const double LINE_WIDTH_SCALE = 1.0 / 20.0;
        /// <summary>
        /// Multiplier for legacy label sizes. A label size of 3 becomes a font size of 9.
        /// </summary>
        private const int FONT_SIZE_SCALE = 3;
        /// <summary>
        /// Converts legacy tool coordinates into logical view space. A legacy X of 5000 becomes
        /// 0.5.
        /// </summary>
        private const double LOGICAL_SCALE = 1.0 / 10_000.0;
        /// <summary>
        /// Base symbol scale shared by the default symbol settings and the custom legend symbols.
        /// Some symbols use double this value.
        /// </summary>
        private const double SYMBOL_SCALE = 4;
        /// <summary>
        /// Name of the traverse that holds grid rows with no matching traverse record. It also
        /// serves as the dictionary key when the grid has no traverse column.
        /// </summary>
        private const string TraverseSpotMappingName = "Spot Mapping";

        /// <summary>
        /// Builds a whole project from a legacy file. The steps run in order: project settings come
        /// first because their unit convention drives orientation import. Sets, traverses, folds,
        /// filters and tool lookups must all exist before the views, because every view refers to
        /// them.
        /// </summary>
        public static ProjectData SetDataToProject(string fileToOpen)
        {
            // Loading the whole file up front means every reader below works from the same
            // in-memory snapshot.
            var fileData = DipsLegacyFileReader.DipsFileReader.LoadFile(fileToOpen);

            // Must run before ReadOrientationData, which takes ReportingUnitConvention to choose
            // metres or feet.
            var projectSettings = ReadProjectSettings(fileData);
            // The summary and weighting reads depend only on the loaded file, not on the unit
            // convention or on each other, so their place in this sequence is free.
            var projectSummary = ReadProjectSummary(fileData);
            // These settings are project-wide; each view still sets its own IsWeighted flag from
            // its ApplyTerzaghiWeighting setting in the view readers below.
            var weightingSettings = ReadWeightingSettings(fileData);

            // Data filters

            var dataFilters = ReadDataFilters(fileData);
            // Display options come only from the first stereonet view, and are null when the file
            // has no views.
            var displayOptions = ReadDisplayOptions(fileData);

            // Discontinuity data

            ReadOrientationData(projectSettings.ReportingUnitConvention, fileData, out Dictionary<string, ProtoReference<OrientationDataSet>> legacyID2Traverses);

            // User planes

            ReadUserPlanes(fileData, out List<ProtoReference<PlaneEntityInfo>> userPlanes, out List<PlaneEntityVisibility> userPlaneEntityVisibility);

            // Set windows

            ReadSetWindows(fileData, out Dictionary<int, ProtoReference<SetEntityInfo>> legacyID2Sets, out List<SetWindowEntityVisibility> setWindowEntityVisibilities, out List<SetEntityVisibility> meanSetPlaneEntityVisibilities);

            // Fold analyses

            ReadFoldWindows(fileData, out Dictionary<int, ProtoReference<FoldEntityInfo>> legacyID2Folds, out List<Func<string, FoldWindowEntityVisibility>> viewID2FoldWindowEntityVisibilities, out List<Func<string, FoldEntityVisibility>> viewID2FoldPlaneEntityVisibilities);

            // Annotative tools

            ReadTools(fileData, out Func<string, List<ConeToolEntityInfo>> coneTools, out Func<string, List<TrendLineToolEntityInfo>> trendLineTools,
                out Func<string, List<PitchGridToolEntityInfo>> pitchGridTools, out Func<string, List<TextToolEntityInfo>> textTools,
                out Func<string, List<ArrowToolEntityInfo>> arrowTools, out Func<string, List<LineToolEntityInfo>> lineTools,
                out Func<string, List<PolylineToolEntityInfo>> polylineTools, out Func<string, List<PolygonToolEntityInfo>> polygonTools,
                out Func<string, List<RectangleToolEntityInfo>> rectangleTools, out Func<string, List<EllipseToolEntityInfo>> ellipseTools,
                out Func<string, List<MeasureAngleToolEntityInfo>> measureAngleTools, out Func<string, List<LineIntersectionCalculatorToolEntityInfo>> lineIntersectionTools,
                out Func<string, List<PlaneIntersectionCalculatorToolEntityInfo>> planeIntersectionTools);

            // Views

            ReadViews(fileData, legacyID2Sets, legacyID2Traverses, setWindowEntityVisibilities, meanSetPlaneEntityVisibilities,
                userPlaneEntityVisibility, viewID2FoldWindowEntityVisibilities, viewID2FoldPlaneEntityVisibilities,
                dataFilters, coneTools, trendLineTools, pitchGridTools, textTools, arrowTools, lineTools, polylineTools,
                polygonTools, rectangleTools, ellipseTools, measureAngleTools, lineIntersectionTools, planeIntersectionTools,
                out var poleDataGridViewActiveFilter, out var stereonet2DViews, out var stereonet3DViews, out var rosetteViews);

            // View kinds the legacy file cannot describe are passed as null. The same applies to
            // DFN data.
            return new ProjectData(
                projectSettings: projectSettings,
                projectSummary: projectSummary,
                weightingSettings: weightingSettings,
                displayOptions: displayOptions,
                dataFilters: dataFilters,
                poleDataGridViewActiveFilter: poleDataGridViewActiveFilter,
                stereonet2DViews: stereonet2DViews,
                stereonet3DViews: stereonet3DViews,
                rosetteViews: rosetteViews,
                rockMassViews: null,
                qualitativeQuantitativeChartViews: null,
                histogramChartViews: null,
                cumulativeChartViews: null,
                scatterChartViews: null,
                jointSpacingChartViews: null,
                jointFrequencyChartViews: null,
                rqdAnalysisChartViews: null,
                kinematicSensitivityChartViews: null,
                orientationDataSets: legacyID2Traverses.Values.ToList(),
                sets: legacyID2Sets.Values.ToList(),
                userPlanes: userPlanes,
                folds: legacyID2Folds.Values.ToList(),
                dfnSetRealizationTemplates: null);
        }

        // Project settings

        private static ProjectSettings ReadProjectSettings(DipsLegacyFileReader.DipsFileReader.DipsData fileData)
        {
            // Any unit value other than Si maps to Imperial.
            return new ProjectSettings()
            {
                // Data group
                ReportingUnitConvention = fileData.ProjectSettings.Units == ProjectSettingsInfo.eUnits.UNITS_METRIC ? eUnitSystem.Metric : eUnitSystem.Imperial,
                ReportingOrientationConvention = ConvertToOrientationConvention(fileData.ProjectSettings.Convention),
            };
        }

        // Project summary

        private static ProjectSummary ReadProjectSummary(DipsLegacyFileReader.DipsFileReader.DipsData fileData)
        {
            // Every field is copied straight from the legacy project settings block, with no
            // trimming or checks, so blank values stay blank; the legacy Comments1 to Comments5
            // fill Comment1 to Comment5 in order.
            return new ProjectSummary()
            {
                ProjectTitle = fileData.ProjectSettings.ProjectTitle,
                Analysis = fileData.ProjectSettings.Analysis,
                Author = fileData.ProjectSettings.Author,
                Company = fileData.ProjectSettings.Company,
                DateCreated = fileData.ProjectSettings.DateCreated,
                Comment1 = fileData.ProjectSettings.Comments1,
                Comment2 = fileData.ProjectSettings.Comments2,
                Comment3 = fileData.ProjectSettings.Comments3,
                Comment4 = fileData.ProjectSettings.Comments4,
                Comment5 = fileData.ProjectSettings.Comments5
            };
        }

        /// <summary>
        /// Weighting is always imported as None, whatever the legacy file holds. Only the minimum
        /// bias angle carries over.
        /// </summary>
        private static WeightingSettings ReadWeightingSettings(DipsLegacyFileReader.DipsFileReader.DipsData fileData)
        {
            // The weighting option is fixed to TerzaghiWeighting in code rather than read from the
            // file; MinimumBiasAngle is read in degrees and converted through
            // AngleData.FromDegrees.
            return new WeightingSettings()
            {
                WeightingOption = eWeightingOption.TerzaghiWeighting,
                MinimumBiasAngle = AngleData.FromDegrees(fileData.ProjectSettings.MinimumBiasAngle)
            };
        }

        /// <summary>
        /// Builds project-wide display options from the first stereonet view only. Colours and
        /// flags in later views are ignored here.
        /// </summary>
        private static DisplayOptions? ReadDisplayOptions(DipsLegacyFileReader.DipsFileReader.DipsData fileData)
        {
            // A file with no views yields null rather than default options.
            if (!fileData.ViewSettings.StereonetViewList.Any())
                return null;

            // Display and kinematic options are both taken from the same first view, so the two
            // stay consistent with each other.
            var display = fileData.ViewSettings.StereonetViewList.First().Display;
            // First() cannot throw here because of the Any() check above. StereonetViewList is not
            // filtered by view type, so the first entry may be a grid data, 2D or 3D view, and its
            // Display and Kinematic blocks are read whichever it is.
            var kinematic = fileData.ViewSettings.StereonetViewList.First().Kinematic;

            // Line widths below use LINE_WIDTH_SCALE with truncation, so a legacy width of 30
            // gives (int)1.5 = 1 pixel; label font size is LabelTextSize times 3. The general
            // symbol settings are fixed in code and read nothing from the file, so every import
            // gets the same pole, dip, intersection and traverse symbols. Rosette and 2D stereonet
            // options read the same grid colours and widths, differing in text colour and the
            // extra rosette fill colour.
            return new DisplayOptions()
            {
                EntityColorOptions = new EntityColorOptions()
                {
                    AnnotativeTools = display.TextColor,
                    Cone = display.ConeColor,
                    Confidence = display.ConfidenceConeColor,
                    Variability = display.VariabilityConeColor,
                    Fold = display.FoldAnalysisColor,
                    GlobalBestFit = display.GlobalBestFitColor,
                    GlobalMean = display.GlobalMeanColor,
                    MeasurementTools = display.IntersectionCalculatorColor,
                    PitchGrid = display.PitchGridColor,
                    SetColor = display.MeanSetPlaneColor,
                    UserPlane = display.UserPlaneColor,
                    TrendLine = display.TrendLineColor
                },
                GeneralSymbolDisplayOptions = new GeneralSymbolDisplayOptions()
                {
                    AllSymbolScalePercentage = 100,
                    PoleVectors = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.Circle,
                        BorderColor = Color.Black,
                        IsFill = true,
                        FillColor = Color.White,
                        SymbolScale = SYMBOL_SCALE
                    },
                    DipVectors = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.Circle,
                        BorderColor = Color.Black,
                        IsFill = true,
                        FillColor = Color.White,
                        SymbolScale = SYMBOL_SCALE
                    },
                    CriticalVectors = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.Circle,
                        BorderColor = Color.DarkRed,
                        IsFill = true,
                        FillColor = Color.Red,
                        SymbolScale = SYMBOL_SCALE
                    },
                    IntersectionGrid = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.TriangleUp, /* Legacy default: eIntersectionStyle.GridMultipleIntersections */
                        BorderColor = Color.Blue,
                        IsFill = true,
                        FillColor = Color.Gray,
                        SymbolScale = SYMBOL_SCALE
                    },
                    CriticalIntersectionGrid = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.TriangleUp, /* Legacy default: eIntersectionStyle.GridMultipleIntersections */
                        BorderColor = Color.Red,
                        IsFill = true,
                        FillColor = Color.Gray,
                        SymbolScale = SYMBOL_SCALE
                    },
                    IntersectionOther = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.TriangleUp, /* Legacy default: eIntersectionStyle.NonGridMultipleIntersections */
                        BorderColor = Color.Blue,
                        IsFill = true,
                        FillColor = Color.Gray,
                        SymbolScale = SYMBOL_SCALE * 2
                    },
                    CriticalIntersectionOther = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.TriangleUp, /* Legacy default: eIntersectionStyle.NonGridMultipleIntersections */
                        BorderColor = Color.Red,
                        IsFill = true,
                        FillColor = Color.Gray,
                        SymbolScale = SYMBOL_SCALE * 2
                    },
                    Traverses = new SymbolDisplaySetting()
                    {
                        SymbolStyle = eSymbolStyle.CrossDiagonal, /* Legacy default: eTraverseIStyle.X */
                        BorderColor = Color.ForestGreen,
                        IsFill = true,
                        FillColor = Color.ForestGreen,
                        SymbolScale = SYMBOL_SCALE * 2
                    }
                },
                KinematicAnalysisOptions = new KinematicAnalysisDisplayOptions()
                {
                    ConstructionLine = new LineFormat()
                    {
                        LineColor = kinematic.ContructionLinesColor,
                        LineWidth = (int)(kinematic.OutlineLineWidth * LINE_WIDTH_SCALE)
                    },

                    SlopePlaneLine = new LineFormat()
                    {
                        LineColor = kinematic.SlopePlaneColor,
                        LineWidth = (int)(kinematic.SlopePlaneLineWidth * LINE_WIDTH_SCALE)
                    },

                    CriticalZoneLine = new LineFormat()
                    {
                        LineColor = kinematic.OutlineColor,
                        LineWidth = (int)(kinematic.OutlineLineWidth * LINE_WIDTH_SCALE)
                    },

                    ShowConstructionLines = kinematic.ShowConstructionLines,
                    ShowCriticalZoneOutline = kinematic.ShowOutline,
                    ShowSlopePlaneLine = kinematic.ShowSlopePlane,
                    ShowCriticalZoneFill = kinematic.ShowHighlight,
                    CriticalZonePrimaryColor = kinematic.HighlightPrimaryColor,
                    CriticalZoneSecondaryColor = kinematic.HighlightSecondaryColor,
                    CriticalZoneTertiaryColor = kinematic.HighlightSecondaryColor,
                    CriticalZoneTransparencyPercentage = kinematic.HighlightTransparency * 100
                },
                RosettePlotOptions = new RosettePlotDisplayOptions()
                {
                    StereonetColor = display.Stereonet2DColor,
                    BackgroundColor = display.BackgroundColor,

                    InnerGridLine = new LineFormat()
                    {
                        LineColor = display.InnerGridColor,
                        LineWidth = (int)(display.StereonetInnerGridWidth * LINE_WIDTH_SCALE)
                    },
                    OuterGridLine = new LineFormat()
                    {
                        LineColor = display.OuterGridColor,
                        LineWidth = (int)(display.StereonetOuterGridWidth * LINE_WIDTH_SCALE)
                    },

                    LabelsFont = new TextFormat()
                    {
                        FontName = "Arial",
                        FontSize = display.LabelTextSize * FONT_SIZE_SCALE,
                        TextColor = display.RosetteTextColor,
                        TextHorizontalAlignment = eTextHorizontalAlignment.Center
                    },

                    OuterTickSpacingInDegrees = display.StereonetTickSpacing,
                    ShowExteriorTicks = display.ShowStereoGridExteriorTicks,
                    TrendLabelMode = ToAPI(display.DirectionLabels),
                    FillColor = display.RosetteWedgeColor
                },
                Stereonet2DDisplayOptions = new Stereonet2DDisplayOptions()
                {
                    StereonetColor = display.Stereonet2DColor,
                    BackgroundColor = display.BackgroundColor,

                    InnerGridLine = new LineFormat()
                    {
                        LineColor = display.InnerGridColor,
                        LineWidth = (int)(display.StereonetInnerGridWidth * LINE_WIDTH_SCALE)
                    },
                    OuterGridLine = new LineFormat()
                    {
                        LineColor = display.OuterGridColor,
                        LineWidth = (int)(display.StereonetOuterGridWidth * LINE_WIDTH_SCALE)
                    },

                    LabelsFont = new TextFormat()
                    {
                        FontName = "Arial",
                        FontSize = display.LabelTextSize * FONT_SIZE_SCALE,
                        TextColor = display.LabelTextColor,
                        TextHorizontalAlignment = eTextHorizontalAlignment.Center
                    },

                    OuterTickSpacingInDegrees = display.StereonetTickSpacing,
                    ShowCenterCross = display.ShowStereoGridCenterCross,
                    ShowCrosshairs = display.ShowStereoGridCrossHairs,
                    ShowExteriorTicks = display.ShowStereoGridExteriorTicks,
                    ShowPerimeterCircle = display.ShowStereoGridPerimeterCircle,
                    TrendLabelMode = ToAPI(display.DirectionLabels)
                },
                Stereonet3DDisplayOptions = new Stereonet3DDisplayOptions()
                {
                    ShowCenterCross = display.ShowStereoGridCenterCross,
                    ShowAxes = display.Stereonet3DShowAxis3D,
                    BackgroundColor = display.BackgroundColor,
                    ShowDirectionalArrows = display.ShowArrow
                }
            };
        }

        // Filters

        private static List<ProtoReference<DataFilter>> ReadDataFilters(DipsLegacyFileReader.DipsFileReader.DipsData fileData)
        {
            // Filters keep the legacy order. The views look up filters by position using FilterID
            // - 1, so this order must not change.
            var dataFilters = new List<ProtoReference<DataFilter>>(fileData.FilterInfo.FilterList.Count);

            // Build name dictionary
            var dataFilterNames = fileData.Sets.SetList.ToDictionary(
                setData => setData.SetID.ToString(),
                setData => string.IsNullOrWhiteSpace(setData.MeanSetPlaneStatisticsUnweighted.Label)
                    ? setData.SetID.ToString()
                    : $"{setData.SetID}:{setData.MeanSetPlaneStatisticsUnweighted.Label}");

            // Set names are keyed by SetID text and read "SetID:Label" when a label exists, e.g.
            // set 2 labelled "Joint" maps "2" to "2:Joint", and plain "2" when the label is blank;
            // duplicate SetIDs make ToDictionary throw before any filter is read. Each filter
            // becomes one DataFilter in its own ProtoReference, and the views later receive these
            // same references.
            foreach (FilterInfo.FilterData filter in fileData.FilterInfo.FilterList)
            {
                // The legacy filter expression is rewritten into a DevExpress filter string. The
                // conversion resolves set references through the names built above, so filters
                // match the renamed set IDs.
                dataFilters.Add(ProtoReference<DataFilter>.Create(new DataFilter()
                {
                    Name = filter.Name,
                    FilterString = LegacyDipsFilterConverter.ConvertToDevExpress(filter.Definition, fileData.GridData, dataFilterNames)
                }));
            }

            // An empty FilterList yields an empty list, and then every FilterID - 1 lookup in the
            // views returns null, so no view has an active filter.
            return dataFilters;
        }

        /// <summary>
        /// Maps a legacy grid column header to a descriptor. It returns null for ID and raw
        /// orientation columns, which cannot be chosen as a symbolic column. Any header not listed
        /// becomes a custom column, numeric or string according to isNumeric.
        /// </summary>
        private static DataDescriptor? GetColumnDataDescriptorFromString(string columnName, bool isNumeric)
        {
            // Each check is an exact, case-sensitive string comparison, so "id" or a header with a
            // trailing space falls through to the custom column at the end.
            if (columnName == "ID")
                return null;

            // Only the Processed orientation columns map to built-in descriptors; the raw
            // orientation inputs cannot be chosen.
            if (columnName == "Orient1" || columnName == "Orient2")
                return null;

            if (columnName == "Processed Trend")
                return ColumnDataDescriptors.Trend;

            if (columnName == "Processed Plunge")
                return ColumnDataDescriptors.Plunge;

            if (columnName == "Processed Dip")
                return ColumnDataDescriptors.Dip;

            if (columnName == "Processed Dip Direction")
                return ColumnDataDescriptors.DipDirection;

            if (columnName == "Processed Strike (Right)")
                return ColumnDataDescriptors.StrikeRight;

            if (columnName == "Processed Strike (Left)")
                return ColumnDataDescriptors.StrikeLeft;

            if (columnName == "Quantity")
                return ColumnDataDescriptors.Quantity;

            // Traverse and Set get built-in descriptors here, unlike ID and orientation columns,
            // so they can drive symbolic settings in a 2D view.
            if (columnName == "Traverse")
                return ColumnDataDescriptors.Traverse;

            if (columnName == "Distance")
                return ColumnDataDescriptors.Distance;

            if (columnName == "X (Easting)")
                return ColumnDataDescriptors.X;

            if (columnName == "Y (Northing)")
                return ColumnDataDescriptors.Y;

            if (columnName == "Z (Elevation)")
                return ColumnDataDescriptors.Z;

            if (columnName == "Persistence")
                return ColumnDataDescriptors.Persistence;

            if (columnName == "Set")
                return ColumnDataDescriptors.Set;

            // Fallback for any other header: the header text becomes the identifier, typed Double
            // when isNumeric is true and String otherwise. For example a header "Spacing" with
            // isNumeric true gives a Double descriptor named "Spacing".
            return new DataDescriptor(new DataIdentifier(columnName), isNumeric ? eDataType.Double : eDataType.String);
        }

        /// <summary>
        /// A column counts as numeric only if it has at least one non-empty cell and every
        /// non-empty cell parses as a double. Empty cells and rows too short to reach the column
        /// are skipped. For example, cells {"1.5", "", "2"} give true, {"1.5", "n/a"} give false,
        /// and a column with only empty cells gives false.
        /// </summary>
        private static bool IsColumnNumeric(DipsLegacyFileReader.Data.GridDataInfo gridData, string columnName)
        {
            // Find the column index for the given column name
            int columnIndex = gridData.ColumnHeaders.IndexOf(columnName);
            // IndexOf matches the first header with exactly this text, so if a header appears
            // twice only its first column is tested.
            if (columnIndex < 0)
            {
                // An unknown header is treated as non-numeric, so callers fall back to string
                // handling.
                return false; // Column not found
            }

            // Check all rows for this column
            int nonEmptyValueCount = 0;
            // The whole grid is scanned, across every traverse, so a column gets the same type in
            // every data set that lists it.
            foreach (var row in gridData.Data)
            {
                // Rows can be ragged; a row too short to reach the column is treated like an empty
                // cell and does not affect the result.
                if (columnIndex < row.Count)
                {
                    string cellValue = row[columnIndex];
                    // IsNullOrEmpty does not treat whitespace as empty, so a cell holding only
                    // spaces is counted and handed to TryParseDouble.
                    if (!string.IsNullOrEmpty(cellValue))
                    {
                        nonEmptyValueCount++;
                        // Stops at the first unparseable cell, so the result does not depend on
                        // how many numeric cells come before it.
                        if (!DipsLegacyFileReader.LegacyParseHelper.TryParseDouble(cellValue, out double _))
                        {
                            return false;
                        }
                    }
                }
            }

            // Column must have at least one non-empty numeric value
            return nonEmptyValueCount > 0;
        }

        /// <summary>
        /// Tells whether a descriptor is one of the built-in numeric columns. Traverse and Set are
        /// absent, so they are not treated as numeric here.
        /// </summary>
        private static bool IsPredefinedNumericColumn(DataDescriptor? columnDescriptor)
        {
            // A null descriptor, as GetColumnDataDescriptorFromString returns for ID and
            // orientation columns, is never numeric.
            if (columnDescriptor == null)
                return false;

            // Each built-in numeric descriptor is compared in turn. A custom Double column built
            // by GetColumnDataDescriptorFromString is not in this list, so it returns false even
            // when its cells are numbers.
            if (columnDescriptor.Value.Equals(ColumnDataDescriptors.Trend) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.Plunge) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.Dip) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.DipDirection) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.StrikeRight) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.StrikeLeft) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.Quantity) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.Distance) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.X) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.Y) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.Z) ||
                columnDescriptor.Value.Equals(ColumnDataDescriptors.Persistence))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds one orientation data set per distinct traverse value in the grid, keyed by that
        /// value. Grid rows whose traverse has no record in the traverse table, or every row when
        /// the grid has no traverse column, form the spot mapping set.
        /// </summary>
        private static void ReadOrientationData(eUnitSystem unitSystem, DipsLegacyFileReader.DipsFileReader.DipsData fileData, out Dictionary<string, ProtoReference<OrientationDataSet>> legacyID2Traverses)
        {
            // Keys are the raw traverse cell values from the grid, or TraverseSpotMappingName when
            // there is no traverse column. The views later enumerate this dictionary to build one
            // traverse visibility per entry, and SetDataToProject turns its values into the
            // project's data set list.
            legacyID2Traverses = new Dictionary<string, ProtoReference<OrientationDataSet>>();

            // One formatter instance is shared by every length unit of every traverse.
            var dataFormatter = unitSystem == eUnitSystem.Metric ? new DataFormatter("m") : new DataFormatter("ft");

            // projectSettings here is the legacy settings block from the file, not the
            // ProjectSettings object built by ReadProjectSettings.
            var projectSettings = fileData.ProjectSettings;
            // Declination is in degrees and is applied to every data set, spot mapping included,
            // in the common settings further down.
            var declination = projectSettings.Declination;
            // Desurveying at mid-points maps to the mid-points option; every other method maps to
            // segment ends.
            var deSurveyingSetting = projectSettings.DesurveyMethod == ProjectSettingsInfo.eDesurveyMethod.DESURVEY_LINEAR_AT_MID ? eDeSurveryOption.LinearAtMidPoints : eDeSurveryOption.LinearAtSegmentEnds;
            // This project-level convention is used only by the spot mapping branch; traverses
            // found in the traverse table take their own Orientation value instead.
            var orientationConvention = ConvertToOrientationConvention(projectSettings.Orientation);

            // Duplicate TraverseIDs in the traverse or collar tables make ToDictionary throw and
            // stop the import. Survey records instead group freely by traverse.
            var traverseName2Traverse = fileData.Traverses.Traverses.ToDictionary(x => x.TraverseID, x => x);
            // A traverse may lack a collar record; the collar lookup below then places it at the
            // origin.
            var traverseName2Collar = fileData.Traverses.Collars.ToDictionary(x => x.TraverseID, x => x);
            // GroupBy keeps records in their original order within each group, so each SurveyList
            // follows the file order of that traverse's surveys.
            var traverseName2SurveyList = fileData.Traverses.Surveys.GroupBy(x => x.TraverseID).ToDictionary(x => x.Key, x => x.ToList());

            // Grid rows are lists of cell strings; every index below is a position in
            // ColumnHeaders and is reused for every row.
            var gridData = fileData.GridData;
            // Each column index is -1 when the column is absent. The optional columns are checked
            // before they are read, but the two orientation columns are read directly.
            var orient1ColumnIndex = gridData.GetOrient1ColumnIndex();
            var orient2ColumnIndex = gridData.GetOrient2ColumnIndex();
            // When the Quantity column is missing, or a cell does not parse, the discontinuity
            // gets a quantity of 1.
            var quantityColumnIndex = gridData.GetQuantityColumnIndex();
            var traverseColumnIndex = gridData.GetTraverseColumnIndex();
            // Distance falls back to 0 when the column is absent or the cell does not parse.
            var distanceColumnIndex = gridData.GetDistanceColumnIndex(); // may be -1
            // X, Y and Z each fall back to 0 on their own, so a row with only X filled becomes (x,
            // 0, 0).
            var xColumnIndex = gridData.GetXColumnIndex();
            var yColumnIndex = gridData.GetYColumnIndex();
            var zColumnIndex = gridData.GetZColumnIndex();
            // Persistence also falls back to 0 when the column is absent or the cell does not
            // parse.
            var persistenceColumnIndex = gridData.GetPersistenceColumnIndex();
            // This query is lazy, so it is re-evaluated each time it is enumerated below. The
            // position of each column in this sequence becomes that column's key in ExtraData, so
            // the custom column list and the row data must both come from this same sequence.
            var extraColumnIndices = gridData.ColumnHeaders
                .Select((x, index) => (x, index))
                .Where(x => !GridDataInfo.PredefinedHeaders.IsPredefinedHeader(x.x))
                .Select(x => x.index);

            // Create a traverse object for each grouping of Trav ID
            var travIDGrouping = traverseColumnIndex >= 0 ? gridData.Data.GroupBy(x => x[traverseColumnIndex]).Select(x => (x.Key, x.ToList())) : [(TraverseSpotMappingName, gridData.Data)];
            // With a traverse column, rows group by exact cell text in first-seen order: cells
            // "T1", "T2", "T1" give T1 with two rows, then T2. Every group whose key is not in the
            // traverse table takes the spot mapping branch, so several data sets can be named
            // "Spot Mapping" while staying distinct by dictionary key. A blank cell forms its own
            // group with an empty key.
            foreach (var (traverseID, traverseData) in travIDGrouping)
            {
                // Create a new DiscTraverse
                var discTraverse = new OrientationDataSet()
                {
                    Name = traverseID,
                    GlobalPosition = new LatLong()
                    {
                        Longitude = 0,
                        Latitude = 0,
                        Elevation = 0
                    },
                    LocalPosition = new Vector3(0, 0, 0),
                    DiscontinuityList = new List<DiscontinuityData>(),
                    DiscontinuityExtraColumns = new CustomColumnCollection(),
                    SurveyList = new List<SurveyData>(),
                    SurveyExtraColumns = new CustomColumnCollection()
                };

                // Only traverse IDs found in the traverse table get a data type, convention,
                // collar and surveys. Any other ID falls through to the spot mapping branch.
                if (traverseName2Traverse.TryGetValue(traverseID, out var traverse))
                {
                    // Configure traverse-level settings from LegacyTraverseData
                    discTraverse.OrientationDataType = ConvertToOrientationDataType(traverse.TraverseType);
                    // DiscontinuityOrientationConvention always keeps the traverse's own
                    // convention, while OrientationConvention below is chosen from the data type.
                    discTraverse.DiscontinuityOrientationConvention = ConvertToOrientationConvention(traverse.Orientation);

                    // Calculate the correct OrientationConvention based on OrientationDataType and DiscontinuityOrientationConvention
                    // Every traverse but planar mapping lies along a line, so its discontinuities
                    // carry a distance.
                    var traverseUsesTrendPlunge = discTraverse.OrientationDataType != eOrientationDataType.PlanarMapping;

                    // The chain covers all seven types that ConvertToOrientationDataType returns,
                    // so OrientationConvention is assigned on every path through this branch.
                    if (discTraverse.OrientationDataType == eOrientationDataType.PlanarMapping)
                    {
                        discTraverse.OrientationConvention = discTraverse.DiscontinuityOrientationConvention;
                    }
                    else if (discTraverse.OrientationDataType == eOrientationDataType.LinearScanline ||
                        discTraverse.OrientationDataType == eOrientationDataType.LinearBoreholeTeleviewer)
                    {
                        // Linear scanline and linear televiewer data are always read as trend and
                        // plunge, whatever the traverse's own convention says.
                        discTraverse.OrientationConvention = eOrientationConvention.TrendPlungeOrientation;
                    }
                    else if (discTraverse.OrientationDataType == eOrientationDataType.LinearBoreholeOrientedCore ||
                        discTraverse.OrientationDataType == eOrientationDataType.Clinorule)
                    {
                        // Oriented core and clinorule data map to Orient123Orientation; the
                        // traverse's three Coord angles are copied into Orient1 to Orient3 just
                        // below.
                        discTraverse.OrientationConvention = eOrientationConvention.Orient123Orientation;
                    }
                    else if (discTraverse.OrientationDataType == eOrientationDataType.CurvedBoreholeOrientedCore)
                    {
                        // Surveys are imported for every matched traverse, but only the two curved
                        // borehole types get a survey-based convention.
                        discTraverse.OrientationConvention = eOrientationConvention.Orient1SurveyDataOrientation;
                    }
                    else if (discTraverse.OrientationDataType == eOrientationDataType.CurvedBoreholeTeleviewer)
                    {
                        discTraverse.OrientationConvention = eOrientationConvention.SurveyDataOrientation;
                    }

                    // Coord1 to Coord3 are in degrees and are copied for every traverse type, even
                    // where the chosen convention does not name them.
                    discTraverse.Orient1 = AngleData.FromDegrees(traverse.Coord1);
                    discTraverse.Orient2 = AngleData.FromDegrees(traverse.Coord2);
                    discTraverse.Orient3 = AngleData.FromDegrees(traverse.Coord3);
                    discTraverse.Comments = traverse.Comment;
                    // The desurvey option is the single project-wide value, the same for every
                    // traverse.
                    discTraverse.DeSurveyOption = deSurveyingSetting;

                    // A traverse without a collar is placed at the origin with zero depth.
                    if (traverseName2Collar.TryGetValue(traverseID, out var collar))
                    {
                        // Collar X, Y and Z become the local position and collar depth becomes
                        // Depth; GlobalPosition keeps the zero latitude, longitude and elevation
                        // from the initialiser.
                        discTraverse.LocalPosition = new Vector3(collar.X, collar.Y, collar.Z);
                        discTraverse.Depth = collar.Depth;
                    }
                    else
                    {
                        discTraverse.LocalPosition = new Vector3(0, 0, 0);
                        discTraverse.Depth = 0;
                    }

                    // Add a comment column for the survey list "extra columns"
                    discTraverse.SurveyExtraColumns.CustomColumns.Add(new FullDataFormat()
                    {
                        Descriptor = new DataDescriptor(new DataIdentifier("Comments"), eDataType.String),
                        Format = new DataFormatter()
                    });

                    // Import survey array
                    if (traverseName2SurveyList.TryGetValue(traverseID, out var surveyList))
                    {
                        // Each comment is stored under key 0, the position of the single Comments
                        // column added to SurveyExtraColumns above; that pairing holds only while
                        // Comments is the only survey extra column.
                        foreach (var record in surveyList)
                        {
                            // The plunge sign follows CBHPlungeNegativeIsDown: with the flag set,
                            // a legacy plunge of -30 is stored as 30 and 30 as -30; with it clear
                            // the value passes unchanged. Trend and distance are never altered.
                            var survey = new SurveyData()
                            {
                                Distance = record.Distance,
                                Orientation = TrendPlunge.FromDegreeTrendPlunge(record.Trend, projectSettings.CBHPlungeNegativeIsDown ? -record.Plunge : record.Plunge),
                                ExtraData = new CustomRowRawData { RawData = new Dictionary<int, string>() { { 0, record.Comment } } }
                            };

                            discTraverse.SurveyList.Add(survey);
                        }
                    }

                    // Add discontinuities

                    foreach (var row in traverseData)
                    {
                        // Rows whose orientation cells do not parse are dropped silently. They do
                        // not count as discontinuities.
                        var discontinuity = CreateDiscontinuity(row, gridData.ColumnHeaders, traverseUsesTrendPlunge);
                        if (discontinuity != null)
                            discTraverse.DiscontinuityList.Add(discontinuity);
                    }
                }
                else
                {
                    // This is the spot mapping. Give it atypical data types and orientation conventions so that the RHR can be applied to the orientations to work out their normal dip and dip direction
                    discTraverse.Name = TraverseSpotMappingName;
                    // Spot mapping uses the project convention instead of a per-traverse one. Its
                    // readings are then treated as direction and dip, with the right-hand rule
                    // applied.
                    discTraverse.OrientationDataType = eOrientationDataType.SpotMapping;
                    // Spot mapping sets no OrientationConvention, Orient1 to Orient3, depth,
                    // desurvey option or surveys, so those keep their defaults, and LocalPosition
                    // stays at the origin from the initialiser.
                    discTraverse.DiscontinuityOrientationConvention = orientationConvention;

                    foreach (var row in traverseData)
                    {
                        // Spot mapping rows go through the same parser as traverse rows, so the
                        // same quantity, distance, position and persistence fallbacks apply.
                        var discontinuity = CreateDiscontinuity(row, gridData.ColumnHeaders, false);
                        if (discontinuity != null)
                            discTraverse.DiscontinuityList.Add(discontinuity);
                    }
                }

                // Configure common settings

                discTraverse.Declination = AngleData.FromDegrees(declination);
                // Every length field is shown in the project unit, metres for Standard and feet
                // otherwise.
                discTraverse.TraverseElevationUnit = dataFormatter;
                discTraverse.TraverseDepthUnit = dataFormatter;
                discTraverse.TraverseXYZUnit = dataFormatter;
                discTraverse.SurveyDistanceUnit = dataFormatter;
                discTraverse.DiscontinuityDistanceUnit = dataFormatter;
                discTraverse.DiscontinuityXYZUnit = dataFormatter;
                // Persistence is treated as a length and uses the same unit as distances and
                // coordinates.
                discTraverse.DiscontinuityPersistenceUnit = dataFormatter;

                // Add extra columns to DiscTraverse
                foreach (var index in extraColumnIndices)
                {
                    // index is the column's position in ColumnHeaders; the key used in ExtraData
                    // is instead the order of enumeration, which CreateDiscontinuity reproduces
                    // with its own counter.
                    var columnName = gridData.ColumnHeaders[index];

                    // Determine if column should be numeric
                    var isNumeric = IsColumnNumeric(gridData, columnName);

                    // Every data set gets the full extra column list, even if none of its rows
                    // fill those columns. The numeric test scans the whole grid each time, so it
                    // runs once per column per data set and gives the same answer each time.
                    discTraverse.DiscontinuityExtraColumns.CustomColumns.Add(new FullDataFormat()
                    {
                        Descriptor = new DataDescriptor(new DataIdentifier(columnName), isNumeric ? eDataType.Double : eDataType.String),
                        Format = new DataFormatter()
                    });
                }

                // Create protoreference
                var traverseRef = ProtoReference<OrientationDataSet>.Create(discTraverse);
                // Add throws on a duplicate key. Grouping guarantees distinct keys within one
                // import.
                legacyID2Traverses.Add(traverseID, traverseRef);

                // Local method to create a discontinuity
                DiscontinuityData? CreateDiscontinuity(List<string> row, List<string> columnHeaders, bool hasDistance)
                {
                    // Try parse the orientation data
                    if (!DipsLegacyFileReader.LegacyParseHelper.TryParseDouble(row[orient1ColumnIndex], out double orient1) ||
                        !DipsLegacyFileReader.LegacyParseHelper.TryParseDouble(row[orient2ColumnIndex], out double orient2))
                    {
                        // Both orientation cells must parse; if either fails the whole row is
                        // dropped, so its quantity, position and extra-column values are not kept
                        // either.
                        return null; // Parsing failed, so return nothing. The row might store the stratigraphy or something else
                    }

                    // We successfully parsed something - create a discontinuity.
                    var currentQuantity = quantityColumnIndex >= 0 ? (LegacyParseHelper.TryParseDouble(row[quantityColumnIndex], out var quantity) ? quantity : 1) : 1;
                    // Nested conditionals: an absent column and an unparseable cell both produce
                    // the fallback, so an unreadable Quantity cell gives 1 and an unreadable
                    // Distance cell gives 0, with no error raised.
                    var currentDistance = distanceColumnIndex >= 0 ? (LegacyParseHelper.TryParseDouble(row[distanceColumnIndex], out var distance) ? distance : 0) : 0;
                    // Each coordinate falls back independently, so a missing Y column still keeps
                    // any parsed X and Z.
                    var currentPosition = new Vector3(
                        xColumnIndex >= 0 ? LegacyParseHelper.TryParseDouble(row[xColumnIndex], out var x) ? x : 0 : 0,
                        yColumnIndex >= 0 ? LegacyParseHelper.TryParseDouble(row[yColumnIndex], out var y) ? y : 0 : 0,
                        zColumnIndex >= 0 ? LegacyParseHelper.TryParseDouble(row[zColumnIndex], out var z) ? z : 0 : 0
                        );
                    var currentPersistence = persistenceColumnIndex >= 0 ? LegacyParseHelper.TryParseDouble(row[persistenceColumnIndex], out var persistence) ? persistence : 0 : 0;

                    // Orientation1 and Orientation2 hold the raw degree values from the row; how
                    // they are read as planes depends on the data set's conventions set above, not
                    // on anything in the row.
                    var disc = new DiscontinuityData()
                    {
                        Orientation1 = AngleData.FromDegrees(orient1),
                        Orientation2 = AngleData.FromDegrees(orient2),
                        Quantity = currentQuantity,
                        Distance = currentDistance,
                        Position = currentPosition,
                        Persistence = currentPersistence,
                        ExtraData = new CustomRowRawData()
                    };

                    // Add values for extra columns
                    int extraIndex = 0;
                    // This enumerates the lazy extraColumnIndices query again for every row.
                    // extraIndex yields keys 0, 1, 2 in the same order as the custom columns added
                    // to DiscontinuityExtraColumns, so key n always belongs to the n-th extra
                    // column. A row too short for a column stores an empty string rather than
                    // skipping the key.
                    foreach (var extraColIndex in extraColumnIndices)
                    {
                        // The raw cell text is kept as-is, even for columns typed as numeric.
                        disc.ExtraData.RawData.Add(extraIndex++, extraColIndex < row.Count ? row[extraColIndex] : string.Empty);
                    }

                    return disc;
                }
            }
        }

        // Orientation convention
        private static eOrientationConvention ConvertToOrientationConvention(ProjectSettingsInfo.eDipsConvention convention)
        {
            // Maps the legacy project convention to the API one. Unknown values throw and stop the
            // import.
            switch (convention)
            {
                // Each legacy convention has exactly one API value; STRIKE_DIPR maps to the
                // right-hand strike convention and STRIKE_DIPL to the left-hand one.
                // ReadProjectSettings calls this before ReadOrientationData does, so an unlisted
                // project value stops the import there.
                case ProjectSettingsInfo.eDipsConvention.CONVENTION_ALPHA_BETA:
                    return eOrientationConvention.AlphaBetaOrientation;
                case ProjectSettingsInfo.eDipsConvention.CONVENTION_DIP_DIPDIRECTION:
                    return eOrientationConvention.DipDipDirectionOrientation;
                case ProjectSettingsInfo.eDipsConvention.CONVENTION_STRIKE_DIPR:
                    return eOrientationConvention.StrikeRightDipOrientation;
                case ProjectSettingsInfo.eDipsConvention.CONVENTION_STRIKE_DIPL:
                    return eOrientationConvention.StrikeLeftDipOrientation;
                case ProjectSettingsInfo.eDipsConvention.CONVENTION_TREND_PLUNGE:
                    return eOrientationConvention.TrendPlungeOrientation;
                default:
                    throw new NotImplementedException("Unknown orientation convention type.");
            }
        }

        // Traverse - Type
        private static eOrientationDataType ConvertToOrientationDataType(TraverseInfo.eTraverseType traverseType)
        {
            // Maps the legacy traverse type to the API data type. The mapped type then decides the
            // orientation convention set in ReadOrientationData.
            switch (traverseType)
            {
                case TraverseInfo.eTraverseType.TRAVERSE_LINEAR:
                    return eOrientationDataType.LinearScanline;
                case TraverseInfo.eTraverseType.TRAVERSE_PLANAR:
                    return eOrientationDataType.PlanarMapping;
                case TraverseInfo.eTraverseType.TRAVERSE_LBH_OC:
                    return eOrientationDataType.LinearBoreholeOrientedCore;
                case TraverseInfo.eTraverseType.TRAVERSE_CLINORULE:
                    return eOrientationDataType.Clinorule;
                case TraverseInfo.eTraverseType.TRAVERSE_LBH_TV:
                    return eOrientationDataType.LinearBoreholeTeleviewer;
                case TraverseInfo.eTraverseType.TRAVERSE_CBH_OC:
                    return eOrientationDataType.CurvedBoreholeOrientedCore;
                case TraverseInfo.eTraverseType.TRAVERSE_CBH_TV:
                    return eOrientationDataType.CurvedBoreholeTeleviewer;
                default:
                    throw new NotImplementedException("Unknown traverse type.");
            }
        }

        // User planes

        private static void ReadUserPlanes(DipsLegacyFileReader.DipsFileReader.DipsData fileData, out List<ProtoReference<PlaneEntityInfo>> userPlanes, out List<PlaneEntityVisibility> options)
        {
            // Both lists are sized to the plane count and filled in the same loop, so entry i of
            // userPlanes and of options describe the same legacy plane.
            userPlanes = new List<ProtoReference<PlaneEntityInfo>>(fileData.UserPlanes.UserPlanesList.Count);
            options = new List<PlaneEntityVisibility>(fileData.UserPlanes.UserPlanesList.Count);

            // A plane's ID is "PlaneID:Label", or just PlaneID when the label is blank, e.g. plane
            // 4 labelled "Bedding" gets "4:Bedding". Trend and plunge are the pole in degrees, and
            // Quantity and Weight are fixed at 1.
            foreach (UserPlaneData userPlane in fileData.UserPlanes.UserPlanesList)
            {
                // Store user plane
                var entityRef = ProtoReference<PlaneEntityInfo>.Create(new PlaneEntityInfo()
                {
                    Color = userPlane.Color,
                    Plane = new Plane()
                    {
                        ID = string.IsNullOrWhiteSpace(userPlane.Label) ? userPlane.PlaneID.ToString() : $"{userPlane.PlaneID}:{userPlane.Label}",
                        Pole = new TrendPlunge()
                        {
                            Trend = AngleData.FromDegrees(userPlane.Trend),
                            Plunge = AngleData.FromDegrees(userPlane.Plunge)
                        },
                        Quantity = 1,
                        Weight = 1
                    }
                });
                // userPlanes keeps the legacy file order and becomes the project's user plane list
                // in SetDataToProject.
                userPlanes.Add(entityRef);
                // Every user plane starts visible, with the legacy per-plane show flags.
                // Lineations keep their order; IsLineationDirectionUp true gives Up and false
                // gives Down. The visibility entry is given the same entityRef stored in
                // userPlanes.
                options.Add(new PlaneEntityVisibility()
                {
                    IsVisible = true,
                    Options = new UserPlaneEntityOptions()
                    {
                        PlaneOptions = new PlaneOptions()
                        {
                            ShowPlane = userPlane.ShowPlane,
                            ShowMarkerTicks = userPlane.ShowMarkerTicks,
                            ShowPole = userPlane.ShowPole,
                            ShowDaylightEnvelope = userPlane.ShowDaylightEnvelope,
                            ShowPoleLabel = userPlane.ShowPoleLabel,
                            ShowPlaneLabel = userPlane.ShowPlaneLabel
                        },
                        ShowLineations = userPlane.ShowLineations,
                        Lineations = userPlane.Lineations.Select(x => new DipsAPI.Lineation() { Angle = AngleData.FromDegrees(x.LineationAngle), Direction = x.IsLineationDirectionUp ? eLineationDirection.Up : eLineationDirection.Down }).ToList()
                    },
                    PlaneEntityReference = entityRef
                });
            }
        }

        // Set windows

        private static void ReadSetWindows(DipsLegacyFileReader.DipsFileReader.DipsData fileData, out Dictionary<int, ProtoReference<SetEntityInfo>> legacyID2Sets, out List<SetWindowEntityVisibility> setWindowOptions, out List<SetEntityVisibility> setOptions)
        {
            // The dictionary and both lists are filled in the same loop, so for each legacy set
            // they hold matching entries. The two visibility lists are later passed, as the same
            // list objects, to every 2D and 3D stereonet view.
            legacyID2Sets = new Dictionary<int, ProtoReference<SetEntityInfo>>(fileData.Sets.SetList.Count);
            setWindowOptions = new List<SetWindowEntityVisibility>(fileData.Sets.SetList.Count);
            setOptions = new List<SetEntityVisibility>(fileData.Sets.SetList.Count);

            foreach (SetData currentSet in fileData.Sets.SetList)
            {
                // Only the first window decides the window type. A set with no windows makes
                // First() throw.
                var setWindow = currentSet.SetWindows.First();
                // Assigned in every non-throwing switch branch below, which lets it be used after
                // the switch.
                SetWindowEntityInfo setEntityInfo;
                // Confidence cone flags come from each set's unweighted statistics, while the
                // custom interval is one value shared by all sets, taken from the Sets section.
                var statisticsSettings = new SetStatisticsSettings()
                {
                    OneStdDev = currentSet.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone1StandardDeviation,
                    TwoStdDev = currentSet.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone2StandardDeviation,
                    ThreeStdDev = currentSet.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone3StandardDeviation,
                    UseCustomInterval = currentSet.MeanSetPlaneStatisticsUnweighted.ShowConfidenceConeCustomInterval,
                    CustomInterval = fileData.Sets.ConfidenceConeCustomInterval
                };

                // Get window type
                switch (setWindow.WindowType)
                {
                    // Only the first window's plunge and colour are read, so any second circular
                    // window is ignored. The stored center is fixed; only the cone angle carries
                    // legacy data.
                    case SetData.eWindowType.CIRCULAR_WINDOW:
                        {
                            // Cast window
                            var circularWindow = (SetData.CircularSetWindow)setWindow;

                            // A circular window is stored as a cone around the vertical, at trend
                            // 0 and plunge 90°. Its angle is 90° minus the legacy plunge, so a
                            // plunge of 60° gives a 30° cone.
                            setEntityInfo = new SetWindowEntityInfo()
                            {
                                Color = circularWindow.Color,
                                SetWindowType = eSetWindowType.Circular,
                                CircularSetWindow = new CircularWindow()
                                {
                                    ID = string.IsNullOrWhiteSpace(currentSet.MeanSetPlaneStatisticsUnweighted.Label) ? currentSet.SetID.ToString() : $"{currentSet.SetID}:{currentSet.MeanSetPlaneStatisticsUnweighted.Label}",
                                    Center = new TrendPlunge()
                                    {
                                        Trend = AngleData.FromRadians(0),
                                        Plunge = AngleData.FromRadians(Math.PI / 2)
                                    },
                                    ConeAngle = AngleData.FromRadians((Math.PI / 2) - DipsData.DipsUtility.DegreeToRadian(circularWindow.Plunge))
                                },
                                StatisticsSettings = statisticsSettings
                            };

                            break;
                        }
                    // A curved window is reduced to two corners. With one window both come from
                    // it; with exactly two the corners span both windows; with three or more only
                    // the first window is used.
                    case SetData.eWindowType.CURVED_WINDOW:
                        {
                            var curvedWindow = (SetData.CurvedSetWindow)setWindow;

                            // These are radian bearings from the DipsData library, separate from
                            // the API TrendPlunge used in the output.
                            DipsData.BearingData.TrendPlunge firstCorner;
                            DipsData.BearingData.TrendPlunge secondCorner;

                            // With two curved windows, the second corner comes from the second
                            // window's second point, reversed in direction. This joins the two
                            // halves into one window across the perimeter.
                            if (currentSet.SetWindows.Count == 2)
                            {
                                // The second window must also be curved: the explicit cast throws
                                // InvalidCastException otherwise, and the import stops.
                                var curvedWindow2 = (SetData.CurvedSetWindow)currentSet.SetWindows[1];

                                // Legacy degrees are converted to radians for the DipsData bearing
                                // type, and the radians pass back through AngleData.FromRadians
                                // below.
                                firstCorner = new DipsData.BearingData.TrendPlunge(DipsData.DipsUtility.DegreeToRadian(curvedWindow.Trend1), DipsData.DipsUtility.DegreeToRadian(curvedWindow.Plunge1));
                                // ReverseDirection flips the bearing to the opposite direction, so
                                // the corner lies on the far side of the net from the raw reading.
                                secondCorner = new DipsData.BearingData.TrendPlunge(DipsData.DipsUtility.DegreeToRadian(curvedWindow2.Trend2), DipsData.DipsUtility.DegreeToRadian(curvedWindow2.Plunge2)).ReverseDirection();
                            }
                            else
                            {
                                firstCorner = new DipsData.BearingData.TrendPlunge(DipsData.DipsUtility.DegreeToRadian(curvedWindow.Trend1), DipsData.DipsUtility.DegreeToRadian(curvedWindow.Plunge1));
                                secondCorner = new DipsData.BearingData.TrendPlunge(DipsData.DipsUtility.DegreeToRadian(curvedWindow.Trend2), DipsData.DipsUtility.DegreeToRadian(curvedWindow.Plunge2));
                            }

                            // Corner values go into the output without range adjustment, unlike
                            // freehand points, which pass through CleanPolygonPoints.
                            setEntityInfo = new SetWindowEntityInfo()
                            {
                                Color = curvedWindow.Color,
                                SetWindowType = eSetWindowType.Curved,
                                CurvedSetWindow = new CurvedWindow()
                                {
                                    ID = string.IsNullOrWhiteSpace(currentSet.MeanSetPlaneStatisticsUnweighted.Label) ? currentSet.SetID.ToString() : $"{currentSet.SetID}:{currentSet.MeanSetPlaneStatisticsUnweighted.Label}",
                                    FirstCorner = new TrendPlunge()
                                    {
                                        Trend = AngleData.FromRadians(firstCorner.Trend),
                                        Plunge = AngleData.FromRadians(firstCorner.Plunge)
                                    },
                                    SecondCorner = new TrendPlunge()
                                    {
                                        Trend = AngleData.FromRadians(secondCorner.Trend),
                                        Plunge = AngleData.FromRadians(secondCorner.Plunge)
                                    }
                                },
                                StatisticsSettings = statisticsSettings
                            };

                            break;
                        }
                    // Freehand windows always become wrapped freehand windows. A single window
                    // gets an empty, unwrapped secondary window.
                    case SetData.eWindowType.FREEHAND_WINDOW:
                        {
                            // Each legacy point is a (trend, plunge) pair in degrees.
                            // CleanPolygonPoints brings each into range and drops exact repeats,
                            // so the output polygon can have fewer points than the file.
                            var freehandWindow = (SetData.FreehandSetWindow)setWindow;

                            var primaryWindow = new FreehandWindow()
                            {
                                Polygon = CleanPolygonPoints(freehandWindow.Points.Select(x => new TrendPlunge()
                                {
                                    Trend = AngleData.FromDegrees(x.Item1),
                                    Plunge = AngleData.FromDegrees(x.Item2)
                                })),
                                IsWrapped = freehandWindow.Wrapped
                            };
                            FreehandWindow secondaryWindow;

                            // As with curved windows, a second freehand window is used only when
                            // there are exactly two, and it must also be freehand for the cast to
                            // succeed.
                            if (currentSet.SetWindows.Count == 2)
                            {
                                var freehandWindow2 = (SetData.FreehandSetWindow)currentSet.SetWindows[1];
                                secondaryWindow = new FreehandWindow()
                                {
                                    Polygon = CleanPolygonPoints(freehandWindow2.Points.Select(x => new TrendPlunge()
                                    {
                                        Trend = AngleData.FromDegrees(x.Item1),
                                        Plunge = AngleData.FromDegrees(x.Item2)
                                    })),
                                    IsWrapped = freehandWindow2.Wrapped
                                };
                            }
                            else
                            {
                                secondaryWindow = new FreehandWindow()
                                {
                                    Polygon = new List<TrendPlunge>(),
                                    IsWrapped = false
                                };
                            }

                            // Colour comes from the first freehand window; a second window's
                            // colour is not read.
                            setEntityInfo = new SetWindowEntityInfo()
                            {
                                Color = freehandWindow.Color,
                                SetWindowType = eSetWindowType.WrappedFreehand,
                                WrappedFreehandSetWindow = new WrappedFreehandWindow()
                                {
                                    ID = string.IsNullOrWhiteSpace(currentSet.MeanSetPlaneStatisticsUnweighted.Label) ? currentSet.SetID.ToString() : $"{currentSet.SetID}:{currentSet.MeanSetPlaneStatisticsUnweighted.Label}",
                                    PrimaryWindow = primaryWindow,
                                    SecondaryWindow = secondaryWindow
                                },
                                StatisticsSettings = statisticsSettings
                            };

                            break;
                        }
                    default:
                        throw new NotImplementedException("Unknown set window type.");
                }

                // A set's ID uses the same "SetID:Label" form as its window and the filter names,
                // so filters and windows refer to matching names.
                var setInfoRef = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo()
                {
                    ID = string.IsNullOrWhiteSpace(currentSet.MeanSetPlaneStatisticsUnweighted.Label) ? currentSet.SetID.ToString() : $"{currentSet.SetID}:{currentSet.MeanSetPlaneStatisticsUnweighted.Label}",
                    Color = currentSet.MeanSetPlaneStatisticsUnweighted.Color,
                    SetWindowEntityInfo = setEntityInfo
                });
                // A duplicate SetID throws here. The filter name map built earlier would also have
                // thrown on it.
                legacyID2Sets.Add(currentSet.SetID, setInfoRef);

                // Every set window starts visible; hiding per view is left to each view's
                // ShowSetWindows group flag.
                setWindowOptions.Add(new SetWindowEntityVisibility()
                {
                    IsVisible = true,
                    SetEntityReference = setInfoRef
                });

                // Mean set plane options mirror the user plane ones and add confidence and
                // variability cone flags and colours, all from the unweighted statistics.
                setOptions.Add(new SetEntityVisibility()
                {
                    IsVisible = true,
                    Options = new SetEntityOptions()
                    {
                        PlaneOptions = new PlaneOptions()
                        {
                            ShowPlane = currentSet.MeanSetPlaneStatisticsUnweighted.ShowPlane,
                            ShowMarkerTicks = currentSet.MeanSetPlaneStatisticsUnweighted.ShowMarkerTicks,
                            ShowPole = currentSet.MeanSetPlaneStatisticsUnweighted.ShowPole,
                            ShowDaylightEnvelope = currentSet.MeanSetPlaneStatisticsUnweighted.ShowDaylightEnvelope,
                            ShowPoleLabel = currentSet.MeanSetPlaneStatisticsUnweighted.ShowPoleLabel,
                            ShowPlaneLabel = currentSet.MeanSetPlaneStatisticsUnweighted.ShowPlaneLabel,
                        },
                        ShowConfidenceCones = currentSet.MeanSetPlaneStatisticsUnweighted.ShowConfidenceCone,
                        ConfidenceConeColor = currentSet.MeanSetPlaneStatisticsUnweighted.ConfidenceConeColor,
                        ShowVariabilityCones = currentSet.MeanSetPlaneStatisticsUnweighted.ShowVariabilityCone,
                        VariabilityConeColor = currentSet.MeanSetPlaneStatisticsUnweighted.VariabilityConeColor
                    },
                    SetEntityReference = setInfoRef
                });
            }
        }

        // Fold Analyses

        private static void ReadFoldWindows(
            DipsLegacyFileReader.DipsFileReader.DipsData fileData,
            out Dictionary<int, ProtoReference<FoldEntityInfo>> legacyID2Folds,
            out List<Func<string, FoldWindowEntityVisibility>> viewID2FoldWindowOptions,
            out List<Func<string, FoldEntityVisibility>> viewID2FoldOptions)
        {
            // Folds are stored among the legacy tools; OfType picks them out by runtime type and
            // keeps their file order.
            var folds = fileData.Tools.ToolList.OfType<FoldAnalysisData>().ToList();
            // Keyed by FoldID; a repeated FoldID makes Add throw below and stops the import.
            legacyID2Folds = new Dictionary<int, ProtoReference<FoldEntityInfo>>(folds.Count);
            // These lists hold functions of a view GUID rather than visibility objects, because
            // whether a fold shows depends on which view asks. Each view calls every function once
            // with its own GUID.
            viewID2FoldWindowOptions = new List<Func<string, FoldWindowEntityVisibility>>(folds.Count);
            viewID2FoldOptions = new List<Func<string, FoldEntityVisibility>>(folds.Count);

            // Iterate through fold entity info objects

            foreach (var foldData in folds)
            {
                // The fold outline becomes the primary half of a wrapped freehand window, never
                // wrapped, with an empty secondary half. Its ID is the FoldID text alone, with no
                // label.
                var foldWindow = new FoldWindowEntityInfo()
                {
                    Color = foldData.Color,
                    WrappedFreehandFoldWindow = new WrappedFreehandWindow()
                    {
                        ID = foldData.FoldID.ToString(),
                        PrimaryWindow = new FreehandWindow()
                        {
                            Polygon = CleanPolygonPoints(foldData.Points.Select(x => new TrendPlunge()
                            {
                                Trend = AngleData.FromDegrees(x.Item1),
                                Plunge = AngleData.FromDegrees(x.Item2)
                            })),
                            IsWrapped = false
                        },
                        SecondaryWindow = new FreehandWindow()
                        {
                            Polygon = new List<TrendPlunge>(),
                            IsWrapped = false
                        }
                    }
                };

                // The two closures below capture foldData and this reference, so each call builds
                // a new visibility object pointing at the same fold entity. Window rule: a fold
                // with a blank ViewID uses its ShowWindow flag in every view; an assigned fold
                // shows only in the view whose GUID equals ViewID, so a fold assigned to view A is
                // visible in A and hidden in B.
                var foldEntityInfoRef = ProtoReference<FoldEntityInfo>.Create(new FoldEntityInfo()
                {
                    ID = foldData.FoldID.ToString(),
                    Color = foldData.Color,
                    FoldWindowEntityInfo = foldWindow
                });

                // Add fold to dictionary
                legacyID2Folds.Add(foldData.FoldID, foldEntityInfoRef);

                // Assign options
                viewID2FoldWindowOptions.Add(viewID => new FoldWindowEntityVisibility()
                {
                    IsVisible = string.IsNullOrWhiteSpace(foldData.ViewID) ? foldData.ShowWindow : viewID == foldData.ViewID,
                    FoldEntityReference = foldEntityInfoRef
                });

                // The fold plane is shown in every view when unassigned, and otherwise only in its
                // own view. This differs from the window rule above, which consults ShowWindow.
                viewID2FoldOptions.Add(viewID => new FoldEntityVisibility()
                {
                    IsVisible = string.IsNullOrWhiteSpace(foldData.ViewID) || viewID == foldData.ViewID,
                    Options = new FoldEntityOptions()
                    {
                        ShowMarkerTicks = false,
                        ShowPlane = true,
                        ShowPlaneLabel = true,
                        ShowPole = true,
                        ShowPoleLabel = true
                    },
                    FoldEntityReference = foldEntityInfoRef
                });
            }
        }

        /// <summary>
        /// The annotative tools do not have their source as being user-facing tools; as a result, they are static collections in each view. 
        /// Since this approach copies, instead of references, their shared data, there is no need to create an extra dictionary at this level.
        /// </summary>
        private static void ReadTools(
            DipsLegacyFileReader.DipsFileReader.DipsData fileData,
            out Func<string, List<ConeToolEntityInfo>> coneTools,
            out Func<string, List<TrendLineToolEntityInfo>> trendLineTools,
            out Func<string, List<PitchGridToolEntityInfo>> pitchGridTools,
            out Func<string, List<TextToolEntityInfo>> textTools,
            out Func<string, List<ArrowToolEntityInfo>> arrowTools,
            out Func<string, List<LineToolEntityInfo>> lineTools,
            out Func<string, List<PolylineToolEntityInfo>> polylineTools,
            out Func<string, List<PolygonToolEntityInfo>> polygonTools,
            out Func<string, List<RectangleToolEntityInfo>> rectangleTools,
            out Func<string, List<EllipseToolEntityInfo>> ellipseTools,
            out Func<string, List<MeasureAngleToolEntityInfo>> measureAngleTools,
            out Func<string, List<LineIntersectionCalculatorToolEntityInfo>> lineIntersectionTools,
            out Func<string, List<PlaneIntersectionCalculatorToolEntityInfo>> planeIntersectionTools)
        {
            // Each function filters the tool list on every call and builds new entity objects.
            // Views therefore never share tool instances. A tool with a blank view ID appears in
            // every view.
            coneTools = viewID =>
            {
                // A cone is rebuilt from its center trend and plunge and its cone angle, all in
                // degrees; every returned tool is visible and gets the fixed name "Cone".
                var legacyTools = fileData.Tools.ToolList.OfType<ConeData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<ConeToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new ConeToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Cone",
                        Color = legacyTool.Color,
                        Cone = new Cone()
                        {
                            Center = TrendPlunge.FromDegreeTrendPlunge(legacyTool.Trend, legacyTool.Plunge),
                            ConeAngle = AngleData.FromDegrees(legacyTool.ConeAngle)
                        }
                    });
                }

                // Returns an empty list, never null, when no tool matches, so each view's tool
                // collections are always set.
                return apiTools;
            };

            // The closures below follow the same filter-then-convert pattern; only the legacy type
            // and the fields copied differ.
            trendLineTools = viewID =>
            {
                // Only the trend angle is read for a trend line.
                var legacyTools = fileData.Tools.ToolList.OfType<TrendLineData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<TrendLineToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new TrendLineToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Trend Line",
                        Color = legacyTool.Color,
                        Trend = AngleData.FromDegrees(legacyTool.Trend)
                    });
                }

                return apiTools;
            };

            pitchGridTools = viewID =>
            {
                // A pitch grid is placed by its pole trend and plunge in degrees.
                var legacyTools = fileData.Tools.ToolList.OfType<PitchGridData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<PitchGridToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new PitchGridToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Pitch Grid",
                        Color = legacyTool.Color,
                        Pole = TrendPlunge.FromDegreeTrendPlunge(legacyTool.Trend, legacyTool.Plunge)
                    });
                }

                return apiTools;
            };

            textTools = viewID =>
            {
                var legacyTools = fileData.Tools.ToolList.OfType<TextData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<TextToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    // Compute preliminary bounding box as max length string
                    var maxStringLength = legacyTool.TextLines.Max(t => t.Length);
                    // Max over TextLines throws on an empty list, so a text tool needs at least
                    // one line of text.
                    var lineCount = legacyTool.TextLines.Count;

                    // Example: X = 5000, Y = 2000, a longest line of 10 characters and 2 lines
                    // give anchor X = 0.5 + 10 × 0.0111 = 0.611 and Y = 0.2 − 2 × 0.03 = 0.14.
                    // Fill applies only when ShowFill is set and FillOpacity is above zero, and
                    // the fill colour is always white; a line width of 40 becomes 2.
                    apiTools.Add(new TextToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Text",
                        LineFormat = new LineFormat()
                        {
                            LineWidth = (int)(legacyTool.LineWidth * LINE_WIDTH_SCALE),
                            LineColor = legacyTool.Color
                        },
                        FillFormat = new FillFormat()
                        {
                            ApplyFill = legacyTool.ShowFill && legacyTool.FillOpacity > 0.0,
                            FillColor = Color.White
                        },
                        TextFormat = new TextFormat()
                        {
                            FontName = "Arial",
                            FontSize = 8, // legacyTool.FontSize may be 10000; assign a size relative to logical space
                            TextColor = legacyTool.Color,
                            TextHorizontalAlignment = ToAPI(legacyTool.Alignment)
                        },
                        AnchorPoint = new AnchorPoint()
                        {
                            CoordinateOption = eAnchorCoordinateOption.Logical,
                            LogicalPoint = new Vector2D()
                            {
                                X = legacyTool.X * LOGICAL_SCALE + maxStringLength * 0.0111, // Shift text right by half the width to make up for DIPS left alignment
                                Y = legacyTool.Y * LOGICAL_SCALE - lineCount * 0.03 // Shift text up to make up for the single-line shift down
                            }
                        },
                        AutogeneratedText = string.Join("\n", legacyTool.TextLines),
                        Text = string.Join("\n", legacyTool.TextLines)
                    });
                }

                return apiTools;
            };

            arrowTools = viewID =>
            {
                // The head is a spherical anchor from HeadTrend and HeadPlunge in degrees, while
                // the tail is a logical point, e.g. TailX 2500 becomes 0.25.
                var legacyTools = fileData.Tools.ToolList.OfType<ArrowData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<ArrowToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new ArrowToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Arrow",
                        LineFormat = new LineFormat()
                        {
                            LineWidth = (int)(legacyTool.LineWidth * LINE_WIDTH_SCALE),
                            LineColor = legacyTool.Color
                        },
                        AnchorPoint = new AnchorPoint()
                        {
                            CoordinateOption = eAnchorCoordinateOption.Spherical,
                            SphericalPoint = TrendPlunge.FromDegreeTrendPlunge(legacyTool.HeadTrend, legacyTool.HeadPlunge)
                        },
                        AnchorPointSecondary = new AnchorPoint()
                        {
                            CoordinateOption = eAnchorCoordinateOption.Logical,
                            LogicalPoint = new Vector2D()
                            {
                                X = legacyTool.TailX * LOGICAL_SCALE,
                                Y = legacyTool.TailY * LOGICAL_SCALE
                            }
                        },
                        // Never show the arrowhead on the tail
                        ShowArrow = true,
                        ShowArrowSecondary = false
                    });
                }

                return apiTools;
            };

            lineTools = viewID =>
            {
                // Both ends are logical points; (X1, Y1) = (1000, 9000) becomes (0.1, 0.9).
                var legacyTools = fileData.Tools.ToolList.OfType<LineSegmentData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<LineToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new LineToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Line",
                        LineFormat = new LineFormat()
                        {
                            LineWidth = (int)(legacyTool.LineWidth * LINE_WIDTH_SCALE),
                            LineColor = legacyTool.Color
                        },
                        AnchorPoint = new AnchorPoint()
                        {
                            CoordinateOption = eAnchorCoordinateOption.Logical,
                            LogicalPoint = new Vector2D()
                            {
                                X = legacyTool.X1 * LOGICAL_SCALE,
                                Y = legacyTool.Y1 * LOGICAL_SCALE
                            }
                        },
                        AnchorPointSecondary = new AnchorPoint()
                        {
                            CoordinateOption = eAnchorCoordinateOption.Logical,
                            LogicalPoint = new Vector2D()
                            {
                                X = legacyTool.X2 * LOGICAL_SCALE,
                                Y = legacyTool.Y2 * LOGICAL_SCALE
                            }
                        }
                    });
                }

                return apiTools;
            };

            polylineTools = viewID =>
            {
                // Points keep their order and any repeats, unlike window polygons, which go
                // through CleanPolygonPoints.
                var legacyTools = fileData.Tools.ToolList.OfType<PolylineData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<PolylineToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new PolylineToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Polyline",
                        LineFormat = new LineFormat()
                        {
                            LineWidth = (int)(legacyTool.LineWidth * LINE_WIDTH_SCALE),
                            LineColor = legacyTool.Color
                        },
                        Points = legacyTool.Points.Select(x => new Vector2D()
                        {
                            X = x.Item1 * LOGICAL_SCALE,
                            Y = x.Item2 * LOGICAL_SCALE
                        }).ToList()
                    });
                }

                return apiTools;
            };

            polygonTools = viewID =>
            {
                // Fill here depends only on FillOpacity being above zero, with no ShowFill check,
                // and the fill colour is always white.
                var legacyTools = fileData.Tools.ToolList.OfType<PolygonData>()
                    .Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID)
                    .ToList();
                var apiTools = new List<PolygonToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new PolygonToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Polygon",
                        LineFormat = new LineFormat()
                        {
                            LineWidth = (int)(legacyTool.LineWidth * LINE_WIDTH_SCALE),
                            LineColor = legacyTool.Color
                        },
                        FillFormat = new FillFormat()
                        {
                            ApplyFill = legacyTool.FillOpacity > 0.0,
                            FillColor = Color.White
                        },
                        Points = legacyTool.Points.Select(x => new Vector2D()
                        {
                            X = x.Item1 * LOGICAL_SCALE,
                            Y = x.Item2 * LOGICAL_SCALE
                        }).ToList()
                    });
                }

                return apiTools;
            };

            rectangleTools = viewID =>
            {
                // LengthX and LengthY act as half-extents: center (5000, 5000) with lengths (1000,
                // 500) gives corners (0.4, 0.45) and (0.6, 0.55).
                var legacyTools = fileData.Tools.ToolList
                    .OfType<RectangleData>().Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID).ToList();
                var apiTools = new List<RectangleToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new RectangleToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Rectangle",
                        LineFormat = new LineFormat()
                        {
                            LineWidth = (int)(legacyTool.LineWidth * LINE_WIDTH_SCALE),
                            LineColor = legacyTool.Color
                        },
                        FillFormat = new FillFormat()
                        {
                            ApplyFill = legacyTool.FillOpacity > 0.0,
                            FillColor = Color.White
                        },
                        FirstCorner = new Vector2D()
                        {
                            X = (legacyTool.CenterX - legacyTool.LengthX) * LOGICAL_SCALE,
                            Y = (legacyTool.CenterY - legacyTool.LengthY) * LOGICAL_SCALE
                        },
                        SecondCorner = new Vector2D()
                        {
                            X = (legacyTool.CenterX + legacyTool.LengthX) * LOGICAL_SCALE,
                            Y = (legacyTool.CenterY + legacyTool.LengthY) * LOGICAL_SCALE
                        }
                    });
                }

                return apiTools;
            };

            ellipseTools = viewID =>
            {
                // The bounding corners are the center plus and minus each radius, the same
                // arithmetic as the rectangle above.
                var legacyTools = fileData.Tools.ToolList
                    .OfType<EllipseData>().Where(x => string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID).ToList();
                var apiTools = new List<EllipseToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new EllipseToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "ellipse",
                        LineFormat = new LineFormat()
                        {
                            LineWidth = (int)(legacyTool.LineWidth * LINE_WIDTH_SCALE),
                            LineColor = legacyTool.Color
                        },
                        FillFormat = new FillFormat()
                        {
                            ApplyFill = legacyTool.FillOpacity > 0.0,
                            FillColor = Color.White
                        },
                        FirstCorner = new Vector2D()
                        {
                            X = (legacyTool.CenterX - legacyTool.RadiusX) * LOGICAL_SCALE,
                            Y = (legacyTool.CenterY - legacyTool.RadiusY) * LOGICAL_SCALE
                        },
                        SecondCorner = new Vector2D()
                        {
                            X = (legacyTool.CenterX + legacyTool.RadiusX) * LOGICAL_SCALE,
                            Y = (legacyTool.CenterY + legacyTool.RadiusY) * LOGICAL_SCALE
                        }
                    });
                }

                return apiTools;
            };

            // Always empty, so legacy measurement tools are not imported.
            measureAngleTools = viewID =>
            {
                // Measurement tools are one tool in DAT but two in DIPS 7
                return new List<MeasureAngleToolEntityInfo>();
            };

            lineIntersectionTools = viewID =>
            {
                // Intersection calculators share one legacy type. The Type field splits them into
                // line and plane tools, so each tool lands in exactly one list.
                var legacyTools = fileData.Tools.ToolList.OfType<IntersectionCalculatorData>()
                    .Where(x => x.Type == IntersectionCalculatorData.eIntersectionCalculatorType.LINE_FROM_TWO_PLANES && (string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID))
                    .ToList();
                var apiTools = new List<LineIntersectionCalculatorToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new LineIntersectionCalculatorToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Line Intersection Calculator",
                        Color = legacyTool.Color,
                        Pole1 = TrendPlunge.FromDegreeTrendPlunge(legacyTool.Trend1, legacyTool.Plunge1),
                        Pole2 = TrendPlunge.FromDegreeTrendPlunge(legacyTool.Trend2, legacyTool.Plunge2)
                    });
                }

                return apiTools;
            };

            planeIntersectionTools = viewID =>
            {
                // Plane calculators take the PLANE_FROM_TWO_LINES type; a calculator with any
                // other Type value appears in neither list.
                var legacyTools = fileData.Tools.ToolList.OfType<IntersectionCalculatorData>()
                    .Where(x => x.Type == IntersectionCalculatorData.eIntersectionCalculatorType.PLANE_FROM_TWO_LINES && (string.IsNullOrWhiteSpace(x.ViewID) || viewID == x.ViewID))
                    .ToList();
                var apiTools = new List<PlaneIntersectionCalculatorToolEntityInfo>(legacyTools.Count);
                foreach (var legacyTool in legacyTools)
                {
                    apiTools.Add(new PlaneIntersectionCalculatorToolEntityInfo()
                    {
                        IsVisible = true,
                        Name = "Plane Intersection Calculator",
                        Color = legacyTool.Color,
                        Pole1 = TrendPlunge.FromDegreeTrendPlunge(legacyTool.Trend1, legacyTool.Plunge1),
                        Pole2 = TrendPlunge.FromDegreeTrendPlunge(legacyTool.Trend2, legacyTool.Plunge2)
                    });
                }

                return apiTools;
            };
        }

        /// <summary>
        /// Walks the view list once, routing each entry by type and mode to the grid filter, a 2D
        /// stereonet, a rosette or a 3D stereonet. It receives every shared collection built in
        /// SetDataToProject and passes each view reader only what that view kind uses.
        /// </summary>
        private static void ReadViews(
                DipsLegacyFileReader.DipsFileReader.DipsData fileData,
                Dictionary<int, ProtoReference<SetEntityInfo>> legacyID2Sets,
                Dictionary<string, ProtoReference<OrientationDataSet>> legacyID2Traverses,
                List<SetWindowEntityVisibility> setWindowEntityVisibilities,
                List<SetEntityVisibility> meanSetPlaneEntityVisibilities,
                List<PlaneEntityVisibility> userPlaneEntityVisibilities,
                List<Func<string, FoldWindowEntityVisibility>> viewID2FoldWindowEntityVisibilities,
                List<Func<string, FoldEntityVisibility>> viewID2FoldPlaneEntityVisibilities,
                List<ProtoReference<DataFilter>> dataFilters,
                Func<string, List<ConeToolEntityInfo>> coneTools,
                Func<string, List<TrendLineToolEntityInfo>> trendLineTools,
                Func<string, List<PitchGridToolEntityInfo>> pitchGridTools,
                Func<string, List<TextToolEntityInfo>> textTools,
                Func<string, List<ArrowToolEntityInfo>> arrowTools,
                Func<string, List<LineToolEntityInfo>> lineTools,
                Func<string, List<PolylineToolEntityInfo>> polylineTools,
                Func<string, List<PolygonToolEntityInfo>> polygonTools,
                Func<string, List<RectangleToolEntityInfo>> rectangleTools,
                Func<string, List<EllipseToolEntityInfo>> ellipseTools,
                Func<string, List<MeasureAngleToolEntityInfo>> measureAngleTools,
                Func<string, List<LineIntersectionCalculatorToolEntityInfo>> lineIntersectionTools,
                Func<string, List<PlaneIntersectionCalculatorToolEntityInfo>> planeIntersectionTools,
                out ProtoReference<DataFilter>? poleDataGridViewActiveFilter,
                out IList<ProtoReference<Stereonet2DView>> stereonet2DViews,
                out IList<ProtoReference<Stereonet3DView>> stereonet3DViews,
                out IList<ProtoReference<RosetteView>> rosetteViews)
        {
            // Stays null unless the file has a pole data grid view.
            poleDataGridViewActiveFilter = null;
            // The output lists start empty, so a file with only grid data views gives three empty
            // lists rather than null.
            stereonet2DViews = new List<ProtoReference<Stereonet2DView>>();
            stereonet3DViews = new List<ProtoReference<Stereonet3DView>>();
            rosetteViews = new List<ProtoReference<RosetteView>>();

            // Views are built in file order, and the output lists keep that order.
            foreach (StereonetViewSettings viewSettings in fileData.ViewSettings.StereonetViewList)
            {
                var currentView = viewSettings;

                switch (currentView.Type)
                {
                    // FilterID 2 picks the second filter; FilterID 0 gives index -1, for which
                    // ElementAtOrDefault returns null, meaning no filter. If several grid data
                    // views exist, each overwrites the value, so the last one wins.
                    case ViewSettingsInfo.eViewType.GRID_DATA_VIEW:
                        // The pole data grid view takes the filter assigned to it, if any
                        poleDataGridViewActiveFilter = dataFilters.ElementAtOrDefault(currentView.FilterID - 1);
                        break;
                    case ViewSettingsInfo.eViewType.STEREONET2D_PLOT_VIEW:
                        // Pole and dip modes become 2D stereonets and rosette mode becomes a
                        // rosette view. A stereonet in any other mode is skipped without error.
                        if (currentView.Display.StereonetMode == StereonetViewSettings.DisplayOptions.eStereonetMode.POLE || currentView.Display.StereonetMode == StereonetViewSettings.DisplayOptions.eStereonetMode.DIP)
                        {
                            // The 2D reader also receives the file-wide kinematic data, for the
                            // slope plane, and the grid, for choosing the symbolic column.
                            var stereonet2DView = ReadStereonet2DView(legacyID2Sets, legacyID2Traverses, setWindowEntityVisibilities, meanSetPlaneEntityVisibilities,
                                userPlaneEntityVisibilities, viewID2FoldWindowEntityVisibilities, viewID2FoldPlaneEntityVisibilities, dataFilters,
                                coneTools, trendLineTools, pitchGridTools, textTools, arrowTools, lineTools, polylineTools, polygonTools, rectangleTools, ellipseTools, measureAngleTools,
                                lineIntersectionTools, planeIntersectionTools,
                                fileData.Kinematic, currentView, fileData.GridData);
                            // Each view is wrapped and appended on its own, so 2D views keep their
                            // relative file order even when rosette or grid entries sit between
                            // them.
                            stereonet2DViews.Add(ProtoReference<Stereonet2DView>.Create(stereonet2DView));
                        }
                        else if (currentView.Display.StereonetMode == StereonetViewSettings.DisplayOptions.eStereonetMode.ROSETTE)
                        {
                            // A rosette view receives only user planes, filters and tools; sets,
                            // traverses and folds are not passed.
                            var rosetteView = ReadRosetteView(userPlaneEntityVisibilities, dataFilters, coneTools, trendLineTools, pitchGridTools, textTools, arrowTools, lineTools,
                                polylineTools, polygonTools, rectangleTools, ellipseTools, measureAngleTools,
                                lineIntersectionTools, planeIntersectionTools,
                                currentView);
                            rosetteViews.Add(ProtoReference<RosetteView>.Create(rosetteView));
                        }
                        break;
                    // 3D entries are not split by mode; every one becomes a 3D view.
                    case ViewSettingsInfo.eViewType.STEREONET3D_PLOT_VIEW:
                        var stereonet3DView = ReadStereonet3DView(legacyID2Sets, legacyID2Traverses, setWindowEntityVisibilities, meanSetPlaneEntityVisibilities,
                            userPlaneEntityVisibilities, viewID2FoldWindowEntityVisibilities, viewID2FoldPlaneEntityVisibilities, dataFilters,
                            currentView);
                        stereonet3DViews.Add(ProtoReference<Stereonet3DView>.Create(stereonet3DView));
                        break;
                    default:
                        // Any other view type throws and stops the import.
                        throw new NotImplementedException();
                }
            }
        }

        /// <summary>
        /// Builds one 2D stereonet view. The view shares the set, user-plane and traverse
        /// visibility lists with other views, and gets its own fold visibilities and tools for its
        /// GUID.
        /// </summary>
        private static Stereonet2DView ReadStereonet2DView(
            Dictionary<int, ProtoReference<SetEntityInfo>> legacyID2Sets,
            Dictionary<string, ProtoReference<OrientationDataSet>> legacyID2Traverses,
            List<SetWindowEntityVisibility> setWindowEntityVisibilities,
            List<SetEntityVisibility> meanSetPlaneEntityVisibilities,
            List<PlaneEntityVisibility> userPlaneEntityVisibilities,
            List<Func<string, FoldWindowEntityVisibility>> viewID2FoldWindowEntityVisibilities,
            List<Func<string, FoldEntityVisibility>> viewID2FoldPlaneEntityVisibilities,
            List<ProtoReference<DataFilter>> dataFilters,
            Func<string, List<ConeToolEntityInfo>> coneTools,
            Func<string, List<TrendLineToolEntityInfo>> trendLineTools,
            Func<string, List<PitchGridToolEntityInfo>> pitchGridTools,
            Func<string, List<TextToolEntityInfo>> textTools,
            Func<string, List<ArrowToolEntityInfo>> arrowTools,
            Func<string, List<LineToolEntityInfo>> lineTools,
            Func<string, List<PolylineToolEntityInfo>> polylineTools,
            Func<string, List<PolygonToolEntityInfo>> polygonTools,
            Func<string, List<RectangleToolEntityInfo>> rectangleTools,
            Func<string, List<EllipseToolEntityInfo>> ellipseTools,
            Func<string, List<MeasureAngleToolEntityInfo>> measureAngleTools,
            Func<string, List<LineIntersectionCalculatorToolEntityInfo>> lineIntersectionTools,
            Func<string, List<PlaneIntersectionCalculatorToolEntityInfo>> planeIntersectionTools,
            KinematicInfo kinematicInfo,
            StereonetViewSettings viewSettings,
            GridDataInfo gridData)
        {
            // Guards against use outside the Contour and Vector branch of ReadViews.
            if (viewSettings.Display.StereonetMode != StereonetViewSettings.DisplayOptions.eStereonetMode.POLE && viewSettings.Display.StereonetMode != StereonetViewSettings.DisplayOptions.eStereonetMode.DIP)
                throw new ArgumentException("Unexpected StereonetMode type.");

            // allocated may be replaced below by a list built from the grid; only this local is
            // reassigned, and the legacy list is left as it is.
            var allocated = viewSettings.SymbolicPlot.Symbolic.Allocated;
            var qualitative = viewSettings.SymbolicPlot.Symbolic.Qualitative;
            // DataType holds a column header text, matched against ColumnHeaders and the names in
            // GetColumnDataDescriptorFromString.
            var selectedColumnName = viewSettings.SymbolicPlot.Symbolic.DataType;
            // The scale is clamped to 0..10. A legacy scale of 3 gives 3 × 4 = 12, which becomes
            // 10. When the symbol list is null, the result is an empty list.
            var customLegendSymbols = viewSettings.SymbolicPlot.SymbolList?.Select(x => new SymbolDisplaySetting()
            { BorderColor = x.LineColor, FillColor = x.FillColor, IsFill = x.Fill, SymbolScale = Math.Min(Math.Max(x.Scale * SYMBOL_SCALE, 0), 10), SymbolStyle = ToAPI(x.Style) }).ToList() ?? [];

            // Only read the selected column name if it is of the expected type. Column implies numeric and the documented way to specify things like strings was to not check the column box

            var columnIsNumericAndCorrectlyRead = IsColumnNumeric(gridData, selectedColumnName);

            // The numeric test decides Double or String only for custom columns; built-in names
            // such as Processed Trend return their fixed descriptor whatever the cells hold.
            var columnDescriptor = GetColumnDataDescriptorFromString(selectedColumnName, columnIsNumericAndCorrectlyRead);

            // Defaults apply when the column is an ID or orientation column, or when quantitative
            // mode is asked for on a string column.
            var shouldReturnDefaultSymbolicSettings =
                (!columnDescriptor.HasValue) ||
                (!qualitative && columnDescriptor.Value.DataType == eDataType.String);

            SymbolicSettings symbolicSettings;

            // On this path PoleMode is also forced to Symbolic further down, whatever the legacy
            // vector type.
            if (shouldReturnDefaultSymbolicSettings)
            {
                // If shouldReturnDefaultSymbolicSettings is true, the column descriptor is not valid so use the legacy default fallback column selection
                symbolicSettings = CreateDefaultSymbolicSettings(customLegendSymbols);
            }
            else
            {
                // In qualitative mode an allocated list read from the file is kept as it is; only
                // a null or empty one is rebuilt from the grid.
                if (qualitative)
                {
                    // When nothing was allocated, the first 20 distinct values in ordinal order
                    // are used. Empty cells count as "[No Value]" and set IDs are shown by set
                    // name. Ordinal order places "10" before "9".
                    if (allocated == null || allocated.Count == 0)
                    {
                        // when it is default or Allocated is not recorded by user, default allocated to first by alphabetical condition
                        if (!string.IsNullOrEmpty(selectedColumnName))
                        {
                            // If the header is not found, allocated stays as the null or empty
                            // legacy value.
                            int columnIndex = gridData.ColumnHeaders.IndexOf(selectedColumnName);
                            if (columnIndex >= 0)
                            {
                                // Example: column cells "9", "", "10", "9" give the distinct
                                // values "9", "[No Value]", "10", and ordinal sorting orders them
                                // "10", "9", "[No Value]". Take(20) keeps at most twenty.
                                allocated = gridData.Data
                                    .Where(row => columnIndex < row.Count)
                                    .Select(row =>
                                    {
                                        // Rows too short for the column were filtered out just
                                        // above, so this index is in range.
                                        string value = row[columnIndex];
                                        if (string.IsNullOrEmpty(value))
                                            return "[No Value]";

                                        // For Set columns, translate ID to Name
                                        if (selectedColumnName == "Set" &&
                                            int.TryParse(value, out int setId) &&
                                            legacyID2Sets.TryGetValue(setId, out var set))
                                        {
                                            // Returns the same "SetID:Label" ID used for the set
                                            // entity, so allocated items match set names.
                                            return set.Value().ID;
                                        }

                                        // Set values that do not parse as an integer, or name no
                                        // known set, stay as raw text.
                                        return value;
                                    })
                                    .Distinct()
                                    .OrderBy(x => x, StringComparer.Ordinal)
                                    .Take(20)
                                    .ToList();
                            }
                        }
                    }
                }

                // Create API settings
                symbolicSettings = new SymbolicSettings()
                {
                    QualitativeQuantitativeAnalysisSettings = new QualitativeQuantitativeAnalysisSettings()
                    {
                        AnalysisType = qualitative ? eAnalysisType.Qualitative : eAnalysisType.Quantitative,
                        AllocatedItems = allocated,
                        CustomRange = new DipsAPI.CoreTypes.CustomRange()
                        {
                            ApplyCustomRange = !viewSettings.SymbolicPlot.Symbolic.DefaultRange,
                            Min = viewSettings.SymbolicPlot.Symbolic.Min,
                            Max = viewSettings.SymbolicPlot.Symbolic.Max
                        },
                        IsWeighted = viewSettings.Display.ApplyTerzaghiWeighting,
                        Logarithmic = viewSettings.SymbolicPlot.Symbolic.LogScale,
                        NumBins = viewSettings.SymbolicPlot.Symbolic.NumQuantitativeIntervals,
                        SelectedColumn = columnDescriptor!.Value
                    },
                    LegendSymbols = customLegendSymbols
                };
            }

            // Count circle size and density distribution are read separately for pole and
            // intersection contours; any distribution other than Fisher becomes Schmidt.
            var poleVectorDensityContourSettings = new VectorDensityContourSettings()
            {
                CountCircleSizePercent = viewSettings.ContourVector.CountCircleSize,
                DensityDistribution = viewSettings.ContourVector.DensityCalculationDistribution == StereonetViewSettings.ContourOptions.eDistribution.FISHER ? eDensityDistribution.Fisher : eDensityDistribution.Schmidt
            };
            var intersectionVectorDensityContourSettings = new VectorDensityContourSettings()
            {
                CountCircleSizePercent = viewSettings.ContourIntersection.CountCircleSize,
                DensityDistribution = viewSettings.ContourIntersection.DensityCalculationDistribution == StereonetViewSettings.ContourOptions.eDistribution.FISHER ? eDensityDistribution.Fisher : eDensityDistribution.Schmidt
            };
            // Quantitative contours are always set to Trend with natural interpolation, whatever
            // the legacy view held.
            var quantitativeContourSettings = new QuantitativeContourSettings()
            {
                SelectedColumn = ColumnDataDescriptors.Trend,
                Interpolation = eInterpolation.InverseDistance,
                LocalAngle = AngleData.FromRadians(Math.PI / 2)
            };

            // The legacy slope is given as a pole trend and plunge. It is turned into dip and dip
            // direction, then brought into the valid range, before use as the slope plane.
            var trend = new DipsData.BearingData.TrendPlunge(DipsUtility.DegreeToRadian(kinematicInfo.SlopeTrend), DipsUtility.DegreeToRadian(kinematicInfo.SlopePlunge));
            var dipDip = DipsData.BearingData.DipDipDirection.ConstructFromPoleBearing(trend);
            // The normalised radians become the slope plane in KinematicAnalysisSettings, while
            // friction angle and lateral limits come in degrees from the file-wide kinematic
            // block, not from the view.
            DipsUtility.EnsureBearingValidRange(dipDip.DipDirection, dipDip.Dip, out var slopeDipDirectionRadians, out var slopeDipRadians);

            // Failure mode comes from the view but slope geometry from the file, so all 2D views
            // share one slope while each can show its own mode.
            var failureMode = ToAPI(viewSettings.Kinematic.TypeToShow);
            var kinematicAnalysisSettings = new KinematicAnalysisSettings()
            {
                FailureModeOption = failureMode,
                FrictionAngle = AngleData.FromDegrees(kinematicInfo.FrictionAngle),
                LateralLimits = AngleData.FromDegrees(kinematicInfo.LateralLimits),
                SlopeDipDirection = AngleData.FromRadians(slopeDipDirectionRadians),
                SlopeDip = AngleData.FromRadians(slopeDipRadians),
            };

            // Anything other than LOWER becomes Upper, and anything other than EQUAL_AREA becomes
            // EqualAngle.
            var projectionMode = new StereonetProjectionMode()
            {
                HemisphereDrawOption = viewSettings.Display.Hemisphere == StereonetViewSettings.DisplayOptions.eHemisphere.LOWER ? eHemisphereDrawOption.Lower : eHemisphereDrawOption.Upper,
                ProjectionMethodDrawOption = viewSettings.Display.Projection == StereonetViewSettings.DisplayOptions.eProjection.EQUAL_AREA ? eProjectionMethodDrawOption.EqualArea : eProjectionMethodDrawOption.EqualAngle
            };

            // Example: wedge sliding with ShowInView and HideIntersections both true hides
            // intersections; planar sliding with the same flags leaves them to ShowIntersections
            // alone.
            var kinematicModeUsesIntersections = DoesKinematicModeUseIntersections(failureMode);
            // Intersections are hidden only when kinematic analysis is shown, asks to hide
            // intersections, and uses a mode that involves intersections.
            var disabledIntersectionsOverriddenByKinematicAnalysis = viewSettings.Kinematic.ShowInView && viewSettings.Kinematic.HideIntersections && kinematicModeUsesIntersections;
            // HighlightCriticalVectors is forced on for wedge sliding and direct toppling whatever
            // the legacy flag. SetA and SetB are null when their legacy IDs name no set. The three
            // calculator groups and the measure-angle group all follow ShowIntersectionCalculator,
            // and quantitative contour options are fixed values rather than read from the file.
            var presetOptions = new Stereonet2DPresetOptions()
            {
                PoleEntityVisibility = new PoleEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowVectors,
                    Options = new PoleEntityOptions()
                    {
                        PoleMode = shouldReturnDefaultSymbolicSettings ? ePoleMode.Symbolic : viewSettings.Display.VectorType == StereonetViewSettings.DisplayOptions.eVector.VECTOR_SYMBOLIC ? ePoleMode.Symbolic : ePoleMode.Vector,
                        ShowPolePlanes = viewSettings.Display.ShowGridDataPlanes
                    }
                },
                IntersectionEntityVisibility = new IntersectionEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowIntersections && !disabledIntersectionsOverriddenByKinematicAnalysis,
                    IntersectionOptions = new IntersectionOptions()
                    {
                        IntersectionType = ToAPI(viewSettings.Kinematic.IntersectionType),
                        SetVersusSet = new SetVersusSet()
                        {
                            SetA = legacyID2Sets.TryGetValue(viewSettings.Kinematic.SetVersusSetID1, out var setA) ? setA : null,
                            SetB = legacyID2Sets.TryGetValue(viewSettings.Kinematic.SetVersusSetID2, out var setB) ? setB : null
                        }
                    }
                },
                ContourEntityVisibility = new ContourEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowContours,
                    ContourType = ToAPI(viewSettings.Display.ContourType),
                    PoleVectorDensityContourOptions = new ContourOptions()
                    {
                        CustomRange = new DipsAPI.CoreTypes.CustomRange()
                        {
                            ApplyCustomRange = !viewSettings.ContourVector.AutoRange,
                            Min = viewSettings.ContourVector.CustomMin,
                            Max = viewSettings.ContourVector.CustomMax
                        },
                        ColorInterpolationMethod = ToAPI(viewSettings.ContourVector.FillMethod),
                        ContourColorTableMethod = viewSettings.ContourVector.FillMethod == StereonetViewSettings.ContourOptions.eFillMethod.CUSTOM ? eContourColorTableMethod.Custom : eContourColorTableMethod.Interpolate,
                        ContourMode = ToAPI(viewSettings.ContourVector.FillMode),
                        CustomColors = viewSettings.ContourVector.CustomColors,
                        FillAboveMaximum = viewSettings.ContourVector.FillAboveMax,
                        FillBelowMinimum = viewSettings.ContourVector.FillBelowMin,
                        Intervals = viewSettings.ContourVector.NumIntervals,
                        MinColor = viewSettings.ContourVector.ColorMin,
                        MaxColor = viewSettings.ContourVector.ColorMax
                    },
                    IntersectionVectorDensityContourOptions = new ContourOptions()
                    {
                        CustomRange = new DipsAPI.CoreTypes.CustomRange()
                        {
                            ApplyCustomRange = !viewSettings.ContourIntersection.AutoRange,
                            Min = viewSettings.ContourIntersection.CustomMin,
                            Max = viewSettings.ContourIntersection.CustomMax
                        },
                        ColorInterpolationMethod = ToAPI(viewSettings.ContourIntersection.FillMethod),
                        ContourColorTableMethod = viewSettings.ContourIntersection.FillMethod == StereonetViewSettings.ContourOptions.eFillMethod.CUSTOM ? eContourColorTableMethod.Custom : eContourColorTableMethod.Interpolate,
                        ContourMode = ToAPI(viewSettings.ContourIntersection.FillMode),
                        CustomColors = viewSettings.ContourIntersection.CustomColors,
                        FillAboveMaximum = viewSettings.ContourIntersection.FillAboveMax,
                        FillBelowMinimum = viewSettings.ContourIntersection.FillBelowMin,
                        Intervals = viewSettings.ContourIntersection.NumIntervals,
                        MinColor = viewSettings.ContourIntersection.ColorMin,
                        MaxColor = viewSettings.ContourIntersection.ColorMax
                    },
                    QuantitativeContourOptions = new ContourOptions()
                    {
                        CustomRange = new DipsAPI.CoreTypes.CustomRange()
                        {
                            ApplyCustomRange = false,
                            Min = double.MinValue,
                            Max = double.MaxValue
                        },
                        ColorInterpolationMethod = eColorInterpolationMethod.RGBLinear,
                        ContourColorTableMethod = eContourColorTableMethod.Interpolate,
                        ContourMode = eContourMode.Filled,
                        CustomColors = new List<Color>(),
                        FillAboveMaximum = true,
                        FillBelowMinimum = true,
                        Intervals = 10,
                        MinColor = Color.White,
                        MaxColor = Color.Red
                    }
                },
                SetWindowEntityGroupVisibility = viewSettings.Display.ShowSetWindows,
                MeanSetPlaneEntityGroupVisibility = viewSettings.Display.ShowMeanSetPlanes,
                UserPlaneEntityGroupVisibility = viewSettings.Display.ShowUserPlanes,
                TraverseEntityGroupVisibility = viewSettings.Display.ShowTraverses, // Traverses
                FoldWindowEntityGroupVisibility = viewSettings.Display.ShowFoldAnalysis,
                FoldEntityGroupVisibility = viewSettings.Display.ShowFoldAnalysis,
                GlobalMeanPlaneEntityVisibility = new GlobalPlaneEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowGlobalMean,
                    Color = viewSettings.Display.GlobalMeanColor,
                    PlaneOptions = new PlaneOptions()
                    {
                        ShowPlaneLabel = true,
                        ShowDaylightEnvelope = false,
                        ShowMarkerTicks = false,
                        ShowPlane = true,
                        ShowPole = true,
                        ShowPoleLabel = true
                    }
                },
                GlobalBestFitPlaneEntityVisibility = new GlobalPlaneEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowGlobalBestFit,
                    Color = viewSettings.Display.GlobalBestFitColor,
                    PlaneOptions = new PlaneOptions()
                    {
                        ShowPlaneLabel = true,
                        ShowDaylightEnvelope = false,
                        ShowMarkerTicks = false,
                        ShowPlane = true,
                        ShowPole = true,
                        ShowPoleLabel = true
                    }
                },
                KinematicAnalysisEntityVisibility = new KinematicAnalysisEntityVisibility()
                {
                    IsVisible = viewSettings.Kinematic.ShowInView,
                    HighlightCriticalVectors = viewSettings.Kinematic.HighlightCriticalVectors || DoesKinematicModeUseIntersections(failureMode)
                },
                StereonetOverlayEntityVisibility = new StereonetOverlayEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowStereonetOverlay,
                    StereonetOverlaySettings = new StereonetOverlaySettings()
                    {
                        Color = viewSettings.Display.OverlayColor,
                        CustomOrientation = TrendPlunge.FromDegreeTrendPlunge(viewSettings.Display.StereonetOverlayTrend, viewSettings.Display.StereonetOverlayPlunge),
                        Option = ToAPI(viewSettings.Display.StereonetOverlayType)
                    }
                },

                // Tools
                ToolsEntityGroupVisibility = viewSettings.Display.ShowTools,
                TextToolEntityGroupVisibility = viewSettings.Display.ShowText,
                ArrowToolEntityGroupVisibility = viewSettings.Display.ShowArrow,
                LineToolEntityGroupVisibility = viewSettings.Display.ShowLineSegment,
                PolylineToolEntityGroupVisibility = viewSettings.Display.ShowPolyline,
                PolygonToolEntityGroupVisibility = viewSettings.Display.ShowPolygon,
                RectangleToolEntityGroupVisibility = viewSettings.Display.ShowRectangle,
                EllipseToolEntityGroupVisibility = viewSettings.Display.ShowEllipse,
                ConeToolEntityGroupVisibility = viewSettings.Display.ShowCone,
                TrendLineToolEntityGroupVisibility = viewSettings.Display.ShowTrendLine,
                PitchGridToolEntityGroupVisibility = viewSettings.Display.ShowPitchGrid,
                MeasureAngleToolEntityGroupVisibility = viewSettings.Display.ShowIntersectionCalculator,
                LineIntersectionCalculatorToolEntityGroupVisibility = viewSettings.Display.ShowIntersectionCalculator,
                PlaneIntersectionCalculatorToolEntityGroupVisibility = viewSettings.Display.ShowIntersectionCalculator,

                // Legends
                ShowLegend = viewSettings.Display.ShowLegend,
                ShowPropertiesLegend = viewSettings.Display.ShowPropertiesLegend,
                ShowSymbolsLegend = viewSettings.Display.ShowSymbolsLegend,
                ShowContoursLegend = viewSettings.Display.ShowContourLegend,
                ShowMajorPlanesLegend = viewSettings.Display.ShowMajorPlanesLegend,
                ShowKinematicAnalysisLegend = viewSettings.Display.ShowKinematicLegend,
                ShowMajorIntersectionsLegend = true
            };

            // Set, mean set plane and user plane visibilities are the same list objects handed to
            // every view, while traverse visibilities are built fresh here, one per data set in
            // dictionary order, all visible with labels and no blind zone. Each tool function is
            // called with this view's GUID, so the view receives new tool lists holding only its
            // own and unassigned tools.
            var view = new Stereonet2DView()
            {
                ViewName = DipsDocumentViewModel.STEREONET_2D_VIEW_NAME,
                ActiveFilter = dataFilters.ElementAtOrDefault(viewSettings.FilterID - 1),
                IsWeighted = viewSettings.Display.ApplyTerzaghiWeighting,
                VectorMode = viewSettings.Display.StereonetMode == StereonetViewSettings.DisplayOptions.eStereonetMode.POLE ? eVectorMode.Pole : eVectorMode.Dip,
                SymbolicSettings = symbolicSettings,
                PoleVectorDensityContourSettings = poleVectorDensityContourSettings,
                IntersectionVectorDensityContourSettings = intersectionVectorDensityContourSettings,
                QuantitativeContourSettings = quantitativeContourSettings,
                KinematicAnalysisSettings = kinematicAnalysisSettings,
                ProjectionMode = projectionMode,
                PresetOptions = presetOptions,
                SetWindowEntityVisibilities = setWindowEntityVisibilities,
                MeanSetPlaneEntityVisibilities = meanSetPlaneEntityVisibilities,
                UserPlaneEntityVisibilities = userPlaneEntityVisibilities,
                TraverseEntityVisibilities = [.. legacyID2Traverses.Select(x => new TraverseEntityVisibility()
                {
                    IsVisible = true,
                    Options = new TraverseEntityOptions()
                    {
                        ShowAllPoints = viewSettings.Display.ShowTraverseAllPoints,
                        ShowBlindZone = false,
                        ShowLabel = true
                    },
                    TraverseEntityReference = x.Value
                })
                ],
                FoldWindowEntityVisibilities = viewID2FoldWindowEntityVisibilities.Select(x => x.Invoke(viewSettings.GUID)).ToList(),
                FoldEntityVisibilities = viewID2FoldPlaneEntityVisibilities.Select(x => x.Invoke(viewSettings.GUID)).ToList(),

                // Annotative tools
                AnnotativeTools = new AnnotativeTools2D()
                {
                    ConeToolEntities = coneTools(viewSettings.GUID),
                    TrendLineToolEntities = trendLineTools(viewSettings.GUID),
                    PitchGridToolEntities = pitchGridTools(viewSettings.GUID),
                    TextToolEntities = textTools(viewSettings.GUID),
                    ArrowToolEntities = arrowTools(viewSettings.GUID),
                    LineToolEntities = lineTools(viewSettings.GUID),
                    PolylineToolEntities = polylineTools(viewSettings.GUID),
                    PolygonToolEntities = polygonTools(viewSettings.GUID),
                    RectangleToolEntities = rectangleTools(viewSettings.GUID),
                    EllipseToolEntities = ellipseTools(viewSettings.GUID),
                    MeasureAngleToolEntities = measureAngleTools(viewSettings.GUID),
                    LineIntersectionCalculatorToolEntities = lineIntersectionTools(viewSettings.GUID),
                    PlaneIntersectionCalculatorToolEntities = planeIntersectionTools(viewSettings.GUID)
                }
            };

            return view;
        }

        /// <summary>
        /// Fallback symbolic settings: quantitative on Trend with 7 bins and no custom range. Only
        /// the legend symbols are carried over.
        /// </summary>
        private static SymbolicSettings CreateDefaultSymbolicSettings(List<SymbolDisplaySetting> customLegendSymbols)
        {
            // Used when the selected column cannot drive symbols. Min and max span the whole
            // double range so no value is cut off, and IsWeighted is false whatever the view's
            // weighting flag.
            SymbolicSettings symbolicSettings = new SymbolicSettings()
            {
                QualitativeQuantitativeAnalysisSettings = new QualitativeQuantitativeAnalysisSettings()
                {
                    AnalysisType = eAnalysisType.Quantitative,
                    AllocatedItems = new List<string>(),
                    CustomRange = new DipsAPI.CoreTypes.CustomRange()
                    {
                        ApplyCustomRange = false,
                        Min = double.MinValue,
                        Max = double.MaxValue
                    },
                    NumBins = 7,
                    Logarithmic = false,
                    SelectedColumn = ColumnDataDescriptors.Trend,
                    IsWeighted = false
                },
                LegendSymbols = customLegendSymbols
            };
            return symbolicSettings;
        }

        /// <summary>
        /// Builds one 3D stereonet view. Unlike the 2D view, it has no annotative tools and no
        /// kinematic settings.
        /// </summary>
        private static Stereonet3DView ReadStereonet3DView(
            Dictionary<int, ProtoReference<SetEntityInfo>> legacyID2Sets,
            Dictionary<string, ProtoReference<OrientationDataSet>> legacyID2Traverses,
            List<SetWindowEntityVisibility> setWindowEntityVisibilities,
            List<SetEntityVisibility> meanSetPlaneEntityVisibilities,
            List<PlaneEntityVisibility> userPlaneEntityVisibilities,
            List<Func<string, FoldWindowEntityVisibility>> viewID2FoldWindowEntityVisibilities,
            List<Func<string, FoldEntityVisibility>> viewID2FoldPlaneEntityVisibilities,
            List<ProtoReference<DataFilter>> dataFilters,
            StereonetViewSettings viewSettings)
        {
            // Unlike the 2D path, allocated items come straight from the file with no rebuild from
            // the grid, and a string column in quantitative mode does not fall back to default
            // settings.
            var symbolicSettings = new SymbolicSettings()
            {
                QualitativeQuantitativeAnalysisSettings = new QualitativeQuantitativeAnalysisSettings()
                {
                    AnalysisType = viewSettings.SymbolicPlot.Symbolic.Qualitative ? eAnalysisType.Qualitative : eAnalysisType.Quantitative,
                    AllocatedItems = viewSettings.SymbolicPlot.Symbolic.Allocated,
                    CustomRange = new DipsAPI.CoreTypes.CustomRange()
                    {
                        ApplyCustomRange = !viewSettings.SymbolicPlot.Symbolic.DefaultRange,
                        Min = viewSettings.SymbolicPlot.Symbolic.Min,
                        Max = viewSettings.SymbolicPlot.Symbolic.Max
                    },
                    IsWeighted = viewSettings.Display.ApplyTerzaghiWeighting,
                    Logarithmic = viewSettings.SymbolicPlot.Symbolic.LogScale,
                    NumBins = viewSettings.SymbolicPlot.Symbolic.NumQuantitativeIntervals
                }
            };
            // The numeric flag here comes from the qualitative flag, not from scanning the grid. A
            // missing or excluded column falls back to Trend.
            var columnDescriptor = GetColumnDataDescriptorFromString(viewSettings.SymbolicPlot.Symbolic.DataType, !viewSettings.SymbolicPlot.Symbolic.Qualitative);
            // Example: DataType "Processed Dip" gives Dip; "Orient1" gives null and falls back to
            // Trend; a custom header in qualitative mode becomes a String descriptor. The legend
            // symbols set next use a fixed scale of 5 and do not copy the fill flag.
            symbolicSettings.QualitativeQuantitativeAnalysisSettings.SelectedColumn = columnDescriptor.HasValue ? columnDescriptor.Value : ColumnDataDescriptors.Trend;

            // Query the view object for user-entered legend symbols
            symbolicSettings.LegendSymbols = viewSettings.SymbolicPlot.SymbolList?.Select(x => new SymbolDisplaySetting()
            {
                BorderColor = x.LineColor,
                FillColor = x.FillColor,
                SymbolScale = 5,
                SymbolStyle = ToAPI(x.Style)
            }).ToList() ?? [];

            // Density contour settings are built exactly as in the 2D view.
            var poleVectorDensityContourSettings = new VectorDensityContourSettings()
            {
                CountCircleSizePercent = viewSettings.ContourVector.CountCircleSize,
                DensityDistribution = viewSettings.ContourVector.DensityCalculationDistribution == StereonetViewSettings.ContourOptions.eDistribution.FISHER ? eDensityDistribution.Fisher : eDensityDistribution.Schmidt
            };
            var intersectionVectorDensityContourSettings = new VectorDensityContourSettings()
            {
                CountCircleSizePercent = viewSettings.ContourIntersection.CountCircleSize,
                DensityDistribution = viewSettings.ContourIntersection.DensityCalculationDistribution == StereonetViewSettings.ContourOptions.eDistribution.FISHER ? eDensityDistribution.Fisher : eDensityDistribution.Schmidt
            };
            // The same fixed quantitative contour values as in the 2D view; nothing here is read
            // from the file.
            var quantitativeContourSettings = new QuantitativeContourSettings()
            {
                SelectedColumn = ColumnDataDescriptors.Trend,
                Interpolation = eInterpolation.InverseDistance,
                LocalAngle = AngleData.FromRadians(Math.PI / 2)
            };

            // The 3D presets set no kinematic, tool, symbols-legend or kinematic-legend options.
            // Intersections follow ShowIntersections alone, the overlay shows unless the sphere
            // type is HIDE instead of following ShowStereonetOverlay, and the properties, contours
            // and major planes legends are always on.
            var presetOptions = new Stereonet3DPresetOptions()
            {
                PoleEntityVisibility = new PoleEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowVectors,
                    Options = new PoleEntityOptions()
                    {
                        PoleMode = viewSettings.Display.VectorType == StereonetViewSettings.DisplayOptions.eVector.VECTOR_SYMBOLIC ? ePoleMode.Symbolic : ePoleMode.Vector,
                        ShowPolePlanes = viewSettings.Display.ShowGridDataPlanes
                    }
                },
                IntersectionEntityVisibility = new IntersectionEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowIntersections,
                    IntersectionOptions = new IntersectionOptions()
                    {
                        IntersectionType = ToAPI(viewSettings.Kinematic.IntersectionType),
                        SetVersusSet = new SetVersusSet()
                        {
                            SetA = legacyID2Sets.TryGetValue(viewSettings.Kinematic.SetVersusSetID1, out var setA) ? setA : null,
                            SetB = legacyID2Sets.TryGetValue(viewSettings.Kinematic.SetVersusSetID2, out var setB) ? setB : null
                        }
                    }
                },
                ContourEntityVisibility = new ContourEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowContours,
                    ContourType = ToAPI(viewSettings.Display.ContourType),
                    PoleVectorDensityContourOptions = new ContourOptions()
                    {
                        CustomRange = new DipsAPI.CoreTypes.CustomRange()
                        {
                            ApplyCustomRange = !viewSettings.ContourVector.AutoRange,
                            Min = viewSettings.ContourVector.CustomMin,
                            Max = viewSettings.ContourVector.CustomMax
                        },
                        ColorInterpolationMethod = ToAPI(viewSettings.ContourVector.FillMethod),
                        ContourColorTableMethod = viewSettings.ContourVector.FillMethod == StereonetViewSettings.ContourOptions.eFillMethod.CUSTOM ? eContourColorTableMethod.Custom : eContourColorTableMethod.Interpolate,
                        ContourMode = ToAPI(viewSettings.ContourVector.FillMode),
                        CustomColors = viewSettings.ContourVector.CustomColors,
                        FillAboveMaximum = viewSettings.ContourVector.FillAboveMax,
                        FillBelowMinimum = viewSettings.ContourVector.FillBelowMin,
                        Intervals = viewSettings.ContourVector.NumIntervals,
                        MinColor = viewSettings.ContourVector.ColorMin,
                        MaxColor = viewSettings.ContourVector.ColorMax
                    },
                    IntersectionVectorDensityContourOptions = new ContourOptions()
                    {
                        CustomRange = new DipsAPI.CoreTypes.CustomRange()
                        {
                            ApplyCustomRange = !viewSettings.ContourIntersection.AutoRange,
                            Min = viewSettings.ContourIntersection.CustomMin,
                            Max = viewSettings.ContourIntersection.CustomMax
                        },
                        ColorInterpolationMethod = ToAPI(viewSettings.ContourIntersection.FillMethod),
                        ContourColorTableMethod = viewSettings.ContourIntersection.FillMethod == StereonetViewSettings.ContourOptions.eFillMethod.CUSTOM ? eContourColorTableMethod.Custom : eContourColorTableMethod.Interpolate,
                        ContourMode = ToAPI(viewSettings.ContourIntersection.FillMode),
                        CustomColors = viewSettings.ContourIntersection.CustomColors,
                        FillAboveMaximum = viewSettings.ContourIntersection.FillAboveMax,
                        FillBelowMinimum = viewSettings.ContourIntersection.FillBelowMin,
                        Intervals = viewSettings.ContourIntersection.NumIntervals,
                        MinColor = viewSettings.ContourIntersection.ColorMin,
                        MaxColor = viewSettings.ContourIntersection.ColorMax
                    },
                    QuantitativeContourOptions = new ContourOptions()
                    {
                        CustomRange = new DipsAPI.CoreTypes.CustomRange()
                        {
                            ApplyCustomRange = false,
                            Min = double.MinValue,
                            Max = double.MaxValue
                        },
                        ColorInterpolationMethod = eColorInterpolationMethod.RGBLinear,
                        ContourColorTableMethod = eContourColorTableMethod.Interpolate,
                        ContourMode = eContourMode.Filled,
                        CustomColors = new List<Color>(),
                        FillAboveMaximum = true,
                        FillBelowMinimum = true,
                        Intervals = 10,
                        MinColor = Color.White,
                        MaxColor = Color.Red
                    }
                },
                SetWindowEntityGroupVisibility = viewSettings.Display.ShowSetWindows,
                MeanSetPlaneEntityGroupVisibility = viewSettings.Display.ShowMeanSetPlanes,
                UserPlaneEntityGroupVisibility = viewSettings.Display.ShowUserPlanes,
                TraverseEntityGroupVisibility = viewSettings.Display.ShowTraverses, // Traverses
                FoldWindowEntityGroupVisibility = viewSettings.Display.ShowFoldAnalysis,
                FoldEntityGroupVisibility = viewSettings.Display.ShowFoldAnalysis,
                GlobalMeanPlaneEntityVisibility = new GlobalPlaneEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowGlobalMean,
                    Color = viewSettings.Display.GlobalMeanColor,
                    PlaneOptions = new PlaneOptions()
                    {
                        ShowPlaneLabel = true,
                        ShowDaylightEnvelope = false,
                        ShowMarkerTicks = false,
                        ShowPlane = true,
                        ShowPole = true,
                        ShowPoleLabel = true
                    }
                },
                GlobalBestFitPlaneEntityVisibility = new GlobalPlaneEntityVisibility()
                {
                    IsVisible = viewSettings.Display.ShowGlobalBestFit,
                    Color = viewSettings.Display.GlobalBestFitColor,
                    PlaneOptions = new PlaneOptions()
                    {
                        ShowPlaneLabel = true,
                        ShowDaylightEnvelope = false,
                        ShowMarkerTicks = false,
                        ShowPlane = true,
                        ShowPole = true,
                        ShowPoleLabel = true
                    }
                },
                StereonetOverlayEntityVisibility = new StereonetOverlayEntityVisibility()
                {
                    IsVisible = viewSettings.Display.Stereonet3DSphereType != StereonetViewSettings.DisplayOptions.eSphereType.HIDE,
                    StereonetOverlaySettings = new StereonetOverlaySettings()
                    {
                        Color = viewSettings.Display.OverlayColor,
                        CustomOrientation = TrendPlunge.FromDegreeTrendPlunge(viewSettings.Display.StereonetOverlayTrend, viewSettings.Display.StereonetOverlayPlunge),
                        Option = ToAPI(viewSettings.Display.StereonetOverlayType)
                    }
                },
                ShowLegend = viewSettings.Display.ShowLegend,
                ShowPropertiesLegend = true,
                ShowContoursLegend = true,
                ShowMajorPlanesLegend = true
            };
            // Filter, weighting, vector mode and traverse visibilities follow the same rules as
            // the 2D view; no annotative tools or kinematic settings are set.
            var view = new Stereonet3DView()
            {
                ViewName = DipsDocumentViewModel.STEREONET_3D_VIEW_NAME,
                ActiveFilter = dataFilters.ElementAtOrDefault(viewSettings.FilterID - 1),
                IsWeighted = viewSettings.Display.ApplyTerzaghiWeighting,
                VectorMode = viewSettings.Display.StereonetMode == StereonetViewSettings.DisplayOptions.eStereonetMode.POLE ? eVectorMode.Pole : eVectorMode.Dip,
                SymbolicSettings = symbolicSettings,
                PoleVectorDensityContourSettings = poleVectorDensityContourSettings,
                IntersectionVectorDensityContourSettings = intersectionVectorDensityContourSettings,
                QuantitativeContourSettings = quantitativeContourSettings,
                PresetOptions = presetOptions,
                SetWindowEntityVisibilities = setWindowEntityVisibilities,
                MeanSetPlaneEntityVisibilities = meanSetPlaneEntityVisibilities,
                UserPlaneEntityVisibilities = userPlaneEntityVisibilities,
                TraverseEntityVisibilities = [.. legacyID2Traverses.Select(x => new TraverseEntityVisibility()
                {
                    IsVisible = true,
                    Options = new TraverseEntityOptions()
                    {
                        ShowAllPoints = viewSettings.Display.ShowTraverseAllPoints,
                        ShowBlindZone = false,
                        ShowLabel = true
                    },
                    TraverseEntityReference = x.Value
                })
                ],
                FoldWindowEntityVisibilities = viewID2FoldWindowEntityVisibilities.Select(x => x.Invoke(viewSettings.GUID)).ToList(),
                FoldEntityVisibilities = viewID2FoldPlaneEntityVisibilities.Select(x => x.Invoke(viewSettings.GUID)).ToList()
            };

            return view;
        }

        /// <summary>
        /// Builds one rosette view. It carries user planes and only the 2D-drawable tools. Cone,
        /// pitch-grid and calculator tools have visibility flags here but no entities.
        /// </summary>
        private static RosetteView ReadRosetteView(
            List<PlaneEntityVisibility> userPlaneEntityVisibilities,
            List<ProtoReference<DataFilter>> dataFilters,
            Func<string, List<ConeToolEntityInfo>> coneTools,
            Func<string, List<TrendLineToolEntityInfo>> trendLineTools,
            Func<string, List<PitchGridToolEntityInfo>> pitchGridTools,
            Func<string, List<TextToolEntityInfo>> textTools,
            Func<string, List<ArrowToolEntityInfo>> arrowTools,
            Func<string, List<LineToolEntityInfo>> lineTools,
            Func<string, List<PolylineToolEntityInfo>> polylineTools,
            Func<string, List<PolygonToolEntityInfo>> polygonTools,
            Func<string, List<RectangleToolEntityInfo>> rectangleTools,
            Func<string, List<EllipseToolEntityInfo>> ellipseTools,
            Func<string, List<MeasureAngleToolEntityInfo>> measureAngleTools,
            Func<string, List<LineIntersectionCalculatorToolEntityInfo>> lineIntersectionTools,
            Func<string, List<PlaneIntersectionCalculatorToolEntityInfo>> planeIntersectionTools,
            StereonetViewSettings viewSettings)
        {
            // Guards against use outside the Rosette branch of ReadViews.
            if (viewSettings.Display.StereonetMode != StereonetViewSettings.DisplayOptions.eStereonetMode.ROSETTE)
                throw new ArgumentException("Unexpected StereonetMode type.");

            // NumBins = round(360 / BinSize): a 10° bin gives 36 bins and a 7° bin gives
            // round(51.43) = 51. The planes-per-increment value is the weighted or unweighted one,
            // matching the view's weighting flag.
            var rosetteSettings = new RosetteSettings()
            {
                CustomScaling = viewSettings.RosettePlot.UserDefinedScale,
                IsWeighted = viewSettings.Display.ApplyTerzaghiWeighting,
                MaxAngle = AngleData.FromDegrees(viewSettings.RosettePlot.AngleMax),
                MinAngle = AngleData.FromDegrees(viewSettings.RosettePlot.AngleMin),
                NumBins = (int)Math.Round(360.0 / viewSettings.RosettePlot.BinSize),
                NumPlanesPerCircleIncrement = viewSettings.Display.ApplyTerzaghiWeighting ? viewSettings.RosettePlot.NumPlanesPerCircleIncrementWeighted : viewSettings.RosettePlot.NumPlanesPerCircleIncrementUnweighted,
                SightLineOrientation = TrendPlunge.FromDegreeTrendPlunge(viewSettings.RosettePlot.SightlineNormalTrend, viewSettings.RosettePlot.SightlineNormalPlunge),
                StartBinStrike = AngleData.FromDegrees(viewSettings.RosettePlot.BinStartAngle)
            };
            // The same hemisphere and projection rules as the 2D view.
            var projectionMode = new StereonetProjectionMode()
            {
                HemisphereDrawOption = viewSettings.Display.Hemisphere == StereonetViewSettings.DisplayOptions.eHemisphere.LOWER ? eHemisphereDrawOption.Lower : eHemisphereDrawOption.Upper,
                ProjectionMethodDrawOption = viewSettings.Display.Projection == StereonetViewSettings.DisplayOptions.eProjection.EQUAL_AREA ? eProjectionMethodDrawOption.EqualArea : eProjectionMethodDrawOption.EqualAngle
            };
            // Rosette presets hold only the user plane group, the tool groups and the main legend
            // flag.
            var presetOptions = new RosettePresetOptions()
            {
                UserPlaneEntityGroupVisibility = viewSettings.Display.ShowUserPlanes,

                // Tools
                ToolsEntityGroupVisibility = viewSettings.Display.ShowTools,
                TextToolEntityGroupVisibility = viewSettings.Display.ShowText,
                ArrowToolEntityGroupVisibility = viewSettings.Display.ShowArrow,
                LineToolEntityGroupVisibility = viewSettings.Display.ShowLineSegment,
                PolylineToolEntityGroupVisibility = viewSettings.Display.ShowPolyline,
                PolygonToolEntityGroupVisibility = viewSettings.Display.ShowPolygon,
                RectangleToolEntityGroupVisibility = viewSettings.Display.ShowRectangle,
                EllipseToolEntityGroupVisibility = viewSettings.Display.ShowEllipse,
                ConeToolEntityGroupVisibility = viewSettings.Display.ShowCone,
                TrendLineToolEntityGroupVisibility = viewSettings.Display.ShowTrendLine,
                PitchGridToolEntityGroupVisibility = viewSettings.Display.ShowPitchGrid,
                MeasureAngleToolEntityGroupVisibility = viewSettings.Display.ShowIntersectionCalculator,
                LineIntersectionCalculatorToolEntityGroupVisibility = viewSettings.Display.ShowIntersectionCalculator,
                PlaneIntersectionCalculatorToolEntityGroupVisibility = viewSettings.Display.ShowIntersectionCalculator,

                // Legends
                ShowLegend = viewSettings.Display.ShowLegend
            };
            // Each tool function is called with this view's GUID, so only tools assigned to this
            // view or to no view appear in its lists.
            var view = new RosetteView()
            {
                ViewName = DipsDocumentViewModel.ROSETTE_VIEW_NAME,
                ActiveFilter = dataFilters.ElementAtOrDefault(viewSettings.FilterID - 1),
                RosetteSettings = rosetteSettings,
                ProjectionMode = projectionMode,
                PresetOptions = presetOptions,
                UserPlaneEntityVisibilities = userPlaneEntityVisibilities,

                // Annotative tools
                AnnotativeTools = new AnnotativeTools2D()
                {
                    TrendLineToolEntities = trendLineTools(viewSettings.GUID),
                    TextToolEntities = textTools(viewSettings.GUID),
                    ArrowToolEntities = arrowTools(viewSettings.GUID),
                    LineToolEntities = lineTools(viewSettings.GUID),
                    PolylineToolEntities = polylineTools(viewSettings.GUID),
                    PolygonToolEntities = polygonTools(viewSettings.GUID),
                    RectangleToolEntities = rectangleTools(viewSettings.GUID),
                    EllipseToolEntities = ellipseTools(viewSettings.GUID)
                }
            };

            return view;
        }

        /// <summary>
        /// The modes treated as using intersections. Both the intersection-hiding rule and
        /// critical-vector highlighting depend on this.
        /// </summary>
        private static bool DoesKinematicModeUseIntersections(eFailureModeOption failureMode)
        {
            // Only WedgeSliding and DirectToppling return true; planar and flexural modes return
            // false.
            return failureMode == eFailureModeOption.WedgeSliding || failureMode == eFailureModeOption.DirectToppling;
        }

        /// <summary>
        /// Several legacy analysis types collapse into one API failure mode. Unknown values throw.
        /// </summary>
        private static eFailureModeOption ToAPI(StereonetViewSettings.KinematicOptions.eKinematicAnalysisType type)
        {
            // Pole and dip variants of one analysis map to the same mode, e.g. KA_FLEX_POLE and
            // KA_FLEX_DIP both give FlexuralToppling; the _LIMIT planar variants give
            // PlanarSliding and the plain ones PlanarSlidingNoLimits.
            switch (type)
            {
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_PLANAR_POLE:
                    return eFailureModeOption.PlanarSlidingNoLimits;
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_PLANAR_DIP:
                    return eFailureModeOption.PlanarSlidingNoLimits;
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_PLANAR_POLE_LIMIT:
                    return eFailureModeOption.PlanarSliding;
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_PLANAR_DIP_LIMIT:
                    return eFailureModeOption.PlanarSliding;
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_FLEX_POLE:
                    return eFailureModeOption.FlexuralToppling;
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_FLEX_DIP:
                    return eFailureModeOption.FlexuralToppling;
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_DIRECT:
                    return eFailureModeOption.DirectToppling;
                case StereonetViewSettings.KinematicOptions.eKinematicAnalysisType.KA_WEDGE:
                    return eFailureModeOption.WedgeSliding;
                default:
                    throw new NotImplementedException("Unknown kinematic analysis failure mode option.");
            }
        }

        /// <summary>
        /// Maps the six legacy intersection sources one to one for both stereonet views; an
        /// unlisted value throws and stops the import.
        /// </summary>
        private static eIntersectionType ToAPI(StereonetViewSettings.KinematicOptions.eIntersection type)
        {
            switch (type)
            {
                case StereonetViewSettings.KinematicOptions.eIntersection.GRID_DATA_PLANES:
                    return eIntersectionType.AllPoleIntersections;
                case StereonetViewSettings.KinematicOptions.eIntersection.ALL_SET_PLANES:
                    return eIntersectionType.AllSetVersusSetPoleIntersections;
                case StereonetViewSettings.KinematicOptions.eIntersection.SET_VS_SET_PLANES:
                    return eIntersectionType.SetVersusSetPoleIntersections;
                case StereonetViewSettings.KinematicOptions.eIntersection.USER_AND_MEAN_SET_PLANES:
                    return eIntersectionType.MeanSetPlaneAndUserPlaneIntersections;
                case StereonetViewSettings.KinematicOptions.eIntersection.USER_PLANES:
                    return eIntersectionType.UserPlaneIntersections;
                case StereonetViewSettings.KinematicOptions.eIntersection.MEAN_SET_PLANES:
                    return eIntersectionType.MeanSetPlaneIntersections;
                default:
                    throw new NotImplementedException("Unknown intersection type.");
            }
        }

        /// <summary>
        /// Maps the legacy contour choice for both stereonet views; an unlisted value throws.
        /// </summary>
        private static eContourType ToAPI(StereonetViewSettings.DisplayOptions.eContour type)
        {
            switch (type)
            {
                case StereonetViewSettings.DisplayOptions.eContour.VECTOR:
                    return eContourType.PoleVectorDensity;
                case StereonetViewSettings.DisplayOptions.eContour.INTERSECTION:
                    return eContourType.IntersectionVectorDensity;
                case StereonetViewSettings.DisplayOptions.eContour.QUANTITATIVE:
                    return eContourType.QuantitativeContour;
                default:
                    throw new NotImplementedException("Unknown contour type.");
            }
        }

        /// <summary>
        /// Hot-to-cold and colour table both map to Linear. The colour table case is told apart by
        /// ContourColorTableMethod at the call site.
        /// </summary>
        private static eColorInterpolationMethod ToAPI(StereonetViewSettings.ContourOptions.eFillMethod type)
        {
            // The three HSL methods keep their names, while RGB_LINEAR and CUSTOM both become
            // RGBLinear.
            switch (type)
            {
                case StereonetViewSettings.ContourOptions.eFillMethod.HSL_SATURATED:
                    return eColorInterpolationMethod.HSLSaturated;
                case StereonetViewSettings.ContourOptions.eFillMethod.HSL_OBTUSE:
                    return eColorInterpolationMethod.HSLObtuse;
                case StereonetViewSettings.ContourOptions.eFillMethod.HSL_ACUTE:
                    return eColorInterpolationMethod.HSLAcute;
                case StereonetViewSettings.ContourOptions.eFillMethod.RGB_LINEAR:
                    return eColorInterpolationMethod.RGBLinear;
                case StereonetViewSettings.ContourOptions.eFillMethod.CUSTOM:
                    return eColorInterpolationMethod.RGBLinear;
                default:
                    throw new NotImplementedException("Unknown color interpolation method.");
            }
        }

        /// <summary>
        /// Three contour drawing modes map one to one; an unlisted value throws.
        /// </summary>
        private static eContourMode ToAPI(StereonetViewSettings.ContourOptions.eFillMode type)
        {
            switch (type)
            {
                case StereonetViewSettings.ContourOptions.eFillMode.FILLED:
                    return eContourMode.Filled;
                case StereonetViewSettings.ContourOptions.eFillMode.LINES:
                    return eContourMode.Lines;
                case StereonetViewSettings.ContourOptions.eFillMode.FILLED_WITH_LINES:
                    return eContourMode.FilledWithLines;
                default:
                    throw new NotImplementedException("Unknown contour mode.");
            }
        }

        /// <summary>
        /// Only the three stress overlays are mapped. Any other overlay value throws and stops the
        /// import.
        /// </summary>
        private static eStereonetOverlayOption ToAPI(StereonetViewSettings.DisplayOptions.eOverlay type)
        {
            // POLAR, EQUATORIAL and CUSTOM are the only overlay values accepted.
            switch (type)
            {
                case StereonetViewSettings.DisplayOptions.eOverlay.POLAR:
                    return eStereonetOverlayOption.Polar;
                case StereonetViewSettings.DisplayOptions.eOverlay.EQUATORIAL:
                    return eStereonetOverlayOption.Equatorial;
                case StereonetViewSettings.DisplayOptions.eOverlay.CUSTOM:
                    return eStereonetOverlayOption.CustomOverlay;
                default:
                    throw new NotImplementedException("Unknown contour mode.");
            }
        }

        /// <summary>
        /// Used for the label mode of both the rosette and 2D stereonet display options; an
        /// unlisted value throws.
        /// </summary>
        private static eStereonetTrendLabelMode ToAPI(StereonetViewSettings.DisplayOptions.eDirectionLabels type)
        {
            switch (type)
            {
                case StereonetViewSettings.DisplayOptions.eDirectionLabels.NONE:
                    return eStereonetTrendLabelMode.NoLabel;
                case StereonetViewSettings.DisplayOptions.eDirectionLabels.NORTH:
                    return eStereonetTrendLabelMode.North;
                case StereonetViewSettings.DisplayOptions.eDirectionLabels.NSEW:
                    return eStereonetTrendLabelMode.NSEW;
                case StereonetViewSettings.DisplayOptions.eDirectionLabels.DEGREES:
                    return eStereonetTrendLabelMode.Degrees;
                default:
                    throw new NotImplementedException("Unknown trend label mode.");
            }
        }

        /// <summary>
        /// Eleven legacy shapes map one to one, NONE becoming NoSymbol; both the 2D and 3D legend
        /// symbols use this.
        /// </summary>
        private static eSymbolStyle ToAPI(StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape type)
        {
            switch (type)
            {
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.SQAURE:
                    return eSymbolStyle.Square;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_DOWN:
                    return eSymbolStyle.TriangleDown;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_UP:
                    return eSymbolStyle.TriangleUp;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_LEFT:
                    return eSymbolStyle.TriangleLeft;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.TRIANGLE_RIGHT:
                    return eSymbolStyle.TriangleRight;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.DIAMOND:
                    return eSymbolStyle.Diamond;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.CROSS_VERTICAL:
                    return eSymbolStyle.CrossVertical;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.CROSS_DIAGONAL:
                    return eSymbolStyle.CrossDiagonal;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.ASTERISK:
                    return eSymbolStyle.Asterisk;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.CIRCLE:
                    return eSymbolStyle.Circle;
                case StereonetViewSettings.SymbolicOptions.Symbol.eSymbolShape.NONE:
                    return eSymbolStyle.NoSymbol;
                default:
                    throw new NotImplementedException("Unknown symbol shape mode.");
            }
        }

        /// <summary>
        /// Used for text tool alignment only; the text tool's anchor offset is computed the same
        /// way whatever this value is.
        /// </summary>
        private static eTextHorizontalAlignment ToAPI(ToolsInfo.eHorizontalTextAlignment type)
        {
            switch (type)
            {
                case ToolsInfo.eHorizontalTextAlignment.Left:
                    return eTextHorizontalAlignment.Left;
                case ToolsInfo.eHorizontalTextAlignment.Center:
                    return eTextHorizontalAlignment.Center;
                case ToolsInfo.eHorizontalTextAlignment.Right:
                    return eTextHorizontalAlignment.Right;
                default:
                    throw new NotImplementedException("Unknown horizontal text alignment.");
            }
        }

        /// <summary>
        /// Brings a collection of Trend/Plunge orientations into their valid range and removes duplicates.
        /// </summary>
        private static List<TrendPlunge> CleanPolygonPoints(IEnumerable<TrendPlunge> points)
        {
            // Duplicates are judged after EnsureBearingValidRange, so two inputs it maps to the
            // same radian pair count as one point.
            var resultSet = new HashSet<(double, double)>();
            // The list keeps first-seen order; the set only records which pairs have appeared.
            var list = new List<TrendPlunge>();
            foreach (var point in points)
            {
                // Example: points A, B, A, C give A, B, C; a repeat is dropped wherever it
                // appears, not only when adjacent.
                DipsUtility.EnsureBearingValidRange(point.Trend.AngleRadians, point.Plunge.AngleRadians, out var tupleTrendRadians, out var tuplePlungeRadians);
                var orientationTuple = (tupleTrendRadians, tuplePlungeRadians);
                // Equality is exact on doubles, so points that differ by rounding are both kept.
                if (resultSet.Add(orientationTuple))
                {
                    // Output points are built from the normalised radians, not from the input
                    // angles.
                    list.Add(new TrendPlunge()
                    {
                        Trend = AngleData.FromRadians(orientationTuple.Item1),
                        Plunge = AngleData.FromRadians(orientationTuple.Item2)
                    });
                }
            }

            // An empty input gives an empty list.
            return list;
        }
    }
}
