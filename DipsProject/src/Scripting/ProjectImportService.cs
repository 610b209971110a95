/*
 * Two services let callers add, list, update and delete set entities and traverses (orientation
 * data sets) in the workspace's active project. Each public method runs its work on the main
 * synchronization context with Send, which blocks the caller until the delegate finishes, and then
 * wraps the captured result in an already completed Task. Add and update paths first validate the
 * input, then reject a case-insensitive duplicate ID or name, and only then change the project
 * through the entity manager's tracked collections, where each Append, SetState or RemoveSelf
 * takes effect when its Do() is called. Failures come back as error lists inside ValidatableResult
 * rather than as exceptions.
 */
using AppAPI;
using LORRAVIA.CommonCode;
using DipsAPI;
using DipsAPI.CoreTypes;
using DipsComputeFlow.Data;
using DipsProject.Validators;
using DipsData.PoleData;
using FluentValidation.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;

namespace DipsProject.Scripting
{
    /// <summary>
    /// Manages set entities, each identified by an ID and carrying a set window, in the active
    /// project's entity manager.
    /// </summary>
    public class SetService : ISetServices
    {
        /// <summary>
        /// Workspace whose active project is looked up again on every call.
        /// </summary>
        private readonly Workspace ws;
        /// <summary>
        /// Main-thread context; every read and edit of the entity manager in this class happens
        /// inside Send on it.
        /// </summary>
        private SynchronizationContext _mainSyncContext;

        public SetService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }
        /// <summary>
        /// Re-evaluated on each use, so a project change between calls is picked up; the as-cast
        /// yields null when the active project is not a Project.
        /// </summary>
        private Project p => ws.ActiveProject as Project;


        /// <summary>
        /// Like the mutating methods, this reads the tracked sets on the main thread.
        /// </summary>
        public Task<List<ProtoReference<SetEntityInfo>>> GetSetList(ProtoMemberFunction<ProtoReference<ProjStub>> proj)
        {
            // Assigned inside the delegate and read after Send returns, which works because Send
            // waits for the delegate to complete.
            List<ProtoReference<SetEntityInfo>> ret = null;
            // The proj argument is not read; the list always comes from the active project.
            _mainSyncContext.Send(_ =>
            {
                // The references are copied into a new list, so later additions or removals in the
                // project do not change the returned list.
                ret = new List<ProtoReference<SetEntityInfo>>(
                    p.entityManager.Sets.GetAllTrackedStates.Select(x =>
                    {
                        return x.GetProtoReference();
                    }).ToList());
            }, null);
            // The work has already finished, so the returned task is complete.
            return Task.FromResult(ret);
        }

