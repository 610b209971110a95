using System.Threading.Tasks;
using AppAPI;
using DipsAPI.DipsModel;
using ProtoBuf.Grpc.Configuration;

namespace DipsAPI
{
    [Service]
    public interface IProjStubService
    {
        /// <summary>
        /// Saves the project file to the provided file path.
        /// </summary>
        /// <param name="input">The project to be saved and the file path to save the project to.
        /// Note that the file path must include the project file name and project file name extension (.asprj or .dprj)
        /// and that the file you wish to save the project to must not be open or in use. </param>
        Task<ValidatableResult> SaveProject(ProtoMemberFunction<ProtoReference<ProjStub>, string> input);


        /// <summary>
        /// Returns the unit system for the given project.
        /// </summary>
        /// <param name="input">The project in which the unit system is needed.</param>
        Task<UnitSystemResult> GetUnitSystem(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the unit system for the given project.
        /// </summary>
        /// <param name="input">The project to set the unit system for one of the following from
        /// <see cref="eUnitSystem"/>:<p/>
        /// <see cref="eUnitSystem.Metric"/>, <see cref="eUnitSystem.Imperial"/>, or
        /// <see cref="eUnitSystem.Hybrid"/>.</param>
        Task SetUnitSystem(ProtoMemberFunction<ProtoReference<ProjStub>, eUnitSystem> input);

        /// <summary>
        /// Gets the <see cref="eOrientationConvention"/> used for the <see cref="LineEntityInfo"/> and
        /// <see cref="PlaneEntityInfo"/> reported attitude defined for the given project.
        /// </summary>
        /// <param name="input">The project to return the <see cref="eOrientationConvention"/> for.</param>
        Task<ReportingConventionResult> GetReportingConvention(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the orientation conventions used for the <see cref="LineEntityInfo"/> and
        /// <see cref="PlaneEntityInfo"/> reported attitude defined for the given project. 
        /// </summary>
        /// <param name="input">The project to set the reporting convention of and the
        /// <see cref="eOrientationConvention"/> to use. Can be one of the following:<p/>
        /// <see cref="eOrientationConvention.RightHand_AzRt"/>, <see cref="eOrientationConvention.RightHand_AzRt_26N"/>,
        /// <see cref="eOrientationConvention.RightHand_AzRt_26S"/>, <see cref="eOrientationConvention.RightHand_AzRt_360"/>,
        /// <see cref="eOrientationConvention.RightHand_AzRt_540"/>, <see cref="eOrientationConvention.RightHand_AzRt_Deg360"/>,
        /// <see cref="eOrientationConvention.QuadrantShorthand"/>, <see cref="eOrientationConvention.AzPl360"/>,
        /// <see cref="eOrientationConvention.AzPl360_Sub90_Is_S"/>, <see cref="eOrientationConvention.AzPl360_Is_U"/>,
        /// <see cref="eOrientationConvention.AzPl360_Sub90_Is_S_Is_D"/>.
        /// </param>
        Task SetReportingConvention(ProtoMemberFunction<ProtoReference<ProjStub>, eOrientationConvention> input);
        
        /// <summary>
        /// Gets the <see cref="WeightingSettings"/> for the given project.
        /// </summary>
        /// <param name="input">The project to retrieve the <see cref="WeightingSettings"/> for</param>
        Task<WeightingSettings> GetWeightingOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the <see cref="WeightingSettings"/> for the given project.
        /// </summary>
        /// <param name="input">The <see cref="WeightingSettings"/> for the given project. Please see
        /// <see cref="ProjectSettings.UseAWeightingInAnalysis"/> to see how these settings are used.</param>
        Task SetWeightingOptions(ProtoMemberFunction<ProtoReference<ProjStub>, WeightingSettings> input);

        /// <summary>
        /// Returns the <see cref="DipsAPI.ProjectSummary"/> for a given project.
        /// </summary>
        /// <param name="input">The project that <see cref="DipsAPI.ProjectSummary"/> is needed.</param>
        Task<ProjectSummary> GetProjectSummary(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Overrides the current <see cref="DipsAPI.ProjectSummary"/> of a project with a new summary.
        /// </summary>
        /// <param name="input">The project to set the <see cref="DipsAPI.ProjectSummary"/> for and the
        /// <see cref="DipsAPI.ProjectSummary"/> to use for the given project.</param>
        Task SetProjectSummary(ProtoMemberFunction<ProtoReference<ProjStub>, ProjectSummary> input);

        /// <summary>
        /// Sets the <see cref="ProjectSettings"/> for a given project.<p/>
        /// Note: This method fails and throws an excpetion if there are active views such as a kinematic analysis,
        /// table view, or rock mass summay opened for the given project. Please close these views before calling this method.
        /// </summary>
        /// <param name="input">The project to set the settings on, and the settings to set. If certain settings properties
        /// remain unchanged then enter in the current property values.</param>
        Task<ValidatableResult> SetProjectSettings(ProtoMemberFunction<ProtoReference<ProjStub>, ProjectSettings> input);
        
        /// <summary>
        /// Returns the <see cref="KinematicAnalysisDisplayOptions"/> for the given project.
        /// </summary>
        /// <param name="input">The project that <see cref="KinematicAnalysisDisplayOptions"/> are needed.</param>
        Task<KinematicAnalysisDisplayOptions> GetKinematicAnalysisDisplayOptions(
            ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the Kinematic Analysis Display Options for the given project.
        /// </summary>
        /// <param name="input">The given project and the <see cref="KinematicAnalysisDisplayOptions"/> to use for the
        /// given project. The max number example is the max number of examples to display on a kinematic plot.</param>
        Task<ValidatableResult> SetKinematicAnalysisDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>,
            KinematicAnalysisDisplayOptions> input);
        
        /// <summary>
        /// Returns the <see cref="Stereonet2DDisplayOptions"/> for the given project.
        /// </summary>
        /// <param name="input">The project that <see cref="Stereonet2DDisplayOptions"/> are needed.</param>
        Task<Stereonet2DDisplayOptions> GetStereonet2DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the <see cref="Stereonet2DDisplayOptions"/> for the provided project.
        /// </summary>
        /// <param name="input">The project and the <see cref="Stereonet2DDisplayOptions"/> to use for the
        /// given project.</param>
        Task<ValidatableResult> SetStereonet2DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>,
            Stereonet2DDisplayOptions> input);
        
        /// <summary>
        /// Returns the <see cref="Stereonet3DDisplayOptions"/> for the provided project.
        /// </summary>
        /// <param name="input">The project that <see cref="Stereonet3DDisplayOptions"/> are needed.</param>
        Task<Stereonet3DDisplayOptions> GetStereonet3DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the <see cref="Stereonet3DDisplayOptions"/> for the given project.
        /// </summary>
        /// <param name="input">The project and the <see cref="Stereonet3DDisplayOptions"/> to use for the
        /// given project.</param>
        Task<ValidatableResult> SetStereonet3DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>,
            Stereonet3DDisplayOptions> input);

        /// <summary>
        /// Returns the Rock Mass Display Options for the provided project.
        /// </summary>
        /// <param name="input">The project that <see cref="RockMassDisplayOptions"/> are needed.</param>
        Task<RockMassDisplayOptions> GetRockMassDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the <see cref="RockMassDisplayOptions"/> to use when processing Rock Mass calculations.
        /// </summary>
        /// <param name="input">The given project to set the rock mass calculations on, and the
        /// <see cref="RockMassDisplayOptions"/> to use when calculating Rock Mass in the given project.</param>
        Task<ValidatableResult> SetRockMassDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>,
            RockMassDisplayOptions> input);

