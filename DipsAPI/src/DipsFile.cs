/*
 * Describes the blob layout of a project file with extension dips9 at version 9.9.0. Each piece of
 * project state (settings, summary, filters, orientation data sets, sets, planes, folds, DFN
 * templates, stereonet and chart views, raw view state) gets a labelled helper built against one
 * shared BlobHelperMap. Entity collections are stored as lists of ProtoReference values. Each list
 * is paired with a ProtoReferenceBlobHelper that gets a callback returning the list's current
 * value. Writing goes through GetAllBlobs and reading through ReadBlobData, and both delegate
 * entirely to the shared map, so a helper takes part in saving and loading only if it was created
 * with that map.
 */
using AppAPI;
using System.Collections.Generic;
using System.Text.Json;
using DipsAPI.DipsModel;

namespace DipsAPI
{
    /// <summary>
    /// Implements both the writing side (IBlobBuilder) and the reading side (IBlobReader), so one
    /// instance can either be filled and saved or be created empty and loaded into. The public
    /// readonly helper fields are the access points for each section's value, for example through
    /// FileBlobValue.
    /// </summary>
    public class DipsFile : IBlobBuilder, IBlobReader
    {
        /// <summary>
        /// Extension string placed in Header; DipsFoldsFile uses a different extension with the
        /// same version numbers.
        /// </summary>
        public const string DipsFileExtension = "dips9";
        /// <summary>
        /// MajorVersion, MinorVersion and PatchVersion are compile-time constants, so they can be
        /// used here although they are declared further down; with the values shown this is 9.9.0.
        /// </summary>
        public static readonly FileVersion DipsFileVersion = new FileVersion(MajorVersion, MinorVersion, PatchVersion);
        /// <summary>
        /// Static field initializers run in textual order, so this must stay below DipsFileVersion;
        /// if the two lines were swapped, DipsFileVersion would still be null when Header is built.
        /// </summary>
        public static readonly FileHeader Header = new FileHeader(DipsFileExtension, DipsFileVersion, null);

        /// <summary>
        /// Changing these changes DipsFileVersion and Header only; the per-helper versions in the
        /// constructor are written as literals such as new FileVersion(9, 9, 0) and do not follow
        /// these constants.
        /// </summary>
        public const uint MajorVersion = 9;
        public const uint MinorVersion = 9;
        public const uint PatchVersion = 0;

        /// <summary>
        /// Each section pairs a label constant with its helper, and the constant is the label
        /// string the constructor passes to that helper.
        /// </summary>
        public const string ProjectSettingsFileLabel = "projectSettings";
        public readonly FileBlobHelperWithProtoSerialization<ProjectSettings> ProjectSettings;

        public const string ProjectSummaryFileLabel = "projectSummary";
        public readonly FileBlobHelperWithProtoSerialization<ProjectSummary> ProjectSummary;

        public const string WeightingSettingsFileLabel = "weightingSettings";
        public readonly FileBlobHelperWithProtoSerialization<WeightingSettings> WeightingSettings;

        /// <summary>
        /// Collections use two labels: the plural one goes to the list helper and the singular one
        /// to the reference helper built alongside it.
        /// </summary>
        public const string FiltersFileLabel = "dataFilters";
        public const string FilterFileLabel = "dataFilter";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<DataFilter>>> DataFilters;
        /// <summary>
        /// Bound to DataFilters through a callback in the constructor rather than holding the list
        /// itself.
        /// </summary>
        readonly ProtoReferenceBlobHelper<DataFilter> DataFiltersRefManger;

        public const string PoleDataGridViewActiveFilterFileLabel = "poleDataGridViewActiveFilter";
        /// <summary>
        /// A single reference rather than a list, so no reference helper is created for it.
        /// </summary>
        public readonly FileBlobHelperWithProtoSerialization<ProtoReference<DataFilter>> PoleDataGridViewActiveFilter;

        public const string DisplayOptionsFileLabel = "displayOptions";
        public readonly FileBlobHelperWithProtoSerialization<DisplayOptions> DisplayOptions;

