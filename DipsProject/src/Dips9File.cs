/*
 * Converts project data to and from the blob sections of a .dips9 file, using a DipsFile object
 * that holds one FileBlobValue slot per section. On load, BlobbedFileReader fills every slot from
 * a stream and GetProjectData hands the slot values to the ProjectData constructor. On save, a
 * BlobbedFileWriter is built from DipsFile.Header and that same DipsFile before any slot is set,
 * then the slots are filled and Write is called last. One WriteFile overload copies the slots from
 * a ProjectData. The other builds them straight from a live Project's properties and tracked
 * collections.
 */
using System.Linq;
using DipsAPI;
using LORRAVIA.CommonCode;
using AppAPI;

namespace DipsProject
{
    /// <summary>
    /// contains all methods relating to reading/writing .dips9 files
    /// </summary>
    public static class Dips9File
    {
        /// <summary>
        /// Includes the leading dot, so it can be appended directly to a base file name.
        /// </summary>
        public const string dips9FileExtension = ".dips9";

        /// <summary>
        /// Any failure to open or parse the path propagates to the caller. Sections absent from the
        /// file arrive as null, except DFN set templates, which become an empty collection.
        /// </summary>
        public static ProjectData GetProjectData(string fileToOpen)
        {
            // Only the reader's BaseStream is used. The using declaration closes it when the
            // method returns, after every slot has been copied out.
            using var reader = new System.IO.StreamReader( fileToOpen);
            var file = new DipsFile();
            var blobbedFileReader = new BlobbedFileReader(file);
            // Read has to run before any FileBlobValue below is accessed, because it is what fills
            // the slots of the DipsFile passed to the reader.
            blobbedFileReader.Read(reader.BaseStream);
            var projectSettings = file.ProjectSettings.FileBlobValue;
            var projectSummary = file.ProjectSummary.FileBlobValue;
            var weightingSettings = file.WeightingSettings.FileBlobValue;
            var displayOptions = file.DisplayOptions.FileBlobValue;
            var dataFilters = file.DataFilters.FileBlobValue;
            var orientationDataSets = file.OrientationDataSets.FileBlobValue;
            var sets = file.Sets.FileBlobValue;
            var planes = file.Planes.FileBlobValue;
            var folds = file.Folds.FileBlobValue;
            // This is the only section given a fallback. A file without DFN templates still yields
            // an empty, non-null collection, while every other missing section stays null.
            var DFNSetRealizationTemplates = file.DFNSetRealizationTemplates.FileBlobValue ?? [];
            var stereonet2DViews = file.Stereonet2DViews.FileBlobValue; //null when not present
            var stereonet3DViews = file.Stereonet3DViews.FileBlobValue;
            var rosetteViews = file.RosetteViews.FileBlobValue;
            var qualitativeView = file.QualitativeQuantitativeCharts.FileBlobValue;
            var histogramView = file.HistogramChartViews.FileBlobValue;
            var cumulativeView = file.CumulativeChartViews.FileBlobValue;
            var scatterView = file.ScatterChartViews.FileBlobValue;
            var jointSpacingView = file.JointSpacingChartViews.FileBlobValue;
            var jointFrequencyView = file.JointFrequencyChartViews.FileBlobValue;
            var rqdAnalysisView = file.RqdAnalysisChartViews.FileBlobValue;
            var kinematicSensitivityView = file.KinematicSensitivityChartViews.FileBlobValue;
            // The argument order must match the ProjectData constructor exactly. The tenth
            // argument (rock-mass views) is always null.
            return new ProjectData(
                    projectSettings,
                    projectSummary,
                    weightingSettings,
                    displayOptions,
                    dataFilters,
                    file.PoleDataGridViewActiveFilter.FileBlobValue,
                    stereonet2DViews,
                    stereonet3DViews,
                    rosetteViews,
                    null,
                    qualitativeView,
                    histogramView,
                    cumulativeView,
                    scatterView,
                    jointSpacingView,
                    jointFrequencyView,
                    rqdAnalysisView,
                    kinematicSensitivityView,
                    orientationDataSets,
                    sets,
                    planes,
                    folds,
                    DFNSetRealizationTemplates,
                    file.ViewState.FileBlobValue
                );

        }