        /// <summary>
        /// Returns the General Symbol Display Options for the given project.
        /// </summary>
        /// <param name="input">The project that the
        /// <see cref="GeneralSymbolDisplayOptions"/> options are needed.</param>
        Task<GeneralSymbolDisplayOptions> GetGeneralSymbolDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the General Symbol Display Options on the provided project.
        /// </summary>
        /// <param name="input">The given project to set the general symbol display options for, and the
        /// new <see cref="GeneralSymbolDisplayOptions"/> to use in the given project.</param>
        Task<ValidatableResult> SetGeneralSymbolDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>,
            GeneralSymbolDisplayOptions> input);

        /// <summary>
        /// Returns the <see cref="EntityColorOptions"/> for the given provided project.
        /// </summary>
        /// <param name="input">The project that the <see cref="EntityColorOptions"/> options are needed.</param>
        Task<EntityColorOptions> GetEntityColorOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the <see cref="EntityColorOptions"/> on the given project.
        /// </summary>
        /// <param name="input">The given project to set the entity color options for, and the
        /// new <see cref="EntityColorOptions"/> to use for the given project.</param>
        Task<ValidatableResult> SetEntityColorOptions(ProtoMemberFunction<ProtoReference<ProjStub>,
            EntityColorOptions> input);

        /// <summary>
        /// Returns the <see cref="RosettePlotDisplayOptions"/> for the given provided project.
        /// </summary>
        /// <param name="input">The project that the <see cref="RosettePlotDisplayOptions"/> options are needed.</param>
        Task<RosettePlotDisplayOptions> GetRosettePlotDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input);

        /// <summary>
        /// Sets the <see cref="RosettePlotDisplayOptions"/> on the given project.
        /// </summary>
        /// <param name="input">The given project to set the <see cref="RosettePlotDisplayOptions"/> for, and the
        /// <see cref="RosettePlotDisplayOptions"/> to use for the given project.</param>
        Task<ValidatableResult> SetRosettePlotDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>,
            RosettePlotDisplayOptions> input);
    }
}