        public const string TraversesFileLabel = "traverses";
        /// <summary>
        /// Unlike the other singular labels this constant lacks the FileLabel suffix, but it plays
        /// the same role for the OrientationDataSets list.
        /// </summary>
        public const string TraverseLabel = "traverseReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<OrientationDataSet>>> OrientationDataSets;
        readonly ProtoReferenceBlobHelper<OrientationDataSet> OrientationDataSetRefManger;

        public const string SetsFileLabel = "sets";
        public const string SetFileLabel = "setReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<SetEntityInfo>>> Sets;
        readonly ProtoReferenceBlobHelper<SetEntityInfo> SetsRefManger;

        public const string PlanesFileLabel = "planes";
        public const string PlaneFileLabel = "planeReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<PlaneEntityInfo>>> Planes;
        readonly ProtoReferenceBlobHelper<PlaneEntityInfo> PlanesRefManger;

        public const string FoldsFileLabel = "folds";
        public const string FoldFileLabel = "foldReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<FoldEntityInfo>>> Folds;
        readonly ProtoReferenceBlobHelper<FoldEntityInfo> FoldsRefManger;

        public const string DFNSetRealizationTemplatesFileLabel = "dfnSetRealizationTemplates";
        public const string DFNSetRealizationTemplateFileLabel = "dfnSetRealizationTemplateReference";
        /// <summary>
        /// The DipsModel qualification names the template type from DipsAPI.DipsModel explicitly;
        /// the same qualified type must be used in the field, the helper and the constructor calls
        /// for the pairing to type-check.
        /// </summary>
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<DipsModel.DFNRealizationTemplate>>> DFNSetRealizationTemplates;
        readonly ProtoReferenceBlobHelper<DipsModel.DFNRealizationTemplate> DFNSetRealizationTemplatesRefManger;

        public const string Stereonet2DViewsFileLabel = "stereonet2DViews";
        public const string Stereonet2DViewFileLabel = "stereonet2DView";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<Stereonet2DView>>> Stereonet2DViews;
        readonly ProtoReferenceBlobHelper<Stereonet2DView> Stereonet2DViewsRefManger;

        public const string Stereonet3DsFileLabel = "stereonet3DViews";
        public const string Stereonet3DFileLabel = "stereonet3DView";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<Stereonet3DView>>> Stereonet3DViews;
        readonly ProtoReferenceBlobHelper<Stereonet3DView> Stereonet3DViewsRefManger;

        public const string RosetteViewsFileLabel = "rosetteViews";
        public const string RosetteViewFileLabel = "rosetteView";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<RosetteView>>> RosetteViews;
        readonly ProtoReferenceBlobHelper<RosetteView> RosetteViewsRefManger;

        public const string QualitativeQuantitativeChartsFileLabel = "qualitativeQuantitativeChartViews";
        public const string QualitativeQuantitativeChartFileLabel = "qualitativeQuantitativeChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<QualitativeQuantitativeChartView>>> QualitativeQuantitativeCharts;
        readonly ProtoReferenceBlobHelper<QualitativeQuantitativeChartView> QualitativeQuantitativeChartsRefManger;

        public const string HistogramChartViewsFileLabel = "histogramChartViews";
        public const string HistogramChartViewsChartFileLabel = "histogramChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<HistogramChartView>>> HistogramChartViews;
        readonly ProtoReferenceBlobHelper<HistogramChartView> HistogramChartViewsRefManger;

        public const string CumulativeChartViewsFileLabel = "cumulativeChartViews";
        public const string CumulativeChartViewsChartFileLabel = "cumulativeChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<CumulativeChartView>>> CumulativeChartViews;
        readonly ProtoReferenceBlobHelper<CumulativeChartView> CumulativeChartViewsRefManger;

        public const string ScatterChartViewsFileLabel = "scatterChartViews";
        public const string ScatterChartViewsChartFileLabel = "scatterChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<ScatterChartView>>> ScatterChartViews;
        readonly ProtoReferenceBlobHelper<ScatterChartView> ScatterChartViewsRefManger;