        /// <summary>
        /// Every collection on projectData must be non-null, because Enumerable.ToList throws on a
        /// null source. The single-value sections (settings, summary, weighting, display options,
        /// active filter, view state) are assigned directly, so null passes through.
        /// </summary>
        public static void WriteFile(ProjectData projectData, string filePath)
        {

            var file = new DipsFile();
            // The writer keeps a reference to file, so the assignments below take effect as long
            // as they all finish before Write is called.
            var writer = new BlobbedFileWriter(DipsFile.Header, file);

            file.ProjectSettings.FileBlobValue = projectData.projectSettings;
            file.ProjectSummary.FileBlobValue = projectData.projectSummary;
            file.WeightingSettings.FileBlobValue = projectData.weightingSettings;
            file.DisplayOptions.FileBlobValue = projectData.displayOptions;
            // ToList materialises each sequence into a List, the type these slots take. For
            // example, a sequence of three filters becomes a three-item list.
            file.DataFilters.FileBlobValue = projectData.dataFilters.ToList();
            file.PoleDataGridViewActiveFilter.FileBlobValue = projectData.poleDataGridViewActiveFilter;
            file.OrientationDataSets.FileBlobValue = projectData.orientationDataSets.ToList();
            file.Sets.FileBlobValue = projectData.sets.ToList();
            file.Planes.FileBlobValue = projectData.userPlanes.ToList();
            file.Folds.FileBlobValue = projectData.folds.ToList();
            file.DFNSetRealizationTemplates.FileBlobValue = projectData.dfnSetRealizationTemplates.ToList();
            file.Stereonet2DViews.FileBlobValue = projectData.stereonet2DViews.ToList();
            file.Stereonet3DViews.FileBlobValue = projectData.stereonet3DViews.ToList();
            file.RosetteViews.FileBlobValue = projectData.rosetteViews.ToList();
            file.QualitativeQuantitativeCharts.FileBlobValue = projectData.qualitativeQuantitativeChartViews.ToList();
            file.HistogramChartViews.FileBlobValue = projectData.histogramChartViews.ToList();
            file.CumulativeChartViews.FileBlobValue = projectData.cumulativeChartViews.ToList();
            file.ScatterChartViews.FileBlobValue = projectData.scatterChartViews.ToList();
            file.JointSpacingChartViews.FileBlobValue = projectData.jointSpacingChartViews.ToList();
            file.JointFrequencyChartViews.FileBlobValue = projectData.jointFrequencyChartViews.ToList();
            file.RqdAnalysisChartViews.FileBlobValue = projectData.rqdAnalysisChartViews.ToList();
            file.KinematicSensitivityChartViews.FileBlobValue = projectData.kinematicSensitivityChartViews.ToList();

            // The layout XML is stored as-is. If it is null, the view state slot is null.
            file.ViewState.FileBlobValue = projectData.viewStateLayoutXml;



            // Passing false for append makes the StreamWriter create the file or truncate an
            // existing one. Its BaseStream receives the bytes directly, and the using block closes
            // the file after Write.
            using (var writeStream = new System.IO.StreamWriter(filePath, false))
                writer.Write(writeStream.BaseStream);


        }

        //goofy old one
        public static void WriteFile(Project p, string filePath, byte[]? layoutData = null)
        {
            // Builds the same sections from a Project instead of a ProjectData. Composite blobs
            // are assembled from separate project properties, and each tracked collection is
            // mapped through GetProtoReference. When layoutData is omitted, the view state slot is
            // written as null.
            var file = new DipsFile();
            var writer = new BlobbedFileWriter(DipsFile.Header, file);

            // Only these three members are set from the project. Any other ProjectSettings members
            // keep their defaults.
            file.ProjectSettings.FileBlobValue = new ProjectSettings
            {
                ReportingOrientationConvention = p.ReportingOrientationConvention.Value,
                ReportingUnitConvention = p.ReportingUnitConvention.Value,
                UseAutomaticClusterAnalysis = p.UseAutomaticClusterAnalysis.Value
            };

            file.ProjectSummary.FileBlobValue = p.ProjectSummary.Value;
            file.WeightingSettings.FileBlobValue = p.WeightingSettings.Value;
            // Gathers seven separate per-view option values from the project into the single
            // DisplayOptions blob.
            file.DisplayOptions.FileBlobValue = new DisplayOptions
            {
                Stereonet2DDisplayOptions = p.Stereonet2DDisplayOptions.Value,
                Stereonet3DDisplayOptions = p.Stereonet3DDisplayOptions.Value,
                RosettePlotOptions = p.RosettePlotDisplayOptions.Value,
                EntityColorOptions = p.EntityColorDisplayOptions.Value,
                GeneralSymbolDisplayOptions = p.GeneralSymbolDisplayOptions.Value,
                KinematicAnalysisOptions = p.KinematicDisplayOptions.Value,
                RockMassDisplayOptions = p.RockMassDisplayOptions.Value
            };
            // Each tracked state in the filter manager is converted with GetProtoReference and
            // collected into a list, so two tracked filters give a two-item list. The same pattern
            // repeats for every collection below.
            file.DataFilters.FileBlobValue = p.dataFilterManager.DataFilters.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.PoleDataGridViewActiveFilter.FileBlobValue = p.PoleDataGridViewActiveFilter.Value;
            // Orientation data sets, sets, planes and folds come from the entity manager. The
            // chart and view collections further down are read from the project itself.
            file.OrientationDataSets.FileBlobValue = p.entityManager.OrientationDataSets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.Sets.FileBlobValue = p.entityManager.Sets.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.Planes.FileBlobValue = p.entityManager.UserPlanes.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.Folds.FileBlobValue = p.entityManager.Folds.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.DFNSetRealizationTemplates.FileBlobValue = p.DFNSetRealizationTemplates.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.Stereonet2DViews.FileBlobValue = p.Stereonet2DViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.Stereonet3DViews.FileBlobValue = p.Stereonet3DViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.RosetteViews.FileBlobValue = p.RosetteViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.QualitativeQuantitativeCharts.FileBlobValue = p.QualitativeQuantitativeChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.HistogramChartViews.FileBlobValue = p.HistogramChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.CumulativeChartViews.FileBlobValue = p.CumulativeChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.ScatterChartViews.FileBlobValue = p.ScatterChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.JointSpacingChartViews.FileBlobValue = p.JointSpacingChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.JointFrequencyChartViews.FileBlobValue = p.JointFrequencyChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            // The project property and the file slot spell the RQD part of the name differently,
            // but they refer to the same chart views.
            file.RqdAnalysisChartViews.FileBlobValue = p.RQDAnalysisChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            file.KinematicSensitivityChartViews.FileBlobValue = p.KinematicSensitivityChartViews.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList();
            // The caller-supplied layout bytes go straight into the view state slot without any
            // copy or conversion.
            file.ViewState.FileBlobValue = layoutData;



            // Same write path as the ProjectData overload: any existing file at filePath is
            // truncated and replaced.
            using (var writeStream = new System.IO.StreamWriter(filePath, false)) writer.Write(writeStream.BaseStream);
        }
    }
}
