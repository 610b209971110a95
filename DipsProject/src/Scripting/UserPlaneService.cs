using AppAPI;
using DipsAPI;
using LORRAVIA.CommonCode;
using ValidationError = DipsAPI.ValidationError;
using ValidationResult = FluentValidation.Results.ValidationResult;
using DipsProject.Validators;
using FluentValidation.Results;

namespace DipsProject.Scripting;

/// <summary>
/// Class that implements the <see cref="DipsAPI.IUserPlaneServices"/> interface to serve as a
/// bridge between the external layer (or plugins) and the internal project data.
/// </summary>
public class UserPlaneService : IUserPlaneServices
{
    /// <summary>
    /// The current workspace for the scripting context
    /// </summary>
    private readonly Workspace ws;
    private System.Threading.SynchronizationContext _mainSyncContext;

    /// <summary>
    /// Constructs a <see cref="UserPlaneService"/> associated with the workspace
    /// </summary>
    /// <param name="ws"></param>
    public UserPlaneService(Workspace ws, System.Threading.SynchronizationContext mainSyncContext)
    {
        this.ws = ws;
        _mainSyncContext = mainSyncContext;
    }

    /// <summary>
    /// The current project for the scripting context
    /// </summary>

    private Project? p => ws.ActiveProject as Project;

    /// <summary>
    /// Gets a list of user planes in the project
    /// </summary>
    /// <returns></returns>
    public Task<List<ProtoReference<PlaneEntityInfo>>> GetUserPlaneList(ProtoMemberFunction<ProtoReference<ProjStub>> proj)
    {
        // The list is a snapshot copied at call time; later adds or deletes do not change a list
        // already returned.
        List<ProtoReference<PlaneEntityInfo>>? ret = null;
        _mainSyncContext.Send(_ =>
        {
            ret = new List<ProtoReference<PlaneEntityInfo>>(p.entityManager.UserPlanes.GetAllTrackedStates.Select(x =>
            x.GetProtoReference()).ToList());
        }, null);
        return Task.FromResult(ret!);
    }

    public Task<ValidatableResult<ProtoReference<PlaneEntityInfo>>> AddUserPlane(ProtoMemberFunction<ProtoReference<ProjStub>, PlaneEntityInfo> input)
    {
        // Create ret here so it can be referenced in the lambda
        ValidatableResult<ProtoReference<PlaneEntityInfo>>? ret = null;

        // Send runs the body synchronously on the main context and blocks until it returns, so ret
        // is always assigned before Task.FromResult below; project data is only touched on that
        // thread.
        _mainSyncContext.Send(_ =>
        {
            // Use the validator for PlaneEntityInfo
            var result = PlaneEntityInfoValidator.Instance.Validate(input.Input1);
            if (!result.IsValid)
            {
                // A failed validation returns its errors with no reference and stops before any
                // duplicate check or change to the project.
                ret = result.ToValidatableResult<ProtoReference<PlaneEntityInfo>>(null);
                return;
            }

            // Check if user plane with this ID already exists
            var existingPlanes = p.entityManager.UserPlanes.GetAllTrackedStates.Select(x => x.Value.Plane.ID).ToList();
            // IDs are compared case-insensitively, so "J1" and "j1" count as the same plane and
            // the second add is rejected.
            if (existingPlanes.Any(name => string.Equals(name, input.Input1.Plane.ID, StringComparison.OrdinalIgnoreCase)))
            { // Name exists, return validation error result
                // The duplicate error is built by hand because it is not a rule of the validator,
                // and PropertyName points at the nested ID so callers can map it to the same
                // field.
                ret = new ValidatableResult<ProtoReference<PlaneEntityInfo>>(); // Initialize object 
                ret.Errors = new List<ValidationError>(); // Initialize errors array
                ret.Errors.Add(new ValidationError()
                {
                    ErrorMessage = $"User plane with ID '{input.Input1.Plane.ID}' already exists",
                    PropertyName = "Plane.ID"
                });
                return;
            }

            // Create the proto reference
            var proto = ProtoReference<PlaneEntityInfo>.Create(input.Input1);

            // Add user plane to the list
            p.entityManager.UserPlanes.Append(proto).Do();

            // Reached only after validation and the uniqueness check pass, so the returned
            // reference is the one just appended.
            ret = ValidatableResult<ProtoReference<PlaneEntityInfo>>.ValidResult(proto);
            return;
        }, null);

        // The work is already finished synchronously; the task only wraps the result to fit the
        // async interface.
        return Task.FromResult(ret);
    }

