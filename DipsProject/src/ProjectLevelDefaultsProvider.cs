/*
 * Builds the default value of every settings, view and drawing-tool type a DIPS project uses: each
 * public GetDefault method returns a new object filled with fixed values. When a factory is
 * supplied, the constructor wraps eleven of these methods in stream-backed providers. Each
 * provider is tied to a file name and a serializer pair: protobuf for most, and a count-plus-ARGB
 * binary layout for cluster colors. The constructor then registers one generator per type in
 * DefaultsFactory. Ten of those generators ask their provider first and fall back to the coded
 * method; all the others call their method directly. Tool and preset defaults read colors back
 * through DefaultsFactory, while the set and manual-cluster defaults read the project's current
 * colors, so DefaultsFactory must be assigned before any of them run.
 */
using AppAPI;
using DipsAPI;
using ProjectSummary = DipsAPI.ProjectSummary;
using DipsAPI.CoreTypes;
using static DipsProject.DataDescriptors.DataFormats;
using DipsProject.ViewModels;
using ProtoBuf;
using LORRAVIA.CommonCode;
using LORRAVIA.CommonCode.Themes;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace DipsProject
{
    /// <summary>
    /// This class deals with anything related to providing the correct default values
    /// for a DIPS project
    /// </summary>
    public class ProjectLevelDefaultsProvider
    {
        /// <summary>
        /// Only GetDefaultSetEntityOptions and GetDefaultManualClusterAnalysisSettings read this
        /// project. Both dereference proj.EntityColorDisplayOptions.Value, so that value must be
        /// populated before either method is called, including when it is called through
        /// DefaultsFactory.
        /// </summary>
        private readonly Project proj;
        /// <summary>
        /// Stored exactly as passed in. When it is null, each `?.Create` call in the constructor
        /// yields null, every provider field stays null, and every default comes from the coded
        /// methods below.
        /// </summary>
        private readonly StreamDefaultsProviderFactory? streamDefaultsProviderFactory;

        /// <summary>
        /// Shared font name for the 2D stereonet labels, the rosette labels, the text tool and the
        /// FontOptions default. Changing it changes all four together.
        /// </summary>
        protected const string defaultFontName = "Arial";

        /// <summary>
        /// Like every provider field that follows, this one is null when no factory was given.
        /// Otherwise the constructor creates it with a file name, the matching coded method as its
        /// generator, and a serializer pair. The DefaultsFactory entry for this type asks it first.
        /// </summary>
        public readonly IStreamDefaultsProvider<KinematicAnalysisDisplayOptions>? KinematicAnalysisDisplayOptionsDefaultsProvider;
        public readonly IStreamDefaultsProvider<Stereonet2DDisplayOptions>? Stereonet2DDisplayOptionsDefaultsProvider;
        public readonly IStreamDefaultsProvider<Stereonet3DDisplayOptions>? Stereonet3DDisplayOptionsDefaultsProvider;
        public readonly IStreamDefaultsProvider<RockMassDisplayOptions>? RockMassDisplayOptionsDefaultsProvider;
        /// <summary>
        /// Besides its own DefaultsFactory entry, this provider also feeds the line, fill-outline
        /// and tool colors of many other defaults, because defaultEntityColorOptions resolves
        /// EntityColorOptions through DefaultsFactory.
        /// </summary>
        public readonly IStreamDefaultsProvider<EntityColorOptions>? EntityColorOptionsDefaultsProvider;
        public readonly IStreamDefaultsProvider<GeneralSymbolDisplayOptions>? GeneralSymbolDisplayOptionsProvider;
        public readonly IStreamDefaultsProvider<RosettePlotDisplayOptions>? RosettePlotDisplayOptionsDefaultsProvider;
        /// <summary>
        /// The file behind this provider holds only the legend symbol list. The rest of
        /// SymbolicSettings is rebuilt from code each time it is loaded; see the deserializer
        /// lambda in the constructor.
        /// </summary>
        public readonly IStreamDefaultsProvider<SymbolicSettings>? SymbolicSettingsDefaultsProvider;
        /// <summary>
        /// Its DefaultsFactory entry uses this provider and falls back to GetDefaultProjectSummary,
        /// which fills every field with an empty string.
        /// </summary>
        public readonly IStreamDefaultsProvider<ProjectSummary>? ProjectSummaryDefaultsProvider;
        /// <summary>
        /// Created like the others, but the DefaultsFactory entry for ProjectSettings calls
        /// GetDefaultProjectSettings directly. The value this provider holds is therefore reachable
        /// only through this field.
        /// </summary>
        public readonly IStreamDefaultsProvider<ProjectSettings>? ProjectSettingsDefaultsProvider;
        /// <summary>
        /// Serialized with a binary layout of its own rather than protobuf, so this file cannot be
        /// read with the protobuf deserializers used by the other providers.
        /// </summary>
        public readonly IStreamDefaultsProvider<System.Drawing.Color[]>? ClusterColorsDefaultsProvider;

        /// <summary>
        /// Every provider is created first and DefaultsFactory is assigned last. The generators
        /// passed to Create must not read DefaultsFactory or defaultEntityColorOptions, because
        /// that property is still null while the providers are being built. None of the generators
        /// currently passed do.
        /// </summary>
        public ProjectLevelDefaultsProvider(Project proj, StreamDefaultsProviderFactory? streamDefaultsProviderFactory)
        {
            this.proj = proj;
            this.streamDefaultsProviderFactory = streamDefaultsProviderFactory;
            // Most providers share the same lambda pair: protobuf-net Serializer.Serialize writes
            // the whole object to the stream, and Serializer.Deserialize<T> reads one back. The
            // generator is a method group bound to this instance.
            ProjectSettingsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "ProjectSettingsDefaults.pb",
                defaultGenerator: GetDefaultProjectSettings,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<ProjectSettings>(s)
            );
            // Reads and writes the whole ProjectSummary, so all ten string fields round-trip
            // together.
            ProjectSummaryDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "ProjectSummaryDefaults.pb",
                defaultGenerator: GetDefaultProjectSummary,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<ProjectSummary>(s)
            );

            // Cluster colors use a layout of their own: an Int32 count, then one Int32 ARGB value
            // per color, little-endian as BinaryWriter writes them. The ten coded colors take 4 +
            // 10 × 4 = 44 bytes. Both lambdas are static, so they cannot capture this instance.
            ClusterColorsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "ClusterColorsDefaults.bin",
                defaultGenerator: GetDefaultClusterColors,
                serializer: static (s, colors) =>
                {
                    using BinaryWriter bw = new BinaryWriter(s, System.Text.Encoding.UTF8, true);
                    // The writer above is opened with leaveOpen true, so disposing it at the end
                    // of the lambda flushes it but leaves the provider's stream open. The encoding
                    // never matters, because only integers are written. The count goes first so
                    // that the reader knows how many values follow.
                    bw.Write(colors.Length);
                    foreach (var color in colors)
                    {
                        // ToArgb packs alpha, red, green and blue into one int. For example,
                        // Color.Red becomes 0xFFFF0000, which is stored as the signed value
                        // -65536. Alpha is kept, so partly transparent colors round-trip.
                        bw.Write(color.ToArgb());
                    }
                },
                deserializer: static s =>
                {
                    using BinaryReader br = new BinaryReader(s, System.Text.Encoding.UTF8, true);
                    // The count must be read before any color. A count of zero gives an empty
                    // array. A negative count makes the array allocation throw OverflowException.
                    // A stream that ends before count × 4 further bytes makes ReadInt32 throw
                    // EndOfStreamException.
                    int count = br.ReadInt32();
                    Color[] result = new Color[count];
                    for (int i = 0; i < count; i++)
                    {
                        // FromArgb restores the same ARGB value, but the result is not a named
                        // color. A loaded red has the same ToArgb as Color.Red, yet Color equality
                        // reports the two as different, so compare loaded colors through ToArgb.
                        result[i] = Color.FromArgb(br.ReadInt32());
                    }

                    // The array length equals the stored count rather than the ten coded colors,
                    // so a saved palette of any size comes back exactly as it was written.
                    return result;
                }
            );

            // Whole-object protobuf round trip. Its DefaultsFactory entry prefers this provider's
            // value over GetDefaultKinematicAnalysisDisplayOptions.
            KinematicAnalysisDisplayOptionsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "KinematicAnalysisDisplayOptions.pb",
                defaultGenerator: GetDefaultKinematicAnalysisDisplayOptions,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<KinematicAnalysisDisplayOptions>(s)
            );
            // The generator reads the theme when it runs. Whether a value already stored in this
            // file follows a later theme change depends on the provider, not on this class.
            Stereonet2DDisplayOptionsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "Stereonet2DDisplayOptionsDefaults.pb",
                defaultGenerator: GetDefaultStereonet2DDisplayOptions,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<Stereonet2DDisplayOptions>(s)
            );
            Stereonet3DDisplayOptionsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "Stereonet3DDisplayOptionsDefaults.pb",
                defaultGenerator: GetDefaultStereonet3DDisplayOptions,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<Stereonet3DDisplayOptions>(s)
            );
            // Like the 2D and 3D stereonet entries, the coded fallback picks its background from
            // the theme at call time.
            RockMassDisplayOptionsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "RockMassDisplayOptionsDefaults.pb",
                defaultGenerator: GetDefaultRockMassDisplayOptions,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<RockMassDisplayOptions>(s)
            );
            // A stored EntityColorOptions value also reaches the text, line, arrow, shape,
            // measurement and global-plane defaults through defaultEntityColorOptions, so editing
            // it shifts all of those together.
            EntityColorOptionsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "EntityColorOptionsDefaults.pb",
                defaultGenerator: GetDefaultEntityColorOptions,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<EntityColorOptions>(s)
            );
            // This field lacks the Defaults suffix that the other provider fields carry. The
            // GeneralSymbolDisplayOptions entry in DefaultsFactory reads it under this name.
            GeneralSymbolDisplayOptionsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "GeneralSymbolDisplayOptionsDefaults.pb",
                defaultGenerator: GetDefaultGeneralSymbolDisplayOptions,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<GeneralSymbolDisplayOptions>(s)
            );
            // Whole-object protobuf round trip for the rosette plot colors, grid lines and label
            // font.
            RosettePlotDisplayOptionsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "RosettePlotDisplayOptionsDefaults.pb",
                defaultGenerator: GetDefaultRosettePlotDisplayOptions,
                serializer: (s, x) => Serializer.Serialize(s, x),
                deserializer: s => Serializer.Deserialize<RosettePlotDisplayOptions>(s)
            );
            // The serializer writes only x.LegendSymbols as a bare list, so the
            // QualitativeQuantitativeAnalysisSettings part of SymbolicSettings is never stored.
            SymbolicSettingsDefaultsProvider = streamDefaultsProviderFactory?.Create(
                fileName: "SymbolicSettingsDefaults.pb",
                defaultGenerator: GetDefaultSymbolSettings,
                //LegendSymbols uses its current default state
                serializer: (s, x) => Serializer.Serialize(s, x.LegendSymbols),
                deserializer: s =>
                {
                    // A fresh coded SymbolicSettings supplies every property other than the
                    // legend. As a result, the analysis settings always load at their coded
                    // values, whatever the caller held when the list was saved.
                    var settings = GetDefaultSymbolSettings();
                    // The stored list replaces the coded 21-entry legend wholesale. A saved list
                    // of a different length or order comes back exactly as saved; no entries are
                    // merged.
                    var legendSymbols = Serializer.Deserialize<List<SymbolDisplaySetting>>(s);
                    settings.LegendSymbols = legendSymbols;

                    return settings;
                } 
            );

            // Each entry maps a type to a generator. For the provider-backed types, `?.` yields
            // null when the provider is absent, and `??` then falls to the coded method; the same
            // fallback applies if Defaults() itself returns null. The lambdas read the provider
            // fields when they are invoked, not when they are registered. Every other entry calls
            // its method directly, which builds a new object on each call.
            DefaultsFactory = new DefaultFactory
            (
                new DefaultFactory.DefaultHelper<SetStatisticsSettings>(GetDefaultSetStatisticsSettings),
                new DefaultFactory.DefaultHelper<SetEntityOptions>(GetDefaultSetEntityOptions),
                new DefaultFactory.DefaultHelper<FoldEntityOptions>(GetDefaultFoldEntityOptions),
                new DefaultFactory.DefaultHelper<UserPlaneEntityOptions>(GetDefaultUserPlaneEntityOptions),
                new DefaultFactory.DefaultHelper<StereonetProjectionMode>(GetDefaultStereonetProjectionMode),
                new DefaultFactory.DefaultHelper<KinematicAnalysisDisplayOptions>(() => KinematicAnalysisDisplayOptionsDefaultsProvider?.Defaults() ?? GetDefaultKinematicAnalysisDisplayOptions()),
                new DefaultFactory.DefaultHelper<Stereonet2DDisplayOptions>(() => Stereonet2DDisplayOptionsDefaultsProvider?.Defaults() ?? GetDefaultStereonet2DDisplayOptions()),
                new DefaultFactory.DefaultHelper<Stereonet3DDisplayOptions>(() => Stereonet3DDisplayOptionsDefaultsProvider?.Defaults() ?? GetDefaultStereonet3DDisplayOptions()),
                new DefaultFactory.DefaultHelper<RockMassDisplayOptions>(() => RockMassDisplayOptionsDefaultsProvider?.Defaults() ?? GetDefaultRockMassDisplayOptions()),
                new DefaultFactory.DefaultHelper<GeneralSymbolDisplayOptions>(() => GeneralSymbolDisplayOptionsProvider?.Defaults() ?? GetDefaultGeneralSymbolDisplayOptions()),
                new DefaultFactory.DefaultHelper<EntityColorOptions>(() => EntityColorOptionsDefaultsProvider?.Defaults() ?? GetDefaultEntityColorOptions()),
                new DefaultFactory.DefaultHelper<RosettePlotDisplayOptions>(() => RosettePlotDisplayOptionsDefaultsProvider?.Defaults() ?? GetDefaultRosettePlotDisplayOptions()),
                new DefaultFactory.DefaultHelper<JointSpacingAnalysisSettings>(GetDefaultJointSpacingAnalysisSettings),
                new DefaultFactory.DefaultHelper<JointFrequencyAnalysisSettings>(GetDefaultJointFrequencyAnalysisSettings),
                new DefaultFactory.DefaultHelper<RQDAnalysisSettings>(GetDefaultRQDAnalysisSettings),
                new DefaultFactory.DefaultHelper<CumulativePlotSettings>(GetDefaultCumulativePlotSettings),
                new DefaultFactory.DefaultHelper<HistogramPlotSettings>(GetDefaultHistogramPlotSettings),
                new DefaultFactory.DefaultHelper<ScatterPlotSettings>(GetDefaultScatterPlotSettings),
                new DefaultFactory.DefaultHelper<ContourOptions>(GetDefaultContourOptions),
                new DefaultFactory.DefaultHelper<VectorDensityContourSettings>(GetDefaultVectorDensityContourSettings),
                new DefaultFactory.DefaultHelper<QuantitativeContourSettings>(GetDefaultQuantitativeContourSettings),
                new DefaultFactory.DefaultHelper<IntersectionOptions>(GetDefaultIntersectionOptions),
                new DefaultFactory.DefaultHelper<KinematicAnalysisSettings>(GetDefaultKinematicAnalysisSettings),
                new DefaultFactory.DefaultHelper<QualitativeQuantitativeAnalysisSettings>(GetDefaultQualitativeQuantitativeAnalysisSettings),
                new DefaultFactory.DefaultHelper<SymbolicSettings>(() => SymbolicSettingsDefaultsProvider?.Defaults() ?? GetDefaultSymbolSettings()),
                new DefaultFactory.DefaultHelper<RosetteSettings>(GetDefaultRosetteSettings),
                new DefaultFactory.DefaultHelper<FontOptions>(GetDefaultFontOptions),
                new DefaultFactory.DefaultHelper<OrientationDataSet>(GetDefaultOrientationDataSet),
                new DefaultFactory.DefaultHelper<TextToolEntityInfo>(GetDefaultTextToolEntityInfo),
                new DefaultFactory.DefaultHelper<LineToolEntityInfo>(GetDefaultLineToolEntityInfo),
                new DefaultFactory.DefaultHelper<ArrowToolEntityInfo>(GetDefaultArrowToolEntityInfo),
                new DefaultFactory.DefaultHelper<PolylineToolEntityInfo>(GetDefaultPolylineToolEntityInfo),
                new DefaultFactory.DefaultHelper<PolygonToolEntityInfo>(GetDefaultPolygonToolEntityInfo),
                new DefaultFactory.DefaultHelper<RectangleToolEntityInfo>(GetDefaultRectangleToolEntityInfo),
                new DefaultFactory.DefaultHelper<EllipseToolEntityInfo>(GetDefaultEllipseToolEntityInfo),
                new DefaultFactory.DefaultHelper<ConeToolEntityInfo>(GetDefaultConeToolEntityInfo),
                new DefaultFactory.DefaultHelper<TrendLineToolEntityInfo>(GetDefaultTrendLineToolEntityInfo),
                new DefaultFactory.DefaultHelper<PitchGridToolEntityInfo>(GetDefaultPitchGridToolEntityInfo),
                new DefaultFactory.DefaultHelper<MeasureAngleToolEntityInfo>(GetDefaultMeasureAngleToolEntityInfo),
                new DefaultFactory.DefaultHelper<LineIntersectionCalculatorToolEntityInfo>(GetDefaultLineIntersectionCalculatorToolEntityInfo),
                new DefaultFactory.DefaultHelper<PlaneIntersectionCalculatorToolEntityInfo>(GetDefaultPlaneIntersectionCalculatorToolEntityInfo),
                new DefaultFactory.DefaultHelper<TraverseEntityOptions>(GetDefaultTraverseEntityOptions),
                new DefaultFactory.DefaultHelper<SyntheticJointsSettings>(GetDefaultSyntheticJointsSettings),
                new DefaultFactory.DefaultHelper<ProjectSummary>(() => ProjectSummaryDefaultsProvider?.Defaults() ?? GetDefaultProjectSummary()),
                new DefaultFactory.DefaultHelper<Stereonet2DView>(GetDefaultStereonet2DView),
                new DefaultFactory.DefaultHelper<Stereonet3DView>(GetDefaultStereonet3DView),
                new DefaultFactory.DefaultHelper<RosetteView>(GetDefaultRosetteView),
                new DefaultFactory.DefaultHelper<RotateDataSettings>(GetDefaultRotateDataSettings),
                new DefaultFactory.DefaultHelper<ProjectSettings>(GetDefaultProjectSettings),
                new DefaultFactory.DefaultHelper<WeightingSettings>(GetDefaultWeightingSettings),
                new DefaultFactory.DefaultHelper<ManualClusterAnalysisSettings>(GetDefaultManualClusterAnalysisSettings),
                new DefaultFactory.DefaultHelper<Stereonet2DPresetOptions>(GetDefaultStereonet2DPresetOptions),
                new DefaultFactory.DefaultHelper<Stereonet3DPresetOptions>(GetDefaultStereonet3DPresetOptions),
                new DefaultFactory.DefaultHelper<RosettePresetOptions>(GetDefaultRosettePresetOptions),
                new DefaultFactory.DefaultHelper<DisplayOptions>(GetDefaultDisplayOptions),
                new DefaultFactory.DefaultHelper<AutomaticClusterAnalysisSettings>(GetDefaultAutomaticClusterAnalysisSettings),
                new DefaultFactory.DefaultHelper<System.Drawing.Color[]>(() => ClusterColorsDefaultsProvider?.Defaults() ?? GetDefaultClusterColors()),
                new DefaultFactory.DefaultHelper<ImportCSVTraverseDataSettings>(GetDefaultImportCSVTraverseDataSettings),
                new DefaultFactory.DefaultHelper<ImportCSVSurveyDataSettings>(GetDefaultImportCSVSurveyDataSettings),
                new DefaultFactory.DefaultHelper<ImportCSVDiscontinuitiesDataSettings>(GetDefaultImportCSVDiscontinuitiesDataSettings),
                new DefaultFactory.DefaultHelper<ImportCSVWizardSettings>(GetDefaultImportCSVWizardSettings)
            );
        }

        /// <summary>
        /// Assigned once, at the end of the constructor, and null before that. Any code that runs
        /// during construction and reads it, including defaultEntityColorOptions, would throw
        /// NullReferenceException.
        /// </summary>
        public DefaultFactory DefaultsFactory { get; }

        /// <summary>
        /// Evaluated again on every access: it asks DefaultsFactory for the EntityColorOptions
        /// entry registered above, which prefers the stored provider value. An initializer that
        /// reads it twice, such as GlobalMean and then GlobalBestFit in the preset options,
        /// performs two separate lookups.
        /// </summary>
        private EntityColorOptions defaultEntityColorOptions => DefaultsFactory.GetDefault<EntityColorOptions>();
        

        //DEFAULT METHODS

        public DipsAPI.SetStatisticsSettings GetDefaultSetStatisticsSettings() => new DipsAPI.SetStatisticsSettings
        {
            OneStdDev = false,
            TwoStdDev = false,
            ThreeStdDev = false,
            UseCustomInterval = false,
            CustomInterval = 50,
        };
        /// <summary>
        /// The cone colors come from proj.EntityColorDisplayOptions.Value, the project's current
        /// colors, not from DefaultsFactory. The same call can therefore return different colors as
        /// the project's options change. The plane flags match the user-plane defaults below.
        /// </summary>
        public DipsAPI.SetEntityOptions GetDefaultSetEntityOptions() => new DipsAPI.SetEntityOptions
        {
            PlaneOptions = new PlaneOptions
            {
                ShowPlane = true,
                ShowMarkerTicks = false,
                ShowPole = true,
                ShowDaylightEnvelope = false,
                ShowPoleLabel = true,
                ShowPlaneLabel = true,
            },
            ShowConfidenceCones = false,
            ConfidenceConeColor = proj.EntityColorDisplayOptions.Value.Confidence,
            ShowVariabilityCones = false,
            VariabilityConeColor = proj.EntityColorDisplayOptions.Value.Variability,
        };
        /// <summary>
        /// Uses the same six plane flags as the set defaults. Lineations start hidden, with a new
        /// empty list on each call, so callers can add to it without touching any other default.
        /// </summary>
        public DipsAPI.UserPlaneEntityOptions GetDefaultUserPlaneEntityOptions() => new DipsAPI.UserPlaneEntityOptions
        {
            PlaneOptions = new PlaneOptions
            {
                ShowPlane = true,
                ShowMarkerTicks = false,
                ShowPole = true,
                ShowDaylightEnvelope = false,
                ShowPoleLabel = true,
                ShowPlaneLabel = true,
            },
            ShowLineations = false,
            Lineations = new List<Lineation>(),
        };

        /// <summary>
        /// The same visibility flags as PlaneOptions, set directly on the fold options; there is no
        /// daylight-envelope flag here.
        /// </summary>
        public DipsAPI.FoldEntityOptions GetDefaultFoldEntityOptions() => new DipsAPI.FoldEntityOptions
        {
            ShowPlane = true,
            ShowMarkerTicks = false,
            ShowPole = true,
            ShowPoleLabel = true,
            ShowPlaneLabel = true,
        };

        /// <summary>
        /// The critical zone is filled in red, with yellow for both the secondary and tertiary
        /// colors, at 30 percent transparency. The slope plane line is orange and 3 wide; the
        /// construction and zone lines are black and 2 wide.
        /// </summary>
        public DipsAPI.KinematicAnalysisDisplayOptions GetDefaultKinematicAnalysisDisplayOptions() => new DipsAPI.KinematicAnalysisDisplayOptions
        {
            ShowConstructionLines = true,
            ShowCriticalZoneOutline = true,
            ShowSlopePlaneLine = true,
            ShowCriticalZoneFill = true, 
            ConstructionLine = new LineFormat { LineColor = Color.Black, LineWidth = 2 }, 
            SlopePlaneLine = new LineFormat { LineColor = Color.Orange, LineWidth = 3 }, 
            CriticalZoneLine = new LineFormat { LineColor = Color.Black, LineWidth = 2 }, 
            CriticalZonePrimaryColor = Color.Red, 
            CriticalZoneSecondaryColor = Color.Yellow, 
            CriticalZoneTertiaryColor = Color.Yellow,
            CriticalZoneTransparencyPercentage = 30,
        };
        /// <summary>
        /// IsDarkMode is read each time this runs. Dark mode gives a background of RGB 45,45,48 and
        /// white labels; light mode gives a white background and black labels. The stereonet face
        /// stays white and the grid lines stay black in both themes.
        /// </summary>
        public DipsAPI.Stereonet2DDisplayOptions GetDefaultStereonet2DDisplayOptions() => new DipsAPI.Stereonet2DDisplayOptions
        {
            TrendLabelMode = eStereonetTrendLabelMode.NoLabel,
            ShowCrosshairs = false,
            ShowCenterCross = true,
            ShowExteriorTicks = true,
            ShowPerimeterCircle = true,
            OuterGridLine = new LineFormat { LineColor = Color.Black, LineWidth = 3 }, 
            InnerGridLine = new LineFormat { LineColor = Color.Black, LineWidth = 1 }, 
            StereonetColor = Color.White,
            BackgroundColor = ThemeControl.IsDarkMode() ? Color.FromArgb(45, 45, 48) : Color.White,
            OuterTickSpacingInDegrees = 10,
            LabelsFont = new TextFormat 
            { 
                TextColor = ThemeControl.IsDarkMode() ? Color.White : Color.Black,
                FontSize = 10, 
                FontName = defaultFontName 
            },
        };

        /// <summary>
        /// The background follows the same dark and light rule as the 2D stereonet. Axes are
        /// hidden, while the center cross and directional arrows are shown.
        /// </summary>
        public DipsAPI.Stereonet3DDisplayOptions GetDefaultStereonet3DDisplayOptions() => new DipsAPI.Stereonet3DDisplayOptions
        {
            ShowCenterCross = true,
            ShowAxes = false,
            BackgroundColor = ThemeControl.IsDarkMode() ? Color.FromArgb(45, 45, 48) : Color.White,
            ShowDirectionalArrows = true,
        };

        /// <summary>
        /// The background and text color are chosen from the theme when this runs. Axes are shown
        /// by default, unlike in the 3D stereonet.
        /// </summary>
        public DipsAPI.RockMassDisplayOptions GetDefaultRockMassDisplayOptions() => new DipsAPI.RockMassDisplayOptions
        {
            BackgroundColor = ThemeControl.IsDarkMode() ? Color.FromArgb(45, 45, 48) : Color.White,
            TextColor = ThemeControl.IsDarkMode() ? Color.White : Color.Black,
            ShowAxes = true,
        };

        /// <summary>
        /// The coded palette that feeds defaultEntityColorOptions when no stored value exists.
        /// Confidence and GlobalBestFit share DarkBlue, and Fold, Cone and TrendLine share Teal.
        /// </summary>
        public DipsAPI.EntityColorOptions GetDefaultEntityColorOptions() => new DipsAPI.EntityColorOptions
        {
            SetColor = Color.Red,
            UserPlane = Color.Green,
            Variability = Color.Orange,
            Confidence = Color.DarkBlue,
            Fold = Color.Teal,
            GlobalMean = Color.DarkGreen,
            GlobalBestFit = Color.DarkBlue,
            Cone = Color.Teal,
            TrendLine = Color.Teal,
            PitchGrid = Color.LightGray,
            AnnotativeTools = Color.Black,
            MeasurementTools = Color.Gray,
        };

        /// <summary>
        /// Pole, dip, critical and grid-intersection symbols use scale 4; other intersections and
        /// traverses use scale 8. Each critical variant differs from its plain one only in its
        /// colors. Traverses are the only symbols drawn as upward triangles.
        /// </summary>
        public DipsAPI.GeneralSymbolDisplayOptions GetDefaultGeneralSymbolDisplayOptions() => new DipsAPI.GeneralSymbolDisplayOptions
        {
            AllSymbolScalePercentage = 100,
            PoleVectors = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.Circle,
                BorderColor = Color.Black,
                IsFill = true,
                FillColor = Color.White,
                SymbolScale = 4
            },
            DipVectors = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.Circle,
                BorderColor = Color.Black,
                IsFill = true,
                FillColor = Color.White,
                SymbolScale = 4
            },
            CriticalVectors = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.Circle,
                BorderColor = Color.DarkRed,
                IsFill = true,
                FillColor = Color.Red,
                SymbolScale = 4
            },
            IntersectionGrid = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.Circle,
                BorderColor = Color.Blue,
                IsFill = true,
                FillColor = Color.Gray,
                SymbolScale = 4
            },
            CriticalIntersectionGrid = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.Circle,
                BorderColor = Color.Red,
                IsFill = true,
                FillColor = Color.Gray,
                SymbolScale = 4
            },
            IntersectionOther = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.Circle,
                BorderColor = Color.Blue,
                IsFill = true,
                FillColor = Color.Gray,
                SymbolScale = 8
            },
            CriticalIntersectionOther = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.Circle,
                BorderColor = Color.Red,
                IsFill = true,
                FillColor = Color.Gray,
                SymbolScale = 8
            },
            Traverses = new SymbolDisplaySetting
            {
                SymbolStyle = eSymbolStyle.TriangleUp,
                BorderColor = Color.ForestGreen,
                IsFill = true,
                FillColor = Color.ForestGreen,
                SymbolScale = 8
            },
        };

        /// <summary>
        /// The outer grid line, stereonet face, background and label color follow the theme, but
        /// the inner grid line stays black in both themes. Trend labels default to NSEW, whereas
        /// the 2D stereonet defaults to NoLabel.
        /// </summary>
        public DipsAPI.RosettePlotDisplayOptions GetDefaultRosettePlotDisplayOptions() => new DipsAPI.RosettePlotDisplayOptions
        {
            TrendLabelMode = eStereonetTrendLabelMode.NSEW,
            OuterGridLine = new LineFormat { LineColor = ThemeControl.IsDarkMode() ? Color.White : Color.Black, LineWidth = 3 },
            InnerGridLine = new LineFormat { LineColor = Color.Black, LineWidth = 1 },
            StereonetColor = ThemeControl.IsDarkMode() ? Color.FromArgb(45, 45, 48) : Color.White, 
            BackgroundColor = ThemeControl.IsDarkMode() ? Color.FromArgb(45, 45, 48) : Color.White,
            LabelsFont = new TextFormat { TextColor = ThemeControl.IsDarkMode() ? Color.White : Color.Black, FontSize = 10, FontName = defaultFontName },
            ShowExteriorTicks = true,
            OuterTickSpacingInDegrees = 10,
            FillColor = Color.ForestGreen,
        };
        /// <summary>
        /// A custom range of 0 to 10 is stored but not applied. The ten intervals are colored by
        /// interpolating in RGB from white to red, and CustomColors starts as an empty list because
        /// the color table method is Interpolate.
        /// </summary>
        public ContourOptions GetDefaultContourOptions() => new ContourOptions
        {
            CustomRange = new CustomRange
            {
                ApplyCustomRange = false,
                Min = 0,
                Max = 10,
            },
            Intervals = 10,
            MinColor = Color.White,
            MaxColor = Color.Red,
            ContourMode = eContourMode.Filled,
            ColorInterpolationMethod = eColorInterpolationMethod.RGBLinear,
            FillBelowMinimum = true,
            FillAboveMaximum = true,
            CustomColors = new List<Color>(),
            ContourColorTableMethod = eContourColorTableMethod.Interpolate,
        };
        /// <summary>
        /// Fisher density with a count circle of 1 percent. GetDefaultStereonet2DView and
        /// GetDefaultStereonet3DView each call this twice, so the pole and intersection settings
        /// are separate objects.
        /// </summary>
        public VectorDensityContourSettings GetDefaultVectorDensityContourSettings() => new VectorDensityContourSettings
        {
            DensityDistribution = eDensityDistribution.Fisher,
            CountCircleSizePercent = 1,
        };
        /// <summary>
        /// LocalAngle is π/2 radians, which is 90 degrees. The contoured column defaults to Trend,
        /// and the interpolation is inverse distance.
        /// </summary>
        public QuantitativeContourSettings GetDefaultQuantitativeContourSettings() => new QuantitativeContourSettings
        {
            Interpolation = eInterpolation.InverseDistance,
            LocalAngle = AngleData.FromRadians(Math.PI / 2),
            SelectedColumn = ColumnDataDescriptors.Trend,
        };
        /// <summary>
        /// No set is selected (Set is null) and the traverse list is empty, so the caller must
        /// choose the data. There are 20 intervals. All seven distributions are enabled in the
        /// filter, but the filter is off, and the 0 to 0 custom range is not applied.
        /// </summary>
        public JointSpacingAnalysisSettings GetDefaultJointSpacingAnalysisSettings() => new JointSpacingAnalysisSettings
        {
            SpacingOption = eSpacingOption.TrueSpacing,
            Set = null,
            Traverses = new List<AppAPI.ProtoReference<OrientationDataSet>>(),
            NumIntervals = 20,
            ShowBestFitDistribution = false,
            CustomOptions = new CustomHistogramOptions
            {
                CustomRange = new CustomRange { ApplyCustomRange = false, Min = 0, Max = 0 },
                ApplyDistributionFilter = false,
                DistributionFilter = new StatisticalDistributionFilter
                {
                    NormalDistribution = true,
                    UniformDistribution = true,
                    TriangularDistribution = true,
                    BetaDistribution = true,
                    ExponentialDistribution = true,
                    GammaDistribution = true,
                    LognormalDistribution = true
                }
            }
        };
        /// <summary>
        /// A discrete window of 1.0 m, with a move increment of 0.1 m. Each LengthData gets its own
        /// new "m" formatter, unlike the shared LengthMeter.Formatter used by the orientation data
        /// set.
        /// </summary>
        public JointFrequencyAnalysisSettings GetDefaultJointFrequencyAnalysisSettings() => new JointFrequencyAnalysisSettings
        {
            Interval = new Interval
            {
                IntervalOption = eIntervalOption.Discrete,
                DistanceInterval = new LengthData(1.0, new DataFormatter("m")),
                DistanceMoveIncrement = new LengthData(0.1, new DataFormatter("m")),
            },
            Traverses = new List<AppAPI.ProtoReference<OrientationDataSet>>(),
            IsWeighted = false,
        };

        /// <summary>
        /// The same 1.0 m window and 0.1 m increment as joint frequency, plus a 0.1 m intact-core
        /// cutoff. The traverse list starts empty.
        /// </summary>
        public RQDAnalysisSettings GetDefaultRQDAnalysisSettings() => new RQDAnalysisSettings
        {
            Interval = new Interval
            {
                IntervalOption = eIntervalOption.Discrete,
                DistanceInterval = new LengthData(1.0, new DataFormatter("m")),
                DistanceMoveIncrement = new LengthData(0.1, new DataFormatter("m"))
            },
            IntactCoreCutoffLength = new LengthData(0.1, new DataFormatter("m")),
            Traverses = new List<AppAPI.ProtoReference<OrientationDataSet>>(),
        };
        /// <summary>
        /// 30 bins over the Trend column, unweighted.
        /// </summary>
        public CumulativePlotSettings GetDefaultCumulativePlotSettings() => new CumulativePlotSettings
        {
            SelectedColumn = ColumnDataDescriptors.Trend,
            NumBins = 30,
            IsWeighted = false,
        };
        /// <summary>
        /// The distribution filter block is identical to the joint spacing one: all seven
        /// distributions are on, but the filter is not applied. Relative frequency is shown, and
        /// the best-fit curve is off.
        /// </summary>
        public HistogramPlotSettings GetDefaultHistogramPlotSettings() => new HistogramPlotSettings
        {
            SelectedColumn = ColumnDataDescriptors.Trend,
            NumBins = 30,
            ShowBestFitDistribution = false,
            ShowRelativeFrequency = true,
            CustomOptions = new CustomHistogramOptions
            {
                CustomRange = new CustomRange { ApplyCustomRange = false, Min = 0, Max = 0 },
                ApplyDistributionFilter = false,
                DistributionFilter = new StatisticalDistributionFilter
                {
                    NormalDistribution = true,
                    UniformDistribution = true,
                    TriangularDistribution = true,
                    BetaDistribution = true,
                    ExponentialDistribution = true,
                    GammaDistribution = true,
                    LognormalDistribution = true
                }
            },
            IsWeighted = false,
        };
        /// <summary>
        /// Plots Trend on X against Plunge on Y, with no regression line.
        /// </summary>
        public ScatterPlotSettings GetDefaultScatterPlotSettings() => new ScatterPlotSettings
        {
            SelectedColumnX = ColumnDataDescriptors.Trend,
            SelectedColumnY = ColumnDataDescriptors.Plunge,
            ShowRegressionLine = false,
            IsWeighted = false,
        };
        /// <summary>
        /// Set-versus-set pole intersections, with both SetA and SetB null, so a fresh value names
        /// no sets to intersect.
        /// </summary>
        public IntersectionOptions GetDefaultIntersectionOptions() => new IntersectionOptions
        {
            IntersectionType = eIntersectionType.SetVersusSetPoleIntersections,
            SetVersusSet = new SetVersusSet
            {
                SetA = null,
                SetB = null,
            },
        };
        /// <summary>
        /// Planar sliding on a slope dipping 70 degrees toward 0 degrees, with a 30 degree friction
        /// angle and 20 degree lateral limits. These angles are given in degrees, while most other
        /// angle defaults here are built from radians.
        /// </summary>
        public KinematicAnalysisSettings GetDefaultKinematicAnalysisSettings() => new KinematicAnalysisSettings
        {
            FailureModeOption = eFailureModeOption.PlanarSliding,
            SlopeDip = AngleData.FromDegrees(70),
            SlopeDipDirection = AngleData.FromDegrees(0),
            FrictionAngle = AngleData.FromDegrees(30),
            LateralLimits = AngleData.FromDegrees(20),
        };
        /// <summary>
        /// The custom range runs from double.MinValue, the most negative finite double, to
        /// double.MaxValue, so even if it were applied it would exclude no finite value. It uses 7
        /// bins on Trend, and the allocation list starts empty.
        /// </summary>
        public QualitativeQuantitativeAnalysisSettings GetDefaultQualitativeQuantitativeAnalysisSettings() => new QualitativeQuantitativeAnalysisSettings
        {
            AnalysisType = eAnalysisType.Quantitative,
            AllocatedItems = new List<string>(),
            CustomRange = new CustomRange
            {
                ApplyCustomRange = false,
                Min = double.MinValue,
                Max = double.MaxValue,
            },
            NumBins = 7,
            Logarithmic = false,
            SelectedColumn = ColumnDataDescriptors.Trend,
            IsWeighted = false,
        };
        /// <summary>
        /// There are 21 legend entries, all with a white fill and scale 5, cycling through the same
        /// shapes with different border colors. This list is the only part that the
        /// SymbolicSettings provider writes to its file; the nested analysis settings always come
        /// from the call on the next line.
        /// </summary>
        public SymbolicSettings GetDefaultSymbolSettings() => new SymbolicSettings
        {
            QualitativeQuantitativeAnalysisSettings = GetDefaultQualitativeQuantitativeAnalysisSettings(),
            LegendSymbols = new List<SymbolDisplaySetting>
            {
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Circle,       BorderColor = Color.Black,          IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.CrossDiagonal,                BorderColor = Color.Red,            IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Square,           BorderColor = Color.Green,          IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Square,       BorderColor = Color.OrangeRed,      IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Asterisk,             BorderColor = Color.DodgerBlue,     IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Circle,           BorderColor = Color.Goldenrod,      IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.CrossVertical,            BorderColor = Color.Blue,           IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.TriangleUp,     BorderColor = Color.Red,            IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Diamond,          BorderColor = Color.MediumPurple,   IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Diamond,        BorderColor = Color.Magenta,        IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Circle,       BorderColor = Color.MediumPurple,   IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.CrossDiagonal,                BorderColor = Color.OrangeRed,      IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Square,           BorderColor = Color.Goldenrod,      IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Square,       BorderColor = Color.Pink,           IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Asterisk,             BorderColor = Color.Purple,         IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Circle,           BorderColor = Color.DarkGreen,      IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.CrossVertical,            BorderColor = Color.GreenYellow,    IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.TriangleUp,     BorderColor = Color.LightCoral,     IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Diamond,          BorderColor = Color.Maroon,         IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Diamond,        BorderColor = Color.Indigo,         IsFill = true, FillColor = Color.White, SymbolScale = 5 },
                new SymbolDisplaySetting { SymbolStyle = eSymbolStyle.Asterisk,             BorderColor = Color.Navy,           IsFill = true, FillColor = Color.White, SymbolScale = 5 },
            },
        };
        /// <summary>
        /// The sight line has trend 0 and plunge π/2, that is, vertical. The angles run from π/4
        /// (45 degrees) to π/2 (90 degrees), and 36 bins start at strike 0.
        /// </summary>
        public RosetteSettings GetDefaultRosetteSettings() => new RosetteSettings
        {
            SightLineOrientation = TrendPlunge.FromRadianTrendPlunge(0, Math.PI / 2), 
            MinAngle = AngleData.FromRadians(Math.PI / 4), 
            MaxAngle = AngleData.FromRadians(Math.PI / 2), 
            StartBinStrike = AngleData.FromRadians(0), 
            NumBins = 36, 
            CustomScaling = false, 
            NumPlanesPerCircleIncrement = 1, 
            IsWeighted = false };
        /// <summary>
        /// 10-point Arial, with no italic, bold or underline.
        /// </summary>
        public FontOptions GetDefaultFontOptions() => new FontOptions
        {
            Italic = false,
            Bold = false,
            Underlined = false,
            FontSize = 10,
            FontName = defaultFontName,
        };
        /// <summary>
        /// Point data uses the trend/plunge convention, while discontinuities use dip/dip
        /// direction. Every unit is the shared LengthMeter.Formatter, and all angles and the depth
        /// are zero. The lists and column collections are new on each call, so data added to one
        /// set does not leak into another.
        /// </summary>
        public OrientationDataSet GetDefaultOrientationDataSet() => new OrientationDataSet
        {
            Name = "Orientation Data",
            OrientationDataType = eOrientationDataType.SpotMapping,
            OrientationConvention = eOrientationConvention.TrendPlungeOrientation,
            DiscontinuityOrientationConvention = eOrientationConvention.DipDipDirectionOrientation,
            GlobalPosition = new LatLong(),
            LocalPosition = new Vector3(),
            Orient1 = AngleData.FromRadians(0),
            Orient2 = AngleData.FromRadians(0),
            Orient3 = AngleData.FromRadians(0),
            Declination = AngleData.FromRadians(0),
            DeSurveyOption = eDeSurveryOption.LinearAtSegmentEnds,
            TraverseElevationUnit = LengthMeter.Formatter,
            TraverseXYZUnit = LengthMeter.Formatter,
            TraverseDepthUnit = LengthMeter.Formatter,
            SurveyDistanceUnit = LengthMeter.Formatter,
            DiscontinuityDistanceUnit = LengthMeter.Formatter,
            DiscontinuityXYZUnit = LengthMeter.Formatter,
            DiscontinuityPersistenceUnit = LengthMeter.Formatter,
            DiscontinuityExtraColumns = new CustomColumnCollection(),
            DiscontinuityList = new List<DiscontinuityData>(),
            SurveyExtraColumns = new CustomColumnCollection(),
            SurveyList = new List<SurveyData>(),
            Depth = 0,
        };
        /// <summary>
        /// Returns a new object identical to GetDefaultOrientationDataSet. It has no
        /// DefaultsFactory entry, so it is reached only by calling it directly.
        /// </summary>
        public OrientationDataSet GetDefaultTraverseEntityInfo() => GetDefaultOrientationDataSet();
        /// <summary>
        /// The traverse label is shown; the full point set and the blind zone are hidden.
        /// </summary>
        public TraverseEntityOptions GetDefaultTraverseEntityOptions() => new TraverseEntityOptions
        {
            ShowAllPoints = false,
            ShowLabel = true,
            ShowBlindZone = false,
        };
        /// <summary>
        /// Anchored at the logical origin, with an applied white fill. The outline takes the
        /// AnnotativeTools color through defaultEntityColorOptions, while the text itself stays
        /// black. The text starts empty and is centered.
        /// </summary>
        public TextToolEntityInfo GetDefaultTextToolEntityInfo() => new TextToolEntityInfo
        {
            Name = "Text",
            AnchorPoint = new AnchorPoint
            {
                CoordinateOption = eAnchorCoordinateOption.Logical,
                LogicalPoint = new Vector2D { X = 0, Y = 0 }
            },
            FillFormat = new FillFormat
            {
                ApplyFill = true,
                FillColor = Color.White
            },
            LineFormat = new LineFormat
            {
                LineColor = defaultEntityColorOptions.AnnotativeTools,
                LineWidth = 2
            },
            TextFormat = new TextFormat
            {
                TextHorizontalAlignment = eTextHorizontalAlignment.Center,
                TextColor = Color.Black,
                FontName = defaultFontName,
                FontSize = 10,
            },
            Text = string.Empty
        };

        /// <summary>
        /// Both anchors sit at logical (0, 0), so the default line has zero length until an end is
        /// moved. Its color comes from defaultEntityColorOptions.
        /// </summary>
        public LineToolEntityInfo GetDefaultLineToolEntityInfo() => new LineToolEntityInfo
        {
            Name = "Line",
            AnchorPoint = new AnchorPoint
            {
                CoordinateOption = eAnchorCoordinateOption.Logical,
                LogicalPoint = new Vector2D { X = 0, Y = 0 }
            },
            AnchorPointSecondary = new AnchorPoint
            {
                CoordinateOption = eAnchorCoordinateOption.Logical,
                LogicalPoint = new Vector2D { X = 0, Y = 0 }
            },
            LineFormat = new LineFormat
            {
                LineColor = defaultEntityColorOptions.AnnotativeTools,
                LineWidth = 2
            }
        };

        /// <summary>
        /// Built the same way as the line default, but with ShowArrow on and ShowArrowSecondary
        /// off.
        /// </summary>
        public ArrowToolEntityInfo GetDefaultArrowToolEntityInfo() => new ArrowToolEntityInfo
        {
            Name = "Arrow",
            AnchorPoint = new AnchorPoint
            {
                CoordinateOption = eAnchorCoordinateOption.Logical,
                LogicalPoint = new Vector2D { X = 0, Y = 0 }
            },
            AnchorPointSecondary = new AnchorPoint
            {
                CoordinateOption = eAnchorCoordinateOption.Logical,
                LogicalPoint = new Vector2D { X = 0, Y = 0 }
            },
            LineFormat = new LineFormat
            {
                LineColor = defaultEntityColorOptions.AnnotativeTools,
                LineWidth = 2
            },
            ShowArrow = true,
            ShowArrowSecondary = false
        };

        /// <summary>
        /// Starts with an empty point list and, unlike the polygon, has no fill format.
        /// </summary>
        public PolylineToolEntityInfo GetDefaultPolylineToolEntityInfo() => new PolylineToolEntityInfo
        {
            Name = "Polyline",
            LineFormat = new LineFormat
            {
                LineColor = defaultEntityColorOptions.AnnotativeTools,
                LineWidth = 2
            },
            Points = new List<Vector2D>()
        };

        /// <summary>
        /// The same outline as the polyline, plus an applied white fill; the point list starts
        /// empty.
        /// </summary>
        public PolygonToolEntityInfo GetDefaultPolygonToolEntityInfo() => new PolygonToolEntityInfo
        {
            Name = "Polygon",
            FillFormat = new FillFormat
            {
                ApplyFill = true,
                FillColor = Color.White
            },
            LineFormat = new LineFormat
            {
                LineColor = defaultEntityColorOptions.AnnotativeTools,
                LineWidth = 2
            },
            Points = new List<Vector2D>()
        };

        /// <summary>
        /// Both corners sit at (0, 0), so the default rectangle has zero size until the corners are
        /// set.
        /// </summary>
        public RectangleToolEntityInfo GetDefaultRectangleToolEntityInfo() => new RectangleToolEntityInfo
        {
            Name = "Rectangle",
            FillFormat = new FillFormat
            {
                ApplyFill = true,
                FillColor = Color.White
            },
            LineFormat = new LineFormat
            {
                LineColor = defaultEntityColorOptions.AnnotativeTools,
                LineWidth = 2
            },
            FirstCorner = new Vector2D { X = 0, Y = 0 },
            SecondCorner = new Vector2D { X = 0, Y = 0 }
        };

        /// <summary>
        /// The same fields and values as the rectangle default: a white fill, the annotative
        /// outline and both corners at the origin.
        /// </summary>
        public EllipseToolEntityInfo GetDefaultEllipseToolEntityInfo() => new EllipseToolEntityInfo
        {
            Name = "Ellipse",
            FillFormat = new FillFormat
            {
                ApplyFill = true,
                FillColor = Color.White
            },
            LineFormat = new LineFormat
            {
                LineColor = defaultEntityColorOptions.AnnotativeTools,
                LineWidth = 2
            },
            FirstCorner = new Vector2D { X = 0, Y = 0 },
            SecondCorner = new Vector2D { X = 0, Y = 0 }
        };

        /// <summary>
        /// Pole1 has trend 0 and Pole2 has trend π/2, both with plunge 0, so the two starting
        /// directions are horizontal and 90 degrees apart. The color is the MeasurementTools entry.
        /// </summary>
        public MeasureAngleToolEntityInfo GetDefaultMeasureAngleToolEntityInfo() => new MeasureAngleToolEntityInfo
        {
            IsVisible = true,
            Name = "Measure Angle",
            Color = defaultEntityColorOptions.MeasurementTools,
            Pole1 = TrendPlunge.FromRadianTrendPlunge(0, 0),
            Pole2 = TrendPlunge.FromRadianTrendPlunge(Math.PI / 2, 0)
        };

        /// <summary>
        /// Uses the same two horizontal poles, 90 degrees apart, and the same MeasurementTools
        /// color as the measure-angle default.
        /// </summary>
        public LineIntersectionCalculatorToolEntityInfo GetDefaultLineIntersectionCalculatorToolEntityInfo() => new LineIntersectionCalculatorToolEntityInfo
        {
            IsVisible = true,
            Name = "Line Intersection Calculator",
            Color = defaultEntityColorOptions.MeasurementTools,
            Pole1 = TrendPlunge.FromRadianTrendPlunge(0, 0),
            Pole2 = TrendPlunge.FromRadianTrendPlunge(Math.PI / 2, 0)
        };

        /// <summary>
        /// Uses the same starting poles and color as the line intersection calculator; only the
        /// type and name differ.
        /// </summary>
        public PlaneIntersectionCalculatorToolEntityInfo GetDefaultPlaneIntersectionCalculatorToolEntityInfo() => new PlaneIntersectionCalculatorToolEntityInfo
        {
            IsVisible = true,
            Name = "Plane Intersection Calculator",
            Color = defaultEntityColorOptions.MeasurementTools,
            Pole1 = TrendPlunge.FromRadianTrendPlunge(0, 0),
            Pole2 = TrendPlunge.FromRadianTrendPlunge(Math.PI / 2, 0)
        };

        /// <summary>
        /// Centered on the vertical (trend 0, plunge π/2), with a cone angle of π/6, which is 30
        /// degrees. It is colored with the Cone entry.
        /// </summary>
        public ConeToolEntityInfo GetDefaultConeToolEntityInfo() => new ConeToolEntityInfo
        {
            IsVisible = true,
            Name = "Cone",
            Color = defaultEntityColorOptions.Cone,
            Cone = new Cone
            {
                Center = TrendPlunge.FromRadianTrendPlunge(0, Math.PI / 2),
                ConeAngle = AngleData.FromRadians(Math.PI / 6)
            }
        };

        /// <summary>
        /// A trend of 0 radians, colored with the TrendLine entry.
        /// </summary>
        public TrendLineToolEntityInfo GetDefaultTrendLineToolEntityInfo() => new TrendLineToolEntityInfo
        {
            IsVisible = true,
            Name = "Trend Line",
            Color = defaultEntityColorOptions.TrendLine,
            Trend = AngleData.FromRadians(0)
        };

        /// <summary>
        /// The pole is horizontal at trend 0, and the grid is colored with the PitchGrid entry.
        /// </summary>
        public PitchGridToolEntityInfo GetDefaultPitchGridToolEntityInfo() => new PitchGridToolEntityInfo
        {
            IsVisible = true,
            Name = "Pitch Grid",
            Color = defaultEntityColorOptions.PitchGrid,
            Pole = TrendPlunge.FromRadianTrendPlunge(0, 0)
        };
        /// <summary>
        /// The joint set list starts empty, random joints are off with a quantity of 0, and error
        /// is off with both error angles at zero. The error type and the Fisher definition are
        /// filled in but unused while ApplyError is false.
        /// </summary>
        public SyntheticJointsSettings GetDefaultSyntheticJointsSettings() => new SyntheticJointsSettings
        {
            JointSets = new List<SyntheticJointSet>(),
            ApplyRandomJoints = false,
            RandomJointQuantity = 0,
            ApplyError = false,
            DipError = AngleData.FromRadians(0.0),
            DipDirectionError = AngleData.FromRadians(0.0),
            ErrorType = eSyntheticJointError.RoundOff,
            FisherDistributionDefinition = eFisherDistributionDefinition.FisherK
        };
        /// <summary>
        /// The axis has trend 0 and plunge 0, and the clockwise angle is 0, so applying these
        /// defaults unchanged leaves orientations where they are. Neither sets nor user planes are
        /// rotated.
        /// </summary>
        public RotateDataSettings GetDefaultRotateDataSettings() => new RotateDataSettings
        {
            RotationAxis = TrendPlunge.FromRadianTrendPlunge(0.0, 0.0),
            CWRotationAngle = AngleData.FromRadians(0.0),
            RotateSets = false,
            RotateUserPlanes = false
        };
        /// <summary>
        /// Upper hemisphere, equal angle. Both GetDefaultStereonet2DView and GetDefaultRosetteView
        /// call this, each getting its own instance.
        /// </summary>
        public StereonetProjectionMode GetDefaultStereonetProjectionMode() => new StereonetProjectionMode
        {
            HemisphereDrawOption = eHemisphereDrawOption.Upper,
            ProjectionMethodDrawOption = eProjectionMethodDrawOption.EqualAngle
        };

        /// <summary>
        /// The maximum cluster size is 30 degrees. The entity color is the project's current
        /// SetColor, read through proj and not through DefaultsFactory. The guesses list starts
        /// empty, and the statistics settings are a new coded default.
        /// </summary>
        public ManualClusterAnalysisSettings GetDefaultManualClusterAnalysisSettings() => new ManualClusterAnalysisSettings
        {
            MaximumClusterSize = AngleData.FromDegrees(30),
            EntityColor = proj.EntityColorDisplayOptions.Value.SetColor,
            InitialGuesses = new List<TrendPlunge>(),
            SetStatisticsSettings = GetDefaultSetStatisticsSettings(),
        };

        /// <summary>
        /// Every field is an empty string, never null, so a fresh summary serializes and displays
        /// without null handling.
        /// </summary>
        public ProjectSummary GetDefaultProjectSummary() => new ProjectSummary
        {
            ProjectTitle = "",
            Analysis = "",
            Author = "",
            Company = "",
            DateCreated = "",
            Comment1 = "",
            Comment2 = "",
            Comment3 = "",
            Comment4 = "",
            Comment5 = ""
        };
        /// <summary>
        /// Unlike the 3D view, this one takes its symbol settings from the stored provider when it
        /// exists. A stored legend therefore appears here but not in GetDefaultStereonet3DView.
        /// </summary>
        public Stereonet2DView GetDefaultStereonet2DView()
        {
            // Chooses between the stored and coded settings by testing the provider for null, then
            // uses whatever Defaults() returns.
            var symbolicSettingsDefaults = SymbolicSettingsDefaultsProvider != null ? SymbolicSettingsDefaultsProvider.Defaults() : GetDefaultSymbolSettings();

            // Every nested setting is a new object, so the pole and intersection density settings
            // can be edited independently of each other and of any other view.
            return new Stereonet2DView
            {
                ViewName = DipsDocumentViewModel.STEREONET_2D_VIEW_NAME,
                VectorMode = eVectorMode.Pole,
                IsWeighted = false,
                ProjectionMode = GetDefaultStereonetProjectionMode(), //this maintains the global projection mode toggle between the pole stereonet and dip stereonet views
                SymbolicSettings = symbolicSettingsDefaults,
                PoleVectorDensityContourSettings = GetDefaultVectorDensityContourSettings(),
                IntersectionVectorDensityContourSettings = GetDefaultVectorDensityContourSettings(),
                QuantitativeContourSettings = GetDefaultQuantitativeContourSettings(),
                KinematicAnalysisSettings = GetDefaultKinematicAnalysisSettings(),
                PresetOptions = GetDefaultStereonet2DPresetOptions(),
            };
        }
        /// <summary>
        /// Uses GetDefaultSymbolSettings directly, so stored legend symbols do not reach this view.
        /// No projection mode or kinematic settings are set here.
        /// </summary>
        public Stereonet3DView GetDefaultStereonet3DView() => new Stereonet3DView
        {
            ViewName = DipsDocumentViewModel.STEREONET_3D_VIEW_NAME,
            VectorMode = eVectorMode.Pole,
            IsWeighted = false,
            SymbolicSettings = GetDefaultSymbolSettings(),
            PoleVectorDensityContourSettings = GetDefaultVectorDensityContourSettings(),
            IntersectionVectorDensityContourSettings = GetDefaultVectorDensityContourSettings(),
            QuantitativeContourSettings = GetDefaultQuantitativeContourSettings(),
            PresetOptions = GetDefaultStereonet3DPresetOptions(),
        };
        /// <summary>
        /// The rosette settings, presets and projection mode are each a new instance, separate from
        /// those of the stereonet views.
        /// </summary>
        public RosetteView GetDefaultRosetteView() => new RosetteView
        {
            ViewName = DipsDocumentViewModel.ROSETTE_VIEW_NAME,
            RosetteSettings = GetDefaultRosetteSettings(),
            PresetOptions = GetDefaultRosettePresetOptions(),
            ProjectionMode = GetDefaultStereonetProjectionMode(),
        };
        /// <summary>
        /// Poles are shown as vectors. Intersections, contours, kinematic analysis, the global
        /// planes and the overlay are hidden, while entity groups, tools and legends are visible.
        /// The three contour options are separate objects. The global plane colors come through
        /// defaultEntityColorOptions, which performs a lookup each time.
        /// </summary>
        public Stereonet2DPresetOptions GetDefaultStereonet2DPresetOptions() => new Stereonet2DPresetOptions 
        {
            PoleEntityVisibility = new PoleEntityVisibility
            {
                IsVisible = true,
                Options = new PoleEntityOptions
                {
                    PoleMode = ePoleMode.Vector,
                    ShowPolePlanes = false,
                    ShowPoleVectorLines = false
                },
            },
            IntersectionEntityVisibility = new IntersectionEntityVisibility
            {
                IsVisible = false,
                IntersectionOptions = GetDefaultIntersectionOptions()
            },
            ContourEntityVisibility = new ContourEntityVisibility
            {
                IsVisible = false,
                ContourType = eContourType.PoleVectorDensity,
                PoleVectorDensityContourOptions = GetDefaultContourOptions(),
                IntersectionVectorDensityContourOptions = GetDefaultContourOptions(),
                QuantitativeContourOptions = GetDefaultContourOptions()
            },
            SetWindowEntityGroupVisibility = true, //SetWindowEntityGroup / SetEntityGroup.
            MeanSetPlaneEntityGroupVisibility = true, //SetPlaneEntityGroup / SetEntityGroup       
            UserPlaneEntityGroupVisibility = true,
            FoldWindowEntityGroupVisibility = true, //FoldWindowEntityGroup / FoldEntityGroup. Includes subgroups: FoldPlaneEntityGroup, PoleVectorEntityGroup and PlaneEntityGroup  
            FoldEntityGroupVisibility = true,
            TraverseEntityGroupVisibility = true,
            KinematicAnalysisEntityVisibility = new KinematicAnalysisEntityVisibility 
            {
                IsVisible = false, 
                HighlightCriticalVectors = true
            },
            GlobalMeanPlaneEntityVisibility = new GlobalPlaneEntityVisibility 
            { 
                IsVisible = false, 
                Color = defaultEntityColorOptions.GlobalMean,
                PlaneOptions = new PlaneOptions 
                {
                    ShowPlane = true,
                    ShowMarkerTicks = false,
                    ShowPole = true,
                    ShowDaylightEnvelope = false,
                    ShowPoleLabel = true,
                    ShowPlaneLabel = true,
                }
            },
            GlobalBestFitPlaneEntityVisibility = new GlobalPlaneEntityVisibility
            {
                IsVisible = false,
                Color = defaultEntityColorOptions.GlobalBestFit,
                PlaneOptions = new PlaneOptions
                {
                    ShowPlane = true,
                    ShowMarkerTicks = false,
                    ShowPole = true,
                    ShowDaylightEnvelope = false,
                    ShowPoleLabel = true,
                    ShowPlaneLabel = true,
                }
            },
            StereonetOverlayEntityVisibility = new StereonetOverlayEntityVisibility
            {
                IsVisible = false, 
                StereonetOverlaySettings = new StereonetOverlaySettings
                {
                    Color = Color.Gray,
                    Option = eStereonetOverlayOption.Polar,
                    CustomOrientation = TrendPlunge.FromRadianTrendPlunge(0, Math.PI / 2)
                }
            },

            ToolsEntityGroupVisibility = true, //ToolsEntityGroup. Includes groups: TextToolEntityGroup, ArrowToolEntityGroup, LineToolEntityGroup, PolylineToolEntityGroup, PolygonToolEntityGroup, 
            TextToolEntityGroupVisibility = true, //TextToolEntityGroup
            ArrowToolEntityGroupVisibility = true, //ArrowToolEntityGroup
            LineToolEntityGroupVisibility = true, //LineToolEntityGroup
            PolylineToolEntityGroupVisibility = true, //PolylineToolEntityGroup
            PolygonToolEntityGroupVisibility = true, //PolygonToolEntityGroup
            RectangleToolEntityGroupVisibility = true, //RectangleToolEntityGroup
            EllipseToolEntityGroupVisibility = true, //EllipseToolEntityGroup
            ConeToolEntityGroupVisibility = true, //ConeToolEntityGroup
            TrendLineToolEntityGroupVisibility = true, //TrendLineToolEntityGroup
            PitchGridToolEntityGroupVisibility = true, //PitchGridToolEntityGroup
            MeasureAngleToolEntityGroupVisibility = true, //MeasureAngleToolEntityGroup
            PlaneIntersectionCalculatorToolEntityGroupVisibility = true, //PlaneIntersectionCalculatorToolEntityGroup
            LineIntersectionCalculatorToolEntityGroupVisibility = true, //LineIntersectionCalculatorToolEntityGroup

            ShowMajorPlanesLegend = true,
            ShowMajorIntersectionsLegend = true,
            ShowKinematicAnalysisLegend = true,
            ShowPropertiesLegend = true,
            ShowSymbolsLegend = true,
            ShowContoursLegend = true,
            ShowLegend = true,
        };

        /// <summary>
        /// `Options = { ... }`, without new, is a nested object initializer: it sets properties on
        /// the object that PoleEntityVisibility already holds, so it requires that property to be
        /// non-null after construction. The overlay is visible here, unlike in 2D. Fold, kinematic
        /// and tool group visibilities, and most legend flags, are left at the values
        /// Stereonet3DPresetOptions gives them.
        /// </summary>
        public Stereonet3DPresetOptions GetDefaultStereonet3DPresetOptions() => new Stereonet3DPresetOptions
        {
            PoleEntityVisibility = new PoleEntityVisibility
            {
                IsVisible = true,
                Options =
                {
                    PoleMode = ePoleMode.Vector,
                    ShowPolePlanes = false,
                    ShowPoleVectorLines = false
                },
            },
            IntersectionEntityVisibility = new IntersectionEntityVisibility
            {
                IsVisible = false,
                IntersectionOptions = GetDefaultIntersectionOptions()
            },
            ContourEntityVisibility = new ContourEntityVisibility
            {
                IsVisible = false,
                ContourType = eContourType.PoleVectorDensity,
                PoleVectorDensityContourOptions = GetDefaultContourOptions(),
                IntersectionVectorDensityContourOptions = GetDefaultContourOptions(),
                QuantitativeContourOptions = GetDefaultContourOptions()
            },
            SetWindowEntityGroupVisibility = true, //SetWindowEntityGroup / SetEntityGroup.
            MeanSetPlaneEntityGroupVisibility = true, //SetPlaneEntityGroup / SetEntityGroup            
            UserPlaneEntityGroupVisibility = true,

            TraverseEntityGroupVisibility = true,
            GlobalMeanPlaneEntityVisibility = new GlobalPlaneEntityVisibility
            {
                IsVisible = false,
                Color = defaultEntityColorOptions.GlobalMean,
                PlaneOptions = new PlaneOptions
                {
                    ShowPlane = true,
                    ShowMarkerTicks = false,
                    ShowPole = true,
                    ShowDaylightEnvelope = false,
                    ShowPoleLabel = true,
                    ShowPlaneLabel = true,
                }
            },
            GlobalBestFitPlaneEntityVisibility = new GlobalPlaneEntityVisibility
            {
                IsVisible = false,
                Color = defaultEntityColorOptions.GlobalBestFit,
                PlaneOptions = new PlaneOptions
                {
                    ShowPlane = true,
                    ShowMarkerTicks = false,
                    ShowPole = true,
                    ShowDaylightEnvelope = false,
                    ShowPoleLabel = true,
                    ShowPlaneLabel = true,
                }
            },
            StereonetOverlayEntityVisibility = new StereonetOverlayEntityVisibility
            {
                IsVisible = true,
                StereonetOverlaySettings = new StereonetOverlaySettings
                {
                    Color = Color.Gray,
                    Option = eStereonetOverlayOption.Polar,
                    CustomOrientation = TrendPlunge.FromRadianTrendPlunge(0, Math.PI / 2)
                }
            },
            ShowLegend = true,
            ShowPropertiesLegend = true,
            ShowContoursLegend = true,
            ShowMajorPlanesLegend = true,
        };

        /// <summary>
        /// Only the user-plane group, the tool groups and the legend are set. Every tool group
        /// starts visible, matching the 2D stereonet presets.
        /// </summary>
        public RosettePresetOptions GetDefaultRosettePresetOptions() => new RosettePresetOptions
        {
            UserPlaneEntityGroupVisibility = true,

            ToolsEntityGroupVisibility = true, //ToolsEntityGroup. Includes groups: TextToolEntityGroup, ArrowToolEntityGroup, LineToolEntityGroup, PolylineToolEntityGroup, PolygonToolEntityGroup, 
            TextToolEntityGroupVisibility = true, //TextToolEntityGroup
            ArrowToolEntityGroupVisibility = true, //ArrowToolEntityGroup
            LineToolEntityGroupVisibility = true, //LineToolEntityGroup
            PolylineToolEntityGroupVisibility = true, //PolylineToolEntityGroup
            PolygonToolEntityGroupVisibility = true, //PolygonToolEntityGroup
            RectangleToolEntityGroupVisibility = true, //RectangleToolEntityGroup
            EllipseToolEntityGroupVisibility = true, //EllipseToolEntityGroup
            ConeToolEntityGroupVisibility = true, //ConeToolEntityGroup
            TrendLineToolEntityGroupVisibility = true, //TrendLineToolEntityGroup
            PitchGridToolEntityGroupVisibility = true, //PitchGridToolEntityGroup
            MeasureAngleToolEntityGroupVisibility = true, //MeasureAngleToolEntityGroup
            PlaneIntersectionCalculatorToolEntityGroupVisibility = true, //PlaneIntersectionCalculatorToolEntityGroup
            LineIntersectionCalculatorToolEntityGroupVisibility = true, //LineIntersectionCalculatorToolEntityGroup

            ShowLegend = true,
        };
        /// <summary>
        /// Metric units and trend/plunge reporting, with automatic cluster analysis off.
        /// DefaultsFactory registers this method directly, so the stored ProjectSettings value is
        /// not what DefaultsFactory returns for this type.
        /// </summary>
        public ProjectSettings GetDefaultProjectSettings() => new ProjectSettings
        {
            ReportingUnitConvention = eUnitSystem.Metric,
            ReportingOrientationConvention = eOrientationConvention.TrendPlungeOrientation,
            UseAutomaticClusterAnalysis = false,
        };

        /// <summary>
        /// Terzaghi weighting, with a minimum bias angle of π/12, which is 15 degrees.
        /// </summary>
        public WeightingSettings GetDefaultWeightingSettings() => new WeightingSettings
        {
            WeightingOption = eWeightingOption.TerzaghiWeighting,
            MinimumBiasAngle = AngleData.FromRadians(Math.PI / 12)
        };
        /// <summary>
        /// Composes the coded display defaults directly rather than calling the providers, so
        /// stored display defaults are not part of this object even when a factory was supplied.
        /// </summary>
        public DisplayOptions GetDefaultDisplayOptions() => new DisplayOptions
        {
            KinematicAnalysisOptions = GetDefaultKinematicAnalysisDisplayOptions(),
            Stereonet2DDisplayOptions = GetDefaultStereonet2DDisplayOptions(),
            Stereonet3DDisplayOptions = GetDefaultStereonet3DDisplayOptions(),
            RockMassDisplayOptions = GetDefaultRockMassDisplayOptions(),
            EntityColorOptions = GetDefaultEntityColorOptions(),
            GeneralSymbolDisplayOptions = GetDefaultGeneralSymbolDisplayOptions(),
            RosettePlotOptions = GetDefaultRosettePlotDisplayOptions()
        };

        /// <summary>
        /// Between 3 and 6 clusters, a 50 percent minimum membership and a confidence interval of
        /// 90. It makes 10 runs, each limited to 100 iterations with a 0.0001 tolerance, using
        /// fuzziness 2. The seed is the fixed value 42, so every default instance carries the same
        /// seed.
        /// </summary>
        public AutomaticClusterAnalysisSettings GetDefaultAutomaticClusterAnalysisSettings() => new AutomaticClusterAnalysisSettings
        {
            IsWeighted = false,
            MinNumClusters = 3,
            MaxNumClusters = 6,
            MinimumMembershipDegreePercent = 50,
            ConfidenceInterval = 90,
            NumberOfRuns = 10,
            ConvergenceTolerance = 0.0001,
            MaxIterations = 100,
            RandomSeed = 42,
            FuzzinessParameter = 2,
        };

        /// <summary>
        /// Ten coded colors, returned in this order. A saved palette read through
        /// ClusterColorsDefaultsProvider can have any length, so code that reads cluster colors
        /// should not assume ten.
        /// </summary>
        public System.Drawing.Color[] GetDefaultClusterColors() => new System.Drawing.Color[]
        {
            System.Drawing.Color.Red,
            System.Drawing.Color.Blue,
            System.Drawing.Color.Green,
            System.Drawing.Color.Orange,
            System.Drawing.Color.Purple,
            System.Drawing.Color.Cyan,
            System.Drawing.Color.Magenta,
            System.Drawing.Color.Brown,
            System.Drawing.Color.Pink,
            System.Drawing.Color.Lime
        };

        /// <summary>
        /// Comma-delimited, with both the data rows and header extraction starting at row 1. XYZ,
        /// comments and declination are included, and traverse orientations default to
        /// trend/plunge. The column lists are new and empty on each call.
        /// </summary>
        public ImportCSVTraverseDataSettings GetDefaultImportCSVTraverseDataSettings() => new ImportCSVTraverseDataSettings
        {
            Delimiter = ",",
            FirstRowWithData = 1,
            Columns = new List<CSVColumnSetup>(),
            CustomColumns = new List<CSVColumnSetup>(),
            SelectedTraverseFormat = eOrientationConvention.TrendPlungeOrientation,
            IncludeXYZ = true,
            IncludeComments = true,
            IncludeDeclination = true,
            DefaultExtractUnits = true,
            DefaultHeaderExtractionStartRow = 1
        };

        /// <summary>
        /// The desurvey option is stored as the display name of
        /// DeSurveyOptionVM.LinearAtSegmentEnds. This matches the LinearAtSegmentEnds enum value
        /// used by the orientation data set default.
        /// </summary>
        public ImportCSVSurveyDataSettings GetDefaultImportCSVSurveyDataSettings() => new ImportCSVSurveyDataSettings
        {
            Delimiter = ",",
            FirstRowWithData = 1,
            Columns = new List<CSVColumnSetup>(),
            CustomColumns = new List<CSVColumnSetup>(),
            SelectedDesurveyOptionName = DeSurveyOptionVM.LinearAtSegmentEnds.DisplayName,
            DefaultExtractUnits = true,
            DefaultHeaderExtractionStartRow = 1
        };

        /// <summary>
        /// Discontinuities default to dip/dip direction, matching the orientation data set default,
        /// with XYZ, quantity and persistence included.
        /// </summary>
        public ImportCSVDiscontinuitiesDataSettings GetDefaultImportCSVDiscontinuitiesDataSettings() => new ImportCSVDiscontinuitiesDataSettings
        {
            Delimiter = ",",
            FirstRowWithData = 1,
            Columns = new List<CSVColumnSetup>(),
            CustomColumns = new List<CSVColumnSetup>(),
            SelectedOrientationConvention = eOrientationConvention.DipDipDirectionOrientation,
            IncludeXYZ = true,
            IncludeQuantity = true,
            IncludePersistence = true,
            DefaultExtractUnits = true,
            DefaultHeaderExtractionStartRow = 1
        };

        /// <summary>
        /// Starts as a new import of spot-mapping data, the same data type as the orientation data
        /// set default.
        /// </summary>
        public ImportCSVWizardSettings GetDefaultImportCSVWizardSettings() => new ImportCSVWizardSettings
        {
            IsImportNew = true,
            TraverseType = eOrientationDataType.SpotMapping,
        };
    }
}
