/*
 * Exposes create, list, update and delete for the active project's data filters, running each
 * operation on a captured main synchronization context. Send blocks the calling thread until the
 * delegate finishes, so each method wraps an already computed value in a completed Task. Add and
 * update first run DataFilterValidator and then reject any name that matches another filter's name
 * case-insensitively. Both cases return errors in a ValidatableResult rather than throwing.
 * Changes to the tracked set are built as operations and applied with Do. FindDataFilter resolves
 * a reference to its tracked item for update and delete.
 */
using AppAPI;
using DipsAPI;
using DipsProject.Validators;
using LORRAVIA.CommonCode;

namespace DipsProject.Scripting
{
    public class DataFilterService : IDataFilterServices
    {
        private readonly Workspace ws;
        /// <summary>
        /// Used with the null-forgiving operator in every public method, so it must be non-null
        /// before any of them is called.
        /// </summary>
        private SynchronizationContext? _mainSyncContext;

        public DataFilterService(Workspace ws, SynchronizationContext? mainSyncContext)
        {
            this.ws = ws;
            _mainSyncContext = mainSyncContext;
        }
        /// <summary>
        /// Read again on every access, so each call sees whichever project is active at that
        /// moment.
        /// </summary>
        private Project? p => ws.ActiveProject as Project;

        /// <summary>
        /// The proj argument is not consulted; filters always come from the active project. Like
        /// the mutating calls, this read runs on the main context.
        /// </summary>
        public Task<List<ProtoReference<DataFilter>>> GetDataFilterList(ProtoMemberFunction<ProtoReference<ProjStub>> proj)
        {
            List<ProtoReference<DataFilter>> list = null!;
            // Send runs synchronously, so list is assigned before Task.FromResult reads it.
            _mainSyncContext!.Send(_ =>
            {
                list = new List<ProtoReference<DataFilter>>(
                    p!.dataFilterManager.DataFilters.GetAllTrackedStates.Select(x => x.GetProtoReference()).ToList()
                );
            }, null);
            return Task.FromResult(list);
        }

        public Task<ValidatableResult<ProtoReference<DataFilter>>> AddDataFilter(ProtoMemberFunction<ProtoReference<ProjStub>, DataFilter> input)
        {
            ValidatableResult<ProtoReference<DataFilter>> ret = null!;

            _mainSyncContext!.Send(_ =>
            {
                // Validation comes before the duplicate check, so a filter that fails both reports
                // only the validator's errors.
                var validationResult = DataFilterValidator.Instance.Validate(input.Input1);

                if (!validationResult.IsValid)
                {
                    ret = CommonValidations.ToValidatableResult<ProtoReference<DataFilter>>(validationResult, null);
                    return;
                }
                var existingNames = p!.dataFilterManager.DataFilters.GetAllTrackedStates
                    .Select(x => ((DynamicValue<DataFilter>)x).Value.Name)
                    .ToList();

                // A tracked filter named "Sales" blocks adding "sales" or "SALES" under this
                // ordinal case-insensitive comparison.
                if (existingNames.Any(name => string.Equals(name, input.Input1.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    ret = new ValidatableResult<ProtoReference<DataFilter>>
                    {
                        Errors = new List<ValidationError>()
                    };
                    ret.Errors.Add(new ValidationError
                    {
                        ErrorMessage = $"Data filter with Name '{input.Input1.Name}' already exists",
                        PropertyName = "Name"
                    });
                    return;
                }

                // The returned result carries this same reference, which callers can later pass to
                // update or delete.
                var item = ProtoReference<DataFilter>.Create(input.Input1);
                p!.dataFilterManager.DataFilters
                    .Append(item)
                    .Do();

                ret = ValidatableResult<ProtoReference<DataFilter>>.ValidResult(item);

            }, null);

            return Task.FromResult(ret);
        }

        public Task DeleteDataFilter(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<DataFilter>> input)
        {
            _mainSyncContext!.Send(_ =>
            {
                // Deleting a reference that matches no tracked filter does nothing and reports
                // nothing.
                var existing = FindDataFilter(input.Input1);
                if (existing is not null)
                {
                    existing.RemoveSelf()
                        .Do();
                }
            }, null);

            return Task.CompletedTask;
        }

        public Task<ValidatableResult<ProtoReference<DataFilter>>> UpdateDataFilter(ProtoMemberFunction<ProtoReference<DataFilter>, DataFilter> input)
        {
            ValidatableResult<ProtoReference<DataFilter>> ret = null!;

            _mainSyncContext!.Send(_ =>
            {
                // The filter is looked up by input.This, and input.Input1 supplies its new
                // contents.
                var existing = FindDataFilter(input.This);
                if (existing is not null)
                {
                    var validationResult = DataFilterValidator.Instance.Validate(input.Input1);

                    if (!validationResult.IsValid)
                    {
                        ret = CommonValidations.ToValidatableResult<ProtoReference<DataFilter>>(validationResult, null);
                        return;
                    }

                    // The filter being updated is excluded, so keeping its name or only changing
                    // its case passes. For example, renaming "Sales" to "SALES" succeeds, but
                    // renaming it to "Costs" fails when another filter is named "costs".
                    var otherNames = p!.dataFilterManager.DataFilters.GetAllTrackedStates
                        .Where(x => !x.GetProtoReference().Equals(input.This))
                        .Select(x => ((DynamicValue<DataFilter>)x).Value.Name)
                        .ToList();

                    if (otherNames.Any(name => string.Equals(name, input.Input1.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        ret = new ValidatableResult<ProtoReference<DataFilter>>
                        {
                            Errors = new List<ValidationError>()
                        };
                        ret.Errors.Add(new ValidationError
                        {
                            ErrorMessage = $"Data filter with Name '{input.Input1.Name}' already exists",
                            PropertyName = "Name"
                        });
                        return;
                    }

                    ((SettableState<DataFilter>)existing).SetState(input.Input1)
                        .Do();

                    // The result holds the existing item's reference, so its identity does not
                    // change across updates.
                    ret = ValidatableResult<ProtoReference<DataFilter>>.ValidResult(existing.GetProtoReference());
                    return;
                }

                // Reached only when no tracked filter matches input.This, so the new contents are
                // not validated in this case.
                ret = new ValidatableResult<ProtoReference<DataFilter>>
                {
                    Errors = new List<ValidationError>
                    {
                        new ValidationError
                        {
                            ErrorMessage = "Data filter not found",
                            PropertyName = "This"
                        }
                    }
                };

            }, null);

            return Task.FromResult(ret);
        }

        /// <summary>
        /// Scans the tracked states in order and returns the first whose reference equals objRef,
        /// or null when none matches.
        /// </summary>
        private ITrackableSetItem<DataFilter>? FindDataFilter(ProtoReference<DataFilter> objRef)
        {
            return p!.dataFilterManager.DataFilters
                .GetAllTrackedStates
                .FirstOrDefault(x => x.GetProtoReference().Equals(objRef));
        }
    }
}