    public Task DeleteUserPlane(ProtoMemberFunction<ProtoReference<ProjStub>, ProtoReference<PlaneEntityInfo>> input)
    {
        _mainSyncContext.Send(_ =>
        {
            // Deleting an unknown or already removed reference is a silent no-op rather than an
            // error.
            LORRAVIA.CommonCode.ITrackableSetItem<PlaneEntityInfo>? item = FindUserPlane(input.Input1);
            if (item is not null)
                item.RemoveSelf().Do();
            return;
        }, null);

        return Task.CompletedTask;
    }

    public Task<ValidatableResult<ProtoReference<PlaneEntityInfo>>> UpdateUserPlane(ProtoMemberFunction<ProtoReference<PlaneEntityInfo>, PlaneEntityInfo> input)
    {
        ValidatableResult<ProtoReference<PlaneEntityInfo>>? ret = null;

        _mainSyncContext.Send(_ =>
        {
            ITrackableSetItem<PlaneEntityInfo>? item = FindUserPlane(input.This);
            if (item is not null)
            {
                // Use the validator for PlaneEntityInfo
                var result = PlaneEntityInfoValidator.Instance.Validate(input.Input1);
                if (!result.IsValid)
                {
                    ret = result.ToValidatableResult<ProtoReference<PlaneEntityInfo>>(null);
                    return;
                }
                
                // Check if user plane with this ID already exists
                var existingPlanes = p.entityManager.UserPlanes.GetAllTrackedStates.Where(x => !x.GetProtoReference().Equals(input.This)).Select(x => x.Value.Plane.ID).ToList();
                if (existingPlanes.Any(name => string.Equals(name, input.Input1.Plane.ID, StringComparison.OrdinalIgnoreCase)))
                { // Name exists, return validation error result
                    ret = new ValidatableResult<ProtoReference<PlaneEntityInfo>>(); // Initialize object 
                    ret.Errors = new List<ValidationError>(); // Initialize errors array
                    ret.Errors.Add(new ValidationError()
                    {
                        ErrorMessage = $"User plane with ID '{input.Input1.Plane.ID}' already exists",
                        PropertyName = "Plane.ID"
                    });
                    return;
                }

                // Update the user plane in the list
                item.SetState(input.Input1).Do();
                ret = ValidatableResult<ProtoReference<PlaneEntityInfo>>.ValidResult(item.GetProtoReference());
                return;
            }
            else
            {
                // An unknown target reference is reported as an error on the This argument instead
                // of throwing.
                ret = new ValidatableResult<ProtoReference<PlaneEntityInfo>>()
                {
                    Errors = new List<ValidationError>()
                    {
                        new ValidationError() { ErrorMessage = $"Traverse not found", PropertyName = "This" },
                    }
                };
                return;
            }
        }, null);

        return Task.FromResult(ret);
    }

    private ITrackableSetItem<PlaneEntityInfo>? FindUserPlane(ProtoReference<PlaneEntityInfo> objRef)
    {
        // Matching uses reference equality on the proto reference, not the plane ID, so a plane is
        // found even after its ID has been changed.
        var item = p.entityManager.UserPlanes.GetAllTrackedStates.FirstOrDefault(x => x.GetProtoReference().Equals(objRef));
        return item;
    }
}
