/*
 * Service results made of a list of validation errors, each naming a property and giving a
 * message; the generic form also carries a payload. The ValidResult factories build a success with
 * an empty, non-null error list.
 */
using System.Collections.Generic;
using AppAPI;

namespace DipsAPI;

[ProtoBuf.ProtoContract]
public class ValidatableResult<T>
{
    /// <summary>
    /// ValidResult sets this to an empty list, but an instance built directly leaves it null, so
    /// check for null before reading Count.
    /// </summary>
    [ProtoBuf.ProtoMember(1)] public List<ValidationError> Errors;
    [ProtoBuf.ProtoMember(2)] public T Result;

    public static ValidatableResult<T> ValidResult(T toWrap)
    {
        return new ValidatableResult<T>()
        {
            Errors = new List<ValidationError>(),
            Result = toWrap,
        };
    }
}

[ProtoBuf.ProtoContract]
public class ValidatableResult
{
    [ProtoBuf.ProtoMember(1)] public List<ValidationError> Errors;
    public static ValidatableResult ValidResult()
    {
        return new ValidatableResult()
        {
            Errors = new List<ValidationError>(),
        };

    }
}

[ProtoBuf.ProtoContract]
public class ValidationError
{
    [ProtoBuf.ProtoMember(1)] public string PropertyName;
    [ProtoBuf.ProtoMember(2)] public string ErrorMessage;
    
}