        public const string JointSpacingChartViewsFileLabel = "jointSpacingChartViews";
        public const string JointSpacingChartViewsChartFileLabel = "jointSpacingChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<JointSpacingChartView>>> JointSpacingChartViews;
        readonly ProtoReferenceBlobHelper<JointSpacingChartView> JointSpacingChartViewsRefManger;

        public const string JointFrequencyChartViewsFileLabel = "jointFrequencyChartViews";
        public const string JointFrequencyChartViewsChartFileLabel = "jointFrequencyChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<JointFrequencyChartView>>> JointFrequencyChartViews;
        readonly ProtoReferenceBlobHelper<JointFrequencyChartView> JointFrequencyChartViewsRefManger;

        public const string RqdAnalysisChartViewsFileLabel = "rqdAnalysisChartViews";
        public const string RqdAnalysisChartViewsChartFileLabel = "rqdAnalysisChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<RQDAnalysisChartView>>> RqdAnalysisChartViews;
        readonly ProtoReferenceBlobHelper<RQDAnalysisChartView> RqdAnalysisChartViewsRefManger;

        public const string KinematicSensitivityChartViewsFileLabel = "kinematicSensitivityChartViews";
        public const string KinematicSensitivityChartViewsChartFileLabel = "kinematicSensitivityChartViewReference";
        public readonly FileBlobHelperWithProtoSerialization<List<ProtoReference<KinematicSensitivityChartView>>> KinematicSensitivityChartViews;
        readonly ProtoReferenceBlobHelper<KinematicSensitivityChartView> KinematicSensitivityChartViewsRefManger;

        public const string ViewStateFileLabel = "viewState";
        /// <summary>
        /// Raw-bytes helper: unlike every other section it is not proto-serialized, so its content
        /// is opaque bytes to this class.
        /// </summary>
        public readonly FileBlobHelperWithRawBytes ViewState;

