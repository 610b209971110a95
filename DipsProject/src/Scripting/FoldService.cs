/*
 * Lists, adds, updates and deletes fold entries in the active project's fold set for script
 * callers. Every method runs its work synchronously on the captured context through Send, stores
 * the outcome in a local, and returns it as an already completed Task. Adds and updates follow the
 * same path. They validate the window info, reject an ID that another fold already uses (ignoring
 * case), build a FoldEntityInfo from the window's ID and Color, and apply it with Do. FindFold
 * locates a fold by reference equality, and both delete and update use it.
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

    /// <summary>
    /// Scripting service for fold windows of the active project. Writes are marshalled to the UI
    /// thread through the captured synchronization context, and listing reads the tracked set there
    /// too.
    /// </summary>
    public class FoldService : IFoldServices
    {
        private readonly Workspace ws;
        private SynchronizationContext _mainSyncContext;

        public FoldService(Workspace ws, SynchronizationContext mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }

        /// <summary>
        /// This is re-read on every access, so the next call picks up a change of active project.
        /// The as cast yields null when the active project is not a Project, and any member access
        /// on it then throws NullReferenceException.
        /// </summary>
        private Project p => (this.ws.ActiveProject as Project);

        public Task<List<ProtoReference<FoldEntityInfo>>> GetFoldList(ProtoMemberFunction<ProtoReference<ProjStub>> proj)
        {
            List<ProtoReference<FoldEntityInfo>>? ret = null;
            // Send blocks until the delegate has run on the context, so ret is already set when
            // the Task is built below.
            _mainSyncContext.Send(_ =>
            {
                // There is one reference per tracked fold, in the set's own enumeration order; an
                // empty set gives an empty list.
                ret = p.entityManager.Folds.GetAllTrackedStates.Select(x =>
                {
                    return x.GetProtoReference();
                }).ToList();
            }, null);
            return Task.FromResult(ret!);
        }

        public Task<ValidatableResult<ProtoReference<FoldEntityInfo>>> AddFoldWindow(ProtoMemberFunction<ProtoReference<ProjStub>, FoldWindowEntityInfo> input)
        {
            ValidatableResult<ProtoReference<FoldEntityInfo>>? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // Validation runs first, so a malformed window is reported through the validator's
                // errors before the duplicate check runs, and nothing is added.
                var validationResult = FoldWindowEntityInfoValidator.Instance.Validate(input.Input1);
                if (!validationResult.IsValid)
                {
                    ret = validationResult.ToValidatableResult<ProtoReference<FoldEntityInfo>>(null);

                    return;
                }

                // IDs compare case-insensitively. With an existing fold 'F1', adding 'f1' is
                // rejected with a single error on the ID property.
                if (p.entityManager.Folds.GetAllTrackedStates.Select(x => x.Value.ID).ToList().Any(name => string.Equals(name, input.Input1.WrappedFreehandFoldWindow.ID, StringComparison.OrdinalIgnoreCase)))
                {
                    ret = new ValidatableResult<ProtoReference<FoldEntityInfo>>
                    {
                        Errors = new List<ValidationError>()
                    };
                    ret.Errors.Add(new ValidationError
                    {
                        ErrorMessage = $"Fold with ID '{input.Input1.WrappedFreehandFoldWindow.ID}' already exists",
                        PropertyName = nameof(input.Input1.WrappedFreehandFoldWindow.ID)
                    });

                    return;
                }

                // The fold's ID and Color are copied out of the window info, and the whole window
                // info is also kept on the entity.
                var newProtoRef = ProtoReference<FoldEntityInfo>.Create(new FoldEntityInfo
                {
                    ID = input.Input1.WrappedFreehandFoldWindow.ID,
                    Color = input.Input1.Color,
                    FoldWindowEntityInfo = input.Input1
                });

                // The append is carried out through Do, and the new reference is then handed back
                // to the caller as a valid result.
                p.entityManager.Folds.Append(newProtoRef).Do();

                ret = ValidatableResult<ProtoReference<FoldEntityInfo>>.ValidResult(newProtoRef);
                return;
            }, null);

            return Task.FromResult(ret!);
        }

        public Task DeleteFold(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<FoldEntityInfo>> input)
        {
            _mainSyncContext.Send(_ =>
            {
                // A reference that matches no fold is ignored, so deleting a fold that is already
                // gone completes without error.
                var state = this.FindFold(input.Input1);
                if (state != null)
                {
                    state.RemoveSelf().Do();
                }
            }, null);

            return Task.CompletedTask;
        }

        public Task<ValidatableResult<ProtoReference<FoldEntityInfo>>> UpdateFoldWindow(ProtoMemberFunction<ProtoReference<FoldEntityInfo>, FoldWindowEntityInfo> input)
        {
            ValidatableResult<ProtoReference<FoldEntityInfo>>? ret = null;

            _mainSyncContext.Send(_ =>
            {
                // The fold is located before validation. An unknown reference skips both checks
                // and falls through to the 'Fold not found' error at the end.
                var state = this.FindFold(input.This);
                if (state != null)
                {
                    var validationResult = FoldWindowEntityInfoValidator.Instance.Validate(input.Input1);
                    if (!validationResult.IsValid)
                    {
                        ret = validationResult.ToValidatableResult<ProtoReference<FoldEntityInfo>>(null);

                        return;
                    }

                    // The fold being updated is left out of the comparison, so keeping its own ID,
                    // even with different case, passes; only a clash with another fold fails.
                    if (p.entityManager.Folds.GetAllTrackedStates
                        .Where(x => !x.GetProtoReference().Equals(input.This))
                        .Select(x => x.Value.ID).ToList()
                        .Any(name => string.Equals(name, input.Input1.WrappedFreehandFoldWindow.ID, StringComparison.OrdinalIgnoreCase)))
                    {
                        ret = new ValidatableResult<ProtoReference<FoldEntityInfo>>
                        {
                            Errors = new List<ValidationError>()
                        };
                        ret.Errors.Add(new ValidationError
                        {
                            ErrorMessage = $"Fold with ID '{input.Input1.WrappedFreehandFoldWindow.ID}' already exists",
                            PropertyName = nameof(input.Input1.WrappedFreehandFoldWindow.ID)
                        });

                        return;
                    }

                    state.SetState(new FoldEntityInfo
                    {
                        ID = input.Input1.WrappedFreehandFoldWindow.ID,
                        Color = input.Input1.Color,
                        FoldWindowEntityInfo = input.Input1
                    }).Do();

                    // The returned reference is read from the updated item.
                    ret = ValidatableResult<ProtoReference<FoldEntityInfo>>.ValidResult(state.GetProtoReference());

                    return;
                }

                ret = new ValidatableResult<ProtoReference<FoldEntityInfo>>
                {
                    Errors = new List<ValidationError> { new ValidationError { ErrorMessage = "Fold not found", PropertyName = nameof(input.This) } }
                };
                return;
            }, null);

            return Task.FromResult(ret!);
        }

        private ITrackableSetItem<FoldEntityInfo>? FindFold(ProtoReference<FoldEntityInfo> objRef)
        {
            // This matches by ProtoReference equality and returns the first hit, or null when
            // nothing matches.
            return p.entityManager.Folds.GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(objRef));
        }
    }
}
