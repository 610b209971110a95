/*
 * Bundles one project's settings, data filters, orientation data sets, set, plane and fold
 * entities, chart and stereonet views and a saved view layout into a single immutable value. Every
 * collection holds ProtoReference wrappers rather than the objects themselves. The parameterless
 * constructor leaves every field null. The parameterized one substitutes a new empty list for each
 * collection that is not supplied. Code reading the lists must therefore know which constructor
 * built the value.
 */
using AppAPI;
using DipsAPI;
using DipsModel = DipsAPI.DipsModel;
using System.Collections.Generic;

namespace DipsProject
{
    /// <summary>
    /// Being a readonly struct, no field can be reassigned after construction, but the referenced
    /// lists and objects are still mutable through IList, and copying the struct copies only the
    /// references, so copies share the same lists.
    /// </summary>
    public readonly struct ProjectData
    {
        /// <summary>
        /// The four settings objects are never defaulted by either constructor; they stay null
        /// unless passed in.
        /// </summary>
        public readonly ProjectSettings projectSettings;
        public readonly WeightingSettings weightingSettings;
        public readonly ProjectSummary projectSummary;
        public readonly DisplayOptions displayOptions;

        public readonly IList<ProtoReference<DataFilter>> dataFilters;
        /// <summary>
        /// A single reference rather than a list, so it has no empty fallback and stays null when
        /// not supplied.
        /// </summary>
        public readonly ProtoReference<DataFilter> poleDataGridViewActiveFilter;

        public readonly IList<ProtoReference<OrientationDataSet>> orientationDataSets;
        public readonly IList<ProtoReference<DipsModel.DFNRealizationTemplate>> dfnSetRealizationTemplates;
        public readonly IList<ProtoReference<SetEntityInfo>> sets;
        public readonly IList<ProtoReference<PlaneEntityInfo>> userPlanes;
        public readonly IList<ProtoReference<FoldEntityInfo>> folds;

        public readonly IList<ProtoReference<Stereonet2DView>> stereonet2DViews;
        public readonly IList<ProtoReference<Stereonet3DView>> stereonet3DViews;
        public readonly IList<ProtoReference<RosetteView>> rosetteViews;
        public readonly IList<ProtoReference<RockMassView>> rockMassViews;
        public readonly IList<ProtoReference<QualitativeQuantitativeChartView>> qualitativeQuantitativeChartViews;
        public readonly IList<ProtoReference<HistogramChartView>> histogramChartViews;
        public readonly IList<ProtoReference<CumulativeChartView>> cumulativeChartViews;
        public readonly IList<ProtoReference<ScatterChartView>> scatterChartViews;
        public readonly IList<ProtoReference<JointSpacingChartView>> jointSpacingChartViews;
        public readonly IList<ProtoReference<JointFrequencyChartView>> jointFrequencyChartViews;
        public readonly IList<ProtoReference<RQDAnalysisChartView>> rqdAnalysisChartViews;
        public readonly IList<ProtoReference<KinematicSensitivityChartView>> kinematicSensitivityChartViews;
        /// <summary>
        /// Stored exactly as given; neither constructor copies or inspects the array, so the
        /// caller's array is shared.
        /// </summary>
        public readonly byte[] viewStateLayoutXml;

        /// <summary>
        /// A call written as new ProjectData() binds here rather than to the all-optional
        /// constructor, because C# prefers the overload that needs no default arguments. It
        /// therefore yields null lists, the same as default(ProjectData).
        /// </summary>
        public ProjectData()
        {
            this.projectSettings = null;
            this.weightingSettings = null;
            this.projectSummary = null;
            this.displayOptions = null;
            this.dataFilters = null;
            this.poleDataGridViewActiveFilter = null;
            this.orientationDataSets = null;
            this.dfnSetRealizationTemplates = null;
            this.sets = null;
            this.userPlanes = null;
            this.folds = null;
            this.stereonet2DViews = null;
            this.stereonet3DViews = null;
            this.rosetteViews = null;
            this.rockMassViews = null;
            this.qualitativeQuantitativeChartViews = null;
            this.histogramChartViews = null;
            this.cumulativeChartViews = null;
            this.scatterChartViews = null;
            this.jointSpacingChartViews = null;
            this.jointFrequencyChartViews = null;
            this.rqdAnalysisChartViews = null;
            this.kinematicSensitivityChartViews = null;
            this.viewStateLayoutXml = null;
        }

        /// <summary>
        /// Passing any argument, positional or named, selects this constructor. Parameter order
        /// differs from field order: projectSummary comes before weightingSettings, and the views
        /// come before orientationDataSets, so positional calls must follow this list. Example: new
        /// ProjectData(s) with s a ProjectSettings gives projectSettings = s, the other three
        /// settings null, poleDataGridViewActiveFilter and viewStateLayoutXml null, and all 18
        /// collections as fresh empty lists.
        /// </summary>
        public ProjectData(
            ProjectSettings projectSettings = null,
            ProjectSummary projectSummary = null,
            WeightingSettings weightingSettings = null,
            DisplayOptions displayOptions = null,
            IList<ProtoReference<DataFilter>> dataFilters = null,
            ProtoReference<DataFilter> poleDataGridViewActiveFilter = null,
            IList<ProtoReference<Stereonet2DView>> stereonet2DViews = null,
            IList<ProtoReference<Stereonet3DView>> stereonet3DViews = null,
            IList<ProtoReference<RosetteView>> rosetteViews = null,
            IList<ProtoReference<RockMassView>> rockMassViews = null,
            IList<ProtoReference<QualitativeQuantitativeChartView>> qualitativeQuantitativeChartViews = null,
            IList<ProtoReference<HistogramChartView>> histogramChartViews = null,
            IList<ProtoReference<CumulativeChartView>> cumulativeChartViews = null,
            IList<ProtoReference<ScatterChartView>> scatterChartViews = null,
            IList<ProtoReference<JointSpacingChartView>> jointSpacingChartViews = null,
            IList<ProtoReference<JointFrequencyChartView>> jointFrequencyChartViews = null,
            IList<ProtoReference<RQDAnalysisChartView>> rqdAnalysisChartViews = null,
            IList<ProtoReference<KinematicSensitivityChartView>> kinematicSensitivityChartViews = null,
            IList<ProtoReference<OrientationDataSet>> orientationDataSets = null,
            IList<ProtoReference<SetEntityInfo>> sets = null,
            IList<ProtoReference<PlaneEntityInfo>> userPlanes = null,
            IList<ProtoReference<FoldEntityInfo>> folds = null,
            IList<ProtoReference<DipsModel.DFNRealizationTemplate>> dfnSetRealizationTemplates = null,
            byte[] viewStateLayoutXml = null)
        {
            this.projectSettings = projectSettings;
            this.projectSummary = projectSummary;
            this.weightingSettings = weightingSettings;
            this.displayOptions = displayOptions;
            // The ?? operator creates a separate list on each call, so two values built without
            // filters never share one list; a list that is passed in is stored by reference, not
            // copied.
            this.dataFilters = dataFilters ?? new List<ProtoReference<DataFilter>>();
            this.orientationDataSets = orientationDataSets ?? new List<ProtoReference<OrientationDataSet>>();
            this.dfnSetRealizationTemplates = dfnSetRealizationTemplates ?? new List<ProtoReference<DipsModel.DFNRealizationTemplate>>();

            // Assigned without a fallback, unlike the surrounding collections.
            this.poleDataGridViewActiveFilter = poleDataGridViewActiveFilter;

            this.stereonet2DViews = stereonet2DViews ?? new List<ProtoReference<Stereonet2DView>>();
            this.stereonet3DViews = stereonet3DViews ?? new List<ProtoReference<Stereonet3DView>>();
            this.rosetteViews = rosetteViews ?? new List<ProtoReference<RosetteView>>();
            this.rockMassViews = rockMassViews ?? new List<ProtoReference<RockMassView>>();
            this.qualitativeQuantitativeChartViews = qualitativeQuantitativeChartViews ?? new List<ProtoReference<QualitativeQuantitativeChartView>>();
            this.histogramChartViews = histogramChartViews ?? new List<ProtoReference<HistogramChartView>>();
            this.cumulativeChartViews = cumulativeChartViews ?? new List<ProtoReference<CumulativeChartView>>();
            this.scatterChartViews = scatterChartViews ?? new List<ProtoReference<ScatterChartView>>();
            this.jointSpacingChartViews = jointSpacingChartViews ?? new List<ProtoReference<JointSpacingChartView>>();
            this.jointFrequencyChartViews = jointFrequencyChartViews ?? new List<ProtoReference<JointFrequencyChartView>>();
            this.rqdAnalysisChartViews = rqdAnalysisChartViews ?? new List<ProtoReference<RQDAnalysisChartView>>();
            this.kinematicSensitivityChartViews = kinematicSensitivityChartViews ?? new List<ProtoReference<KinematicSensitivityChartView>>();
            this.sets = sets ?? new List<ProtoReference<SetEntityInfo>>();
            this.userPlanes = userPlanes ?? new List<ProtoReference<PlaneEntityInfo>>();
            this.folds = folds ?? new List<ProtoReference<FoldEntityInfo>>();

            // Left null when no layout is given, so consumers must check for null before reading
            // it.
            this.viewStateLayoutXml = viewStateLayoutXml;
        }
    }
}