        /// <summary>
        /// Shared registry for every helper below; GetAllBlobs and ReadBlobData consult nothing
        /// else, so a helper constructed without this instance would be neither written nor read
        /// through this class.
        /// </summary>
        BlobHelperMap map = new BlobHelperMap();
        public DipsFile()
        {
            // Runs before any helper is constructed, so whatever it registers is in place for
            // every proto-serialized helper created after it.
            AabbProtobufRegistration.EnsureRegistered();
            // ProjectSettings, ProjectSummary, WeightingSettings, DisplayOptions,
            // PoleDataGridViewActiveFilter and the OrientationDataSets list are given version
            // 0.0.0; every other helper in this constructor uses 9.9.0.
            ProjectSettings = new FileBlobHelperWithProtoSerialization<ProjectSettings>(ProjectSettingsFileLabel, new FileVersion(0, 0, 0), map);
            ProjectSummary = new FileBlobHelperWithProtoSerialization<ProjectSummary>(ProjectSummaryFileLabel, new FileVersion(0, 0, 0), map);
            WeightingSettings = new FileBlobHelperWithProtoSerialization<WeightingSettings>(WeightingSettingsFileLabel, new FileVersion(0, 0, 0), map);
            DisplayOptions = new FileBlobHelperWithProtoSerialization<DisplayOptions>(DisplayOptionsFileLabel, new FileVersion(0, 0, 0), map);

            DataFilters = new FileBlobHelperWithProtoSerialization<List<ProtoReference<DataFilter>>>(FiltersFileLabel, new FileVersion(9, 9, 0), map);
            // The lambda captures this and is evaluated only when the helper calls it. It
            // therefore returns whatever DataFilters.FileBlobValue holds at that moment, for
            // example a list loaded after construction, not the value it had when this line ran.
            DataFiltersRefManger = new ProtoReferenceBlobHelper<DataFilter>(FilterFileLabel, new FileVersion(9, 9, 0),() => this.DataFilters.FileBlobValue, this.map);
            PoleDataGridViewActiveFilter = new FileBlobHelperWithProtoSerialization<ProtoReference<DataFilter>>(PoleDataGridViewActiveFilterFileLabel, new FileVersion(0, 0, 0), map);
            OrientationDataSets = new FileBlobHelperWithProtoSerialization<List<ProtoReference<OrientationDataSet>>>(TraversesFileLabel, new FileVersion(0, 0, 0), map);
            // Same pairing as DataFilters, except that the list helper above uses version 0.0.0
            // while this reference helper uses 9.9.0.
            OrientationDataSetRefManger = new ProtoReferenceBlobHelper<OrientationDataSet>(TraverseLabel, new FileVersion(9, 9, 0),() => this.OrientationDataSets.FileBlobValue, this.map);

            // From here on every collection follows the DataFilters pattern: the list helper
            // first, then a reference helper that reads that list through a deferred callback,
            // both at 9.9.0 and both on the shared map.
            Sets = new FileBlobHelperWithProtoSerialization<List<ProtoReference<SetEntityInfo>>>(SetsFileLabel, new FileVersion(9, 9, 0), map);
            SetsRefManger = new ProtoReferenceBlobHelper<SetEntityInfo>(SetFileLabel, new FileVersion(9, 9, 0), () => this.Sets.FileBlobValue, this.map);

            Planes = new FileBlobHelperWithProtoSerialization<List<ProtoReference<PlaneEntityInfo>>>(PlanesFileLabel, new FileVersion(9, 9, 0), map);
            PlanesRefManger = new ProtoReferenceBlobHelper<PlaneEntityInfo>(PlaneFileLabel, new FileVersion(9, 9, 0), () => this.Planes.FileBlobValue, this.map);
            
            Folds = new FileBlobHelperWithProtoSerialization<List<ProtoReference<FoldEntityInfo>>>(FoldsFileLabel, new FileVersion(9, 9, 0), map);
            FoldsRefManger = new ProtoReferenceBlobHelper<FoldEntityInfo>(FoldFileLabel, new FileVersion(9, 9, 0), () => this.Folds.FileBlobValue, this.map);

            DFNSetRealizationTemplates = new FileBlobHelperWithProtoSerialization<List<ProtoReference<DipsModel.DFNRealizationTemplate>>>(DFNSetRealizationTemplatesFileLabel, new FileVersion(9, 9, 0), map);
            DFNSetRealizationTemplatesRefManger = new ProtoReferenceBlobHelper<DipsModel.DFNRealizationTemplate>(DFNSetRealizationTemplateFileLabel, new FileVersion(9, 9, 0), () => this.DFNSetRealizationTemplates.FileBlobValue, this.map);

            Stereonet2DViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<Stereonet2DView>>>(Stereonet2DViewsFileLabel, new FileVersion(9, 9, 0), map);
            Stereonet2DViewsRefManger = new ProtoReferenceBlobHelper<Stereonet2DView>(Stereonet2DViewFileLabel, new FileVersion(9, 9, 0), () => this.Stereonet2DViews.FileBlobValue, this.map);

            Stereonet3DViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<Stereonet3DView>>>(Stereonet3DsFileLabel, new FileVersion(9, 9, 0), map);
            Stereonet3DViewsRefManger = new ProtoReferenceBlobHelper<Stereonet3DView>(Stereonet3DFileLabel, new FileVersion(9, 9, 0), () => this.Stereonet3DViews.FileBlobValue, this.map);

            RosetteViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<RosetteView>>>(RosetteViewsFileLabel, new FileVersion(9, 9, 0), map);
            RosetteViewsRefManger = new ProtoReferenceBlobHelper<RosetteView>(RosetteViewFileLabel, new FileVersion(9, 9, 0), () => this.RosetteViews.FileBlobValue, this.map);

            QualitativeQuantitativeCharts = new FileBlobHelperWithProtoSerialization<List<ProtoReference<QualitativeQuantitativeChartView>>>(QualitativeQuantitativeChartsFileLabel, new FileVersion(9, 9, 0), map);
            QualitativeQuantitativeChartsRefManger = new ProtoReferenceBlobHelper<QualitativeQuantitativeChartView>(QualitativeQuantitativeChartFileLabel, new FileVersion(9, 9, 0), () => this.QualitativeQuantitativeCharts.FileBlobValue, this.map);

            HistogramChartViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<HistogramChartView>>>(HistogramChartViewsFileLabel, new FileVersion(9, 9, 0), map);
            HistogramChartViewsRefManger = new ProtoReferenceBlobHelper<HistogramChartView>(HistogramChartViewsChartFileLabel, new FileVersion(9, 9, 0), () => this.HistogramChartViews.FileBlobValue, this.map);

            CumulativeChartViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<CumulativeChartView>>>(CumulativeChartViewsFileLabel, new FileVersion(9, 9, 0), map);
            CumulativeChartViewsRefManger = new ProtoReferenceBlobHelper<CumulativeChartView>(CumulativeChartViewsChartFileLabel, new FileVersion(9, 9, 0), () => this.CumulativeChartViews.FileBlobValue, this.map);

            ScatterChartViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<ScatterChartView>>>(ScatterChartViewsFileLabel, new FileVersion(9, 9, 0), map);
            ScatterChartViewsRefManger = new ProtoReferenceBlobHelper<ScatterChartView>(ScatterChartViewsChartFileLabel, new FileVersion(9, 9, 0), () => this.ScatterChartViews.FileBlobValue, this.map);

            JointSpacingChartViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<JointSpacingChartView>>>(JointSpacingChartViewsFileLabel, new FileVersion(9, 9, 0), map);
            JointSpacingChartViewsRefManger = new ProtoReferenceBlobHelper<JointSpacingChartView>(JointSpacingChartViewsChartFileLabel, new FileVersion(9, 9, 0), () => this.JointSpacingChartViews.FileBlobValue, this.map);

            JointFrequencyChartViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<JointFrequencyChartView>>>(JointFrequencyChartViewsFileLabel, new FileVersion(9, 9, 0), map);
            JointFrequencyChartViewsRefManger = new ProtoReferenceBlobHelper<JointFrequencyChartView>(JointFrequencyChartViewsChartFileLabel, new FileVersion(9, 9, 0), () => this.JointFrequencyChartViews.FileBlobValue, this.map);

            RqdAnalysisChartViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<RQDAnalysisChartView>>>(RqdAnalysisChartViewsFileLabel, new FileVersion(9, 9, 0), map);
            RqdAnalysisChartViewsRefManger = new ProtoReferenceBlobHelper<RQDAnalysisChartView>(RqdAnalysisChartViewsChartFileLabel, new FileVersion(9, 9, 0), () => this.RqdAnalysisChartViews.FileBlobValue, this.map);

            KinematicSensitivityChartViews = new FileBlobHelperWithProtoSerialization<List<ProtoReference<KinematicSensitivityChartView>>>(KinematicSensitivityChartViewsFileLabel, new FileVersion(9, 9, 0), map);
            KinematicSensitivityChartViewsRefManger = new ProtoReferenceBlobHelper<KinematicSensitivityChartView>(KinematicSensitivityChartViewsChartFileLabel, new FileVersion(9, 9, 0), () => this.KinematicSensitivityChartViews.FileBlobValue, this.map);

            // Last helper registered; the view state is kept as raw bytes rather than as a proto
            // message, but it is registered on the same map as the others.
            ViewState = new FileBlobHelperWithRawBytes(ViewStateFileLabel, new FileVersion(9, 9, 0), map);
        }
        /// <summary>
        /// Returns the map's blobs directly, so what is saved, and in which order, is decided by
        /// the map from the helpers registered in the constructor.
        /// </summary>
        public IEnumerable<Blob> GetAllBlobs()
        {
            return map.GetAllBlobs();
        }

        /// <summary>
        /// Only the blob type and byte length from the header reach the map, along with the stream.
        /// Choosing the helper by type and consuming the bytes from s both happen inside the map.
        /// </summary>
        public void ReadBlobData(System.IO.Stream s, BlobHeader header, FileHeader fileHeader)
        {
            map.TryReadBlob(header.blobType, header.byteLengthOfBlob, s);
        }
    }
}
