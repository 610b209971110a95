/*
 * Reads and writes project-level settings of the active project for script callers. These cover
 * the file save, unit and orientation conventions, weighting, the summary, combined project
 * settings and several display option groups. Setters apply SetState(...).Do() inside a
 * synchronous Send on the captured context. Most getters read there too, but the unit system,
 * reporting convention and weighting getters read on the calling thread. Setters backed by a
 * validator check the input first and return its errors without touching the project, while the
 * others apply the value and report a valid result.
 */
namespace DipsProject.Scripting
{
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using AppAPI;
    using DipsAPI;
    using DipsProject.Validators;
    using LORRAVIA.CommonCode;

    public class ProjectService : IProjStubService
    {
        private readonly Workspace ws;
        private SynchronizationContext _mainSyncContext;

        public ProjectService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }

        /// <summary>
        /// This is re-read on each access, so the next call picks up a different active project.
        /// The as cast gives null when that project is not a Project, and member access then throws
        /// NullReferenceException.
        /// </summary>
        private Project p => (this.ws.ActiveProject as Project);

        public Task<ValidatableResult> SaveProject(ProtoMemberFunction<ProtoReference<ProjStub>, string> input)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // Any exception from writing the file is caught and turned into a single error on
                // FilePath carrying the exception message. A failed save therefore comes back as
                // an invalid result instead of throwing.
                try
                {
                    // The project is written to the path given as Input1.
                    Dips9File.WriteFile(p, input.Input1, null);
                    ret = ValidatableResult.ValidResult();
                }
                catch (Exception ex)
                {
                    ret = new ValidatableResult
                    {
                        Errors = new List<ValidationError>()
                    };
                    ret.Errors.Add(new ValidationError
                    {
                        ErrorMessage = ex.Message,
                        PropertyName = "FilePath"
                    });

                    return;
                }
            }, null);

            // ret is set on both branches by this point: the try assigns a valid result and the
            // catch an error result.
            return Task.FromResult(ret!);
        }

        public Task<UnitSystemResult> GetUnitSystem(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            // This reads directly on the calling thread, without going through the context.
            return Task.FromResult(new UnitSystemResult
            {
                Value = p.ReportingUnitConvention.Value
            });
        }

        public Task SetUnitSystem(ProtoMemberFunction<ProtoReference<ProjStub>, eUnitSystem> input)
        {
            // The call runs through Send and waits for Do to finish on the context thread before
            // the completed Task is returned.
            _mainSyncContext.Send(_ =>
            {
                p.ReportingUnitConvention.SetState(input.Input1).Do();
            }, null);

            return Task.CompletedTask;
        }


        public Task<ReportingConventionResult> GetReportingConvention(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            // Like the unit system getter, this reads the current value on the calling thread.
            return Task.FromResult(new ReportingConventionResult
            {
                Value = p.ReportingOrientationConvention.Value
            });
        }

        public Task SetReportingConvention(ProtoMemberFunction<ProtoReference<ProjStub>, eOrientationConvention> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // The change goes through the same SetState and Do path as the unit system, so
                // both are applied on the context thread.
                p.ReportingOrientationConvention.SetState(input.Input1).Do();
            }, null);

            return Task.CompletedTask;
        }

        public Task<WeightingSettings> GetWeightingOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            return Task.FromResult(p.WeightingSettings.Value);
        }

        public Task SetWeightingOptions(ProtoMemberFunction<ProtoReference<ProjStub>, WeightingSettings> input)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // Invalid settings are rejected by returning before SetState, which leaves the
                // current weighting untouched.
                var validationResult = WeightingSettingsValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();

                    return;
                }

                // SetState followed by Do stores the new weighting only after validation has
                // passed.
                p.WeightingSettings.SetState(input.Input1).Do();
                ret = ValidatableResult.ValidResult();
            }, null);

            return Task.CompletedTask;
        }

        public Task<ProjectSummary> GetProjectSummary(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            ProjectSummary? result = null;

            _mainSyncContext.Send(_ =>
            {
                // The value is read inside Send, on the context's thread. Send returns only after
                // the delegate has run, so result is set before the Task is built.
                result = p.ProjectSummary.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task SetProjectSummary(ProtoMemberFunction<ProtoReference<ProjStub>, ProjectSummary> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // The summary is stored as given, without a validator.
                p.ProjectSummary.SetState(input.Input1).Do();
            }, null);

            return Task.CompletedTask;
        }

        public Task<ValidatableResult> SetProjectSettings(ProtoMemberFunction<ProtoReference<ProjStub>, ProjectSettings> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // This is captured before actionContext.Do runs, while the project still holds the
                // old flag. Switching automatic cluster analysis in either direction, for example
                // from false to true, triggers removal of every existing set.
                bool bNeedsToRemoveAllSets = p.UseAutomaticClusterAnalysis.Value != input.Input1.UseAutomaticClusterAnalysis;

                // The three setting changes are chained into one action context and run together
                // by the single Do below.
                var actionContext = p.ReportingUnitConvention.SetState(input.Input1.ReportingUnitConvention)
                    .Append(p.ReportingOrientationConvention.SetState(input.Input1.ReportingOrientationConvention))
                    .Append(p.UseAutomaticClusterAnalysis.SetState(input.Input1.UseAutomaticClusterAnalysis));

                // The Any guard matters because Aggregate without a seed throws
                // InvalidOperationException on an empty sequence.
                if (bNeedsToRemoveAllSets && p.entityManager.Sets.GetAllTrackedStates.Any())
                {
                    // Each set's removal is built in reverse of the tracked order and folded into
                    // one chained context, which is appended after the setting changes.
                    var removeAllSetsActionContext = p.entityManager.Sets.GetAllTrackedStates.Reverse().Select(item => item.RemoveSelf()).Aggregate((acc, next) => acc.Append(next));

                    actionContext = actionContext.Append(removeAllSetsActionContext);
                }

                actionContext.Do();
            }, null);

            // The input is applied without a validator, so the reported result is always valid.
            return Task.FromResult(ValidatableResult.ValidResult());
        }

        public Task<KinematicAnalysisDisplayOptions> GetKinematicAnalysisDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            KinematicAnalysisDisplayOptions? result = null;

            _mainSyncContext.Send(_ =>
            {
                // Kinematic options are read inside Send, like the other display option getters.
                result = p.KinematicDisplayOptions.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task<ValidatableResult> SetKinematicAnalysisDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>, KinematicAnalysisDisplayOptions> input)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // Validation happens before any change. An invalid value returns the validator's
                // errors and leaves the kinematic display options as they were.
                var validationResult = KinematicAnalysisDisplayOptionsValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();

                    return;
                }

                p.KinematicDisplayOptions.SetState(input.Input1).Do();
                ret = ValidatableResult.ValidResult();
            }, null);

            return Task.FromResult(ret!);
        }

        public Task<Stereonet2DDisplayOptions> GetStereonet2DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            Stereonet2DDisplayOptions? result = null;

            _mainSyncContext.Send(_ =>
            {
                result = p.Stereonet2DDisplayOptions.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task<ValidatableResult> SetStereonet2DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>, Stereonet2DDisplayOptions> input)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // An invalid value returns before SetState, so a rejected call leaves the 2D
                // stereonet options unchanged.
                var validationResult = Stereonet2DDisplayOptionsValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();

                    return;
                }

                p.Stereonet2DDisplayOptions.SetState(input.Input1).Do();
                ret = ValidatableResult.ValidResult();

            }, null);

            return Task.FromResult(ret!);
        }

        public Task<Stereonet3DDisplayOptions> GetStereonet3DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            Stereonet3DDisplayOptions? result = null;

            _mainSyncContext.Send(_ =>
            {
                result = p.Stereonet3DDisplayOptions.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task<ValidatableResult> SetStereonet3DDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>, Stereonet3DDisplayOptions> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // The value is applied without validation, so any value is stored and the result
                // is always valid.
                p.Stereonet3DDisplayOptions.SetState(input.Input1).Do();
            }, null);

            return Task.FromResult(ValidatableResult.ValidResult());
        }

        public Task<RockMassDisplayOptions> GetRockMassDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            RockMassDisplayOptions? result = null;

            _mainSyncContext.Send(_ =>
            {
                result = p.RockMassDisplayOptions.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task<ValidatableResult> SetRockMassDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>, RockMassDisplayOptions> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // No validator runs for rock mass options; the value is stored as given.
                p.RockMassDisplayOptions.SetState(input.Input1).Do();
            }, null);

            return Task.FromResult(ValidatableResult.ValidResult());
        }

        public Task<GeneralSymbolDisplayOptions> GetGeneralSymbolDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            GeneralSymbolDisplayOptions? result = null;

            _mainSyncContext.Send(_ =>
            {
                result = p.GeneralSymbolDisplayOptions.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task<ValidatableResult> SetGeneralSymbolDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>, GeneralSymbolDisplayOptions> input)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // General symbol options follow the same order: validate, return errors early,
                // then apply and report a valid result.
                var validationResult = GeneralSymbolDisplayOptionsValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();

                    return;
                }

                p.GeneralSymbolDisplayOptions.SetState(input.Input1).Do();
                ret = ValidatableResult.ValidResult();

            }, null);

            return Task.FromResult(ret!);
        }

        public Task<EntityColorOptions> GetEntityColorOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            EntityColorOptions? result = null;

            _mainSyncContext.Send(_ =>
            {
                result = p.EntityColorDisplayOptions.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task<ValidatableResult> SetEntityColorOptions(ProtoMemberFunction<ProtoReference<ProjStub>, EntityColorOptions> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // Entity colours likewise skip validation and always report success.
                p.EntityColorDisplayOptions.SetState(input.Input1).Do();
            }, null);

            return Task.FromResult(ValidatableResult.ValidResult());
        }

        public Task<RosettePlotDisplayOptions> GetRosettePlotDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>> input)
        {
            RosettePlotDisplayOptions? result = null;

            _mainSyncContext.Send(_ =>
            {
                result = p.RosettePlotDisplayOptions.Value;
            }, null);

            return Task.FromResult(result!);
        }

        public Task<ValidatableResult> SetRosettePlotDisplayOptions(ProtoMemberFunction<ProtoReference<ProjStub>, RosettePlotDisplayOptions> input)
        {
            ValidatableResult? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // This uses the same validate-then-apply sequence as the other validated setters:
                // errors return early and nothing is set.
                var validationResult = RosettePlotDisplayOptionsValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult();

                    return;
                }

                p.RosettePlotDisplayOptions.SetState(input.Input1).Do();
                ret = ValidatableResult.ValidResult();
            }, null);

            return Task.FromResult(ret!);
        }
    }
}