        /// <summary>
        /// Validates the window, checks its ID against existing sets, and appends a new set whose
        /// Color and ID are taken from the window.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<SetEntityInfo>>> AddSetWindow(ProtoMemberFunction<ProtoReference<ProjStub>, SetWindowEntityInfo> input)
        {
            ValidatableResult<ProtoReference<SetEntityInfo>> ret = null;
            _mainSyncContext.Send(x =>
            {
                // Validate the input
                var validationResult = SetWindowEntityInfoValidator.Instance.Validate(input.Input1);
                // An invalid window returns the validator's errors with a default reference, and
                // nothing is added.
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult(default(ProtoReference<SetEntityInfo>));
                    return;
                }

                // see if a set with the same ID already exists.
                var allSets = p.entityManager.Sets.GetAllTrackedStates.Select(x => x.Value.ID).ToList();
                if (allSets.Any(name => string.Equals(name, input.Input1.GetID(), StringComparison.OrdinalIgnoreCase)))
                {
                    var error = new ValidatableResult<ProtoReference<SetEntityInfo>> { Errors = [] };
                    error.Errors.Add(new ValidationError { ErrorMessage = $"Set with ID '{input.Input1.GetID()}' already exists", PropertyName = "ID" });
                    ret = error;
                    return;
                }

                // since we don't abort, we have to add this to the project
                var set = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
                {
                    Color = input.Input1.Color,
                    ID = input.Input1.GetID(),
                    SetWindowEntityInfo = input.Input1,
                });
                // The set enters the project only here, after both checks have passed.
                p.entityManager.Sets.Append(set).Do();

                // success!
                ret = ValidatableResult<ProtoReference<SetEntityInfo>>.ValidResult(set);
            }, null);
            return Task.FromResult(ret);
        }

        /// <summary>
        /// Clusters all poles with fuzzy clustering seeded by the initial guesses and creates one
        /// circular-window set for each cluster that receives poles.
        /// </summary>
        public Task<ValidatableResult<List<ProtoReference<SetEntityInfo>>>> AddManualClusterSetWindows(ProtoMemberFunction<ProtoReference<ProjStub>, ManualClusterAnalysisSettings> input)
        {
            ValidatableResult<List<ProtoReference<SetEntityInfo>>> ret = null;
            // Collects every set created here; it becomes the payload of the final result.
            var setEntityRefs = new List<ProtoReference<SetEntityInfo>>();
            _mainSyncContext.Send(x =>
            {
                // Validate the input
                var validationResult = ManualClusterAnalysisSettingsValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    // Unlike AddSetWindow, all validation failures are folded into a single error
                    // whose message is the validation result's text and whose property is the
                    // settings type name.
                    ret = new ValidatableResult<List<ProtoReference<SetEntityInfo>>> { Errors = new List<ValidationError> { new ValidationError { ErrorMessage = validationResult.ToString(), PropertyName = nameof(ManualClusterAnalysisSettings) } } };
                    return;
                }

                // Logic:
                // First, get the poles from the stereonet.
                var poleList = p.PoleDataGridProcessedDataVM.GetAllPoles()?.Cast<DipsData.PoleData.Pole>().ToList();
                // An empty pole list ends the call with an error and creates no sets.
                if (poleList?.Count <= 0)
                {
                    ret = new ValidatableResult<List<ProtoReference<SetEntityInfo>>> { Errors = new List<ValidationError> { new ValidationError { ErrorMessage = $"No poles to cluster." } } };
                    return;
                }

                // Guesses are converted to radian trend/plunge pairs; a false return means
                // clustering did not succeed, otherwise outputClusters holds the cluster centres
                // and outputClusterResults holds, for each pole, the index of its cluster.
                if (!DipsData.FeatureAnalysis.FuzzyClusterAnalysis.ComputeFuzzyClustersFromInitialGuesses(poleList,
                    input.Input1.InitialGuesses.Select(x => new DipsData.BearingData.TrendPlunge(x.Trend.AngleRadians, x.Plunge.AngleRadians)).ToArray(),
                    input.Input1.MaximumClusterSize.AngleRadians,
                    out var outputClusters, out var outputClusterResults, 2d, 0.001,
                    false, 100))
                {
                    // No sets are added when clustering fails.
                    ret = new ValidatableResult<List<ProtoReference<SetEntityInfo>>> { Errors = new List<ValidationError> { new ValidationError { ErrorMessage = $"Cluster analysis failed. Fuzzy clustering algorithm failed to converge." } } };
                    return;
                }
                else
                {
                    // success!
                    ret = new ValidatableResult<List<ProtoReference<SetEntityInfo>>> { Errors = [] };
                }

                // Groups poles by the cluster they were assigned to: pole j joins cluster k when
                // outputClusterResults[j] equals k. For example, results [0, 1, 0] with two
                // clusters give cluster 0 poles 0 and 2, and cluster 1 pole 1.
                for (int k = 0; k < outputClusters.Length; k++)
                {
                    List<DipsData.PoleData.Pole> currentClusterPoles = new();
                    for (int j = 0; j < outputClusterResults.Length; j++)
                    {
                        if (outputClusterResults[j] == k)
                        {
                            currentClusterPoles.Add(poleList[j]);
                        }
                    }
                    // A cluster with no assigned poles produces no set, so fewer sets than
                    // clusters may be created.
                    if (currentClusterPoles.Count > 0)
                    {
                        // Called once per created set, after the previous cluster's set has
                        // already been appended.
                        var name = p.entityManager.GetNextUniqueDefaultSetName();

                        // Builds the circular window from the member poles and the cluster centre;
                        // its centre and cone angle are in radians and are converted to AngleData
                        // below.
                        var cluster = DipsData.FeatureAnalysis.FuzzyClusterAnalysis.ComputeCircularWindow(currentClusterPoles, new DipsData.BearingData.TrendPlunge(outputClusters[k]));


                        // The generated name serves as both the set ID and the window ID, the
                        // input color is used for both the set and its window, and the statistics
                        // settings are copied from the input.
                        var set = ProtoReference<SetEntityInfo>.Create(new SetEntityInfo
                        {
                            Color = input.Input1.EntityColor,
                            ID = name,
                            SetWindowEntityInfo = new SetWindowEntityInfo
                            {
                                Color = input.Input1.EntityColor,
                                SetWindowType = eSetWindowType.Circular,
                                CircularSetWindow = new CircularWindow
                                {
                                    ID = name,
                                    Center = new TrendPlunge
                                    {
                                        Trend = AngleData.FromRadians(cluster.Center.Trend),
                                        Plunge = AngleData.FromRadians(cluster.Center.Plunge),
                                    },
                                    ConeAngle = AngleData.FromRadians(cluster.ConeAngle),
                                },
                                StatisticsSettings = input.Input1.SetStatisticsSettings,
                            }
                        });
                        // Recorded for the result before it is appended to the project.
                        setEntityRefs.Add(set);
                        // Each set is appended and applied on its own as it is built.
                        p.entityManager.Sets.Append(set).Do();
                    }
                }
                // success
                ret = ValidatableResult<List<ProtoReference<SetEntityInfo>>>.ValidResult(setEntityRefs);
            }, null);
            return Task.FromResult(ret);
        }

        /// <summary>
        /// Removes the referenced set; when no tracked set matches, nothing happens and the task
        /// still completes normally.
        /// </summary>
        public Task DeleteSet(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<SetEntityInfo>> input)
        {
            _mainSyncContext.Send(x =>
            {
                var traverse = FindSet(input.Input1);
                if (traverse != null)
                {
                    // The removal takes effect only when Do() is called.
                    traverse.RemoveSelf().Do();
                }
                else
                {
                    // cannot find the set
                    return;
                }

            }, null);

            return Task.CompletedTask;
        }

        /// <summary>
        /// input.This identifies the set to change; its whole state is replaced by a new
        /// SetEntityInfo built from the window in input.Input1.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<SetEntityInfo>>> UpdateSetWindow(ProtoMemberFunction<ProtoReference<SetEntityInfo>, SetWindowEntityInfo> input)
        {
            ValidatableResult<ProtoReference<SetEntityInfo>> ret = null;
            _mainSyncContext.Send(x =>
            {
                // The lookup happens first, so a missing set reports "Set not found" even when the
                // window itself is also invalid.
                var set = FindSet(input.This);
                if (set != null)
                {
                    // Validate the input
                    var validationResult = SetWindowEntityInfoValidator.Instance.Validate(input.Input1);
                    if (!validationResult.IsValid)
                    {
                        ret = validationResult.ToValidatableResult(default(ProtoReference<SetEntityInfo>));
                        return;
                    }

                    // see if a set with the same ID already exists.
                    var allSetsExceptThisOne = p.entityManager.Sets.GetAllTrackedStates.Where(x => !x.GetProtoReference().Equals(input.This)).Select(x => x.Value.ID).ToList();
                    if (allSetsExceptThisOne.Any(name => string.Equals(name, input.Input1.GetID(), StringComparison.OrdinalIgnoreCase)))
                    {
                        ret = new ValidatableResult<ProtoReference<SetEntityInfo>> { Errors = [] };
                        ret.Errors.Add(new ValidationError { ErrorMessage = $"Set with ID '{input.Input1.GetID()}' already exists", PropertyName = "ID" });
                        return;
                    }

                    // since we don't abort, we have to update the project
                    set.SetState(new SetEntityInfo
                    {
                        Color = input.Input1.Color,
                        ID = input.Input1.GetID(),
                        SetWindowEntityInfo = input.Input1,
                    }).Do();

                    // success!
                    ret = ValidatableResult<ProtoReference<SetEntityInfo>>.ValidResult(set.GetProtoReference());
                    return;
                }
                else
                {
                    ret = new ValidatableResult<ProtoReference<SetEntityInfo>>
                    {
                        Errors = new List<ValidationError>
                        {
                            new ValidationError
                            {
                                ErrorMessage = "Set not found",
                                PropertyName = nameof(input.This)
                            }
                        }
                    };
                    return;
                }
            }, null);
            return Task.FromResult(ret);
        }

        /// <summary>
        /// Linear search for the tracked set whose reference equals objRef; returns null when none
        /// matches.
        /// </summary>
        private ITrackableSetItem<SetEntityInfo> FindSet(ProtoReference<SetEntityInfo> objRef)
        {
            return p.entityManager.Sets.GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(objRef));
        }

    }

    /// <summary>
    /// Same pattern as SetService, applied to orientation data sets and keyed by Name instead of
    /// ID.
    /// </summary>
    public class TraverseService : ITraverseServices
    {
        private readonly Workspace ws;
        private SynchronizationContext _mainSyncContext;

        public TraverseService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }
        /// <summary>
        /// Re-read on each use; null when the active project is not a Project.
        /// </summary>
        private Project p => ws.ActiveProject as Project;

        /// <summary>
        /// Validates the traverse, rejects a case-insensitive duplicate name, and appends the input
        /// object itself.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<OrientationDataSet>>> AddTraverse(ProtoMemberFunction<ProtoReference<ProjStub>, OrientationDataSet> input)
        {
            ValidatableResult<ProtoReference<OrientationDataSet>> ret = null;
            _mainSyncContext.Send(x =>
            {
                // Validate the input
                var validationResult = OrientationDataSetValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult(default(ProtoReference<OrientationDataSet>));
                    return;
                }

                // see if a traverse with the same name already exists
                var allTraverses = p.entityManager.OrientationDataSets.GetAllTrackedStates.Select(x => x.Value.Name).ToList();
                // A name matching an existing traverse, ignoring case, is rejected with an error
                // on the Name property.
                if (allTraverses.Any(name => string.Equals(name, input.Input1.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    ret = new ValidatableResult<ProtoReference<OrientationDataSet>> { Errors = [] };
                    ret.Errors.Add(new ValidationError { ErrorMessage = $"Traverse with Name '{input.Input1.Name}' already exists", PropertyName = "Name" });
                    return;
                }

                // since we don't abort, we have to add this to the project
                var traverse = ProtoReference<OrientationDataSet>.Create(input.Input1);
                p.entityManager.OrientationDataSets.Append(traverse).Do();

                // success!
                ret = ValidatableResult<ProtoReference<OrientationDataSet>>.ValidResult(traverse);
            }, null);
            return Task.FromResult(ret);
        }

        /// <summary>
        /// The proj argument is not read; the returned list is a copy of the references in the
        /// active project.
        /// </summary>
        public Task<List<ProtoReference<OrientationDataSet>>> GetTraverseList(ProtoMemberFunction<ProtoReference<ProjStub>> proj)
        {
            List<ProtoReference<OrientationDataSet>> ret = null;
            _mainSyncContext.Send(_ =>
            {
                ret = new List<ProtoReference<OrientationDataSet>>(
                    p.entityManager.OrientationDataSets.GetAllTrackedStates.Select(x =>
                    {
                        return x.GetProtoReference();
                    }).ToList());
            }, null);
            return Task.FromResult(ret);
        }

        /// <summary>
        /// Removes the referenced traverse; an unknown reference leaves the project unchanged and
        /// raises no error.
        /// </summary>
        public Task DeleteTraverse(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<OrientationDataSet>> input)
        {
            _mainSyncContext.Send(x =>
            {
                var traverse = FindOrientationDataSet(input.Input1);
                if (traverse != null)
                {

                    traverse.RemoveSelf().Do();
                }
                else
                {
                    // cannot find the traverse
                    return;
                }

            }, null);

            return Task.CompletedTask;

        }

        /// <summary>
        /// Looks up the traverse from input.This, validates the replacement, checks the name
        /// against all other traverses, and then replaces the state.
        /// </summary>
        public Task<ValidatableResult<ProtoReference<OrientationDataSet>>> UpdateTraverse(ProtoMemberFunction<ProtoReference<OrientationDataSet>, OrientationDataSet> input)
        {
            ValidatableResult<ProtoReference<OrientationDataSet>> ret = null;
            _mainSyncContext.Send(x =>
            {
                // A missing traverse is reported before validation runs.
                var traverse = FindOrientationDataSet(input.This);
                if (traverse != null)
                {
                    // Validate the input
                    var validationResult = OrientationDataSetValidator.Instance.Validate(input.Input1);
                    if (!validationResult.IsValid)
                    {
                        ret = validationResult.ToValidatableResult(default(ProtoReference<OrientationDataSet>));
                        return;
                    }

                    // see if a traverse with the same name already exists
                    var allTraversesExceptThisOne = p.entityManager.OrientationDataSets.GetAllTrackedStates.Where(x => !x.GetProtoReference().Equals(input.This)).Select(x => x.Value.Name).ToList();
                    if (allTraversesExceptThisOne.Any(name => string.Equals(name, input.Input1.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        ret = new ValidatableResult<ProtoReference<OrientationDataSet>> { Errors = [] };
                        ret.Errors.Add(new ValidationError { ErrorMessage = $"Traverse with Name '{input.Input1.Name}' already exists", PropertyName = "Name" });
                        return;
                    }

                    // since we don't abort, we have to update the project
                    traverse.SetState(input.Input1).Do();

                    // success!
                    ret = ValidatableResult<ProtoReference<OrientationDataSet>>.ValidResult(traverse.GetProtoReference());
                    return;
                }
                else
                {
                    ret = new ValidatableResult<ProtoReference<OrientationDataSet>>
                    {
                        Errors = new List<ValidationError>
                        {
                            new ValidationError
                            {
                                ErrorMessage = "Traverse not found",
                                PropertyName = nameof(input.This)
                            }
                        }
                    };
                    return;
                }
            }, null);
            return Task.FromResult(ret);
        }
        /// <summary>
        /// Linear search by reference equality; returns null when no tracked traverse matches.
        /// </summary>
        private ITrackableSetItem<OrientationDataSet> FindOrientationDataSet(ProtoReference<OrientationDataSet> objRef)
        {
            return p.entityManager.OrientationDataSets.GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(objRef));
        }
    }
}
